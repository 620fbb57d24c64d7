/*
 * Holds one schedule row: who, where, which job, when, a comment and up to five breaks.
 * DisplayTime and DetailColor branch on the same two things, IsWorking first and then whether
 * BusinessDate still has its default, so a row's text and its legend colour always match.
 * RosterListView binds EmployeeName, DisplayTime, JobName, BreakDetail, ShowMoreDetails and
 * BreakVisible by name, so those names have to stay as they are.
 */
using System;
using Microsoft.Maui.Graphics;
using SymeRia.Helpers;

namespace SymeRia.Models
{
    public class ScheduleModel
    {
        public int ScheduleID { get; set; }
        public short CompanyID { get; set; }
        public short UnitID { get; set; }
        public string UnitName { get; set; }
        public int EmployeeID { get; set; }
        public string EmployeeName { get; set; }
        public string CellPhone { get; set; }
        public bool AllowChat { get; set; }
        public bool DisableShiftTrade { get; set; }
        public bool DisableViewOtherSchedules { get; set; }
        public bool DisableRequestToWork { get; set; }
        public int JobID { get; set; }
        public string JobName { get; set; }
        public DateTime BusinessDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsWorking { get; set; }
        public string ShiftStatus { get; set; }
        public string Comments { get; set; }
        public string BreakDetail { get; set; }
        public int NumberOfBreaks { get; set; }
        /// <summary>
        /// Drives the visibility of the " (details)" link in RosterListView.
        /// </summary>
        public bool ShowMoreDetails { get; set; }
        public int Break1Length { get; set; }
        public DateTime Break1StartMinute { get; set; }
        public DateTime Break1EndMinute { get; set; }
        public bool Break1IsPaid { get; set; }
        public int Break2Length { get; set; }
        public DateTime Break2StartMinute { get; set; }
        public DateTime Break2EndMinute { get; set; }
        public bool Break2IsPaid { get; set; }
        public int Break3Length { get; set; }
        public DateTime Break3StartMinute { get; set; }
        public DateTime Break3EndMinute { get; set; }
        public bool Break3IsPaid { get; set; }
        public int Break4Length { get; set; }
        public DateTime Break4StartMinute { get; set; }
        public DateTime Break4EndMinute { get; set; }
        public bool Break4IsPaid { get; set; }
        public int Break5Length { get; set; }
        public DateTime Break5StartMinute { get; set; }
        public DateTime Break5EndMinute { get; set; }
        public bool Break5IsPaid { get; set; }

        // An empty row stands for a day whose schedule is not posted yet.
        public string DisplayTime
        {
            get
            {
                // IsWorking is tested first, so a working row shows its times even when
                // BusinessDate was never set.
                if (IsWorking)
                {
                    // Uses the culture's short time pattern, for example "9:00 AM to 5:00 PM"
                    // under US English.
                    return string.Format("{0} to {1}", StartTime.ToString("t"), EndTime.ToString("t"));
                }
                // DateTime.MinValue is default(DateTime), so a model whose BusinessDate was never
                // set counts as not posted.
                return BusinessDate == DateTime.MinValue ? "Not yet posted" : "OFF";
            }
        }

        // The colours of the schedule legend: working, request off, off, not yet posted.
        public Color DetailColor
        {
            get
            {
                if (IsWorking)
                {
                    // Only a JobName of exactly "Request Off" gives orange; every other working
                    // job gives green_500.
                    return JobName == "Request Off" ? CustomColor.orange_500.ToFormsColor() : CustomColor.green_500.ToFormsColor();
                }
                // White for a row that is not posted and red_300 for a day off, the same split
                // that DisplayTime makes.
                return BusinessDate == DateTime.MinValue ? Colors.White : CustomColor.red_300.ToFormsColor();
            }
        }

        public bool Visible
        {
            // True when Comments is neither null nor empty.
            get { return !string.IsNullOrEmpty(Comments); }
        }

        public bool BreakVisible
        {
            // Any non-zero NumberOfBreaks shows the break line in RosterListView.
            get { return NumberOfBreaks != 0; }
        }
    }
}
