/*
 * Groups schedule entries for one date as an observable collection, carrying that date and an
 * available-shift count, both fixed at construction.
 */
using SymeRia.Models;
using System.Collections.ObjectModel;

namespace SymeRia.Pages;
public class ScheduleListViewModel : ObservableCollection<ScheduleModel>
{
    public DateTime ScheduleDate { get; private set; }
    public int AvailableShiftCount { get; private set; }

    public ScheduleListViewModel(DateTime scheduleDate, int availableShiftCount)
    {
        ScheduleDate = scheduleDate;
        AvailableShiftCount = availableShiftCount;
    }
}
