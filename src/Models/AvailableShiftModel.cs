/*
 * Carries one shift's dates and times, status, unit and job, comments, and up to five breaks in
 * numbered fields. DisplayTime is a plain settable string here, filled in by whoever builds the
 * model. DetailColor, Visible and BreakVisible are computed from other fields on every read.
 */
using System;
using Microsoft.Maui.Graphics;
using SymeRia.Helpers;

namespace SymeRia.Models
{
    // A shift posted for trade.
    public class AvailableShiftModel
    {
        public int ScheduleID { get; set; }
        public DateTime BusinessDate { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime DateRequested { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string ShiftStatus { get; set; }
        public string DisplayTime { get; set; }
        public bool DisableShiftTrade { get; set; }
        public string UnitName { get; set; }
        public string JobName { get; set; }
        public string Comments { get; set; }
        public string BreakDetail { get; set; }
        public int NumberOfBreaks { get; set; }
        public bool ShowMoreDetails { get; set; }
        /// <summary>
        /// Each of the five break slots holds a length, a start, an end and a paid flag, with the
        /// start and end stored as DateTime values.
        /// </summary>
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

        /// <summary>
        /// Always blue_400, whatever the shift's other fields hold.
        /// </summary>
        public Color DetailColor
        {
            get { return CustomColor.blue_400.ToFormsColor(); }
        }

        /// <summary>
        /// True when Comments is neither null nor empty, so a comment of only spaces counts as
        /// present.
        /// </summary>
        public bool Visible
        {
            get { return !string.IsNullOrEmpty(Comments); }
        }

        /// <summary>
        /// True for any non-zero count, negative values included.
        /// </summary>
        public bool BreakVisible
        {
            get { return NumberOfBreaks != 0; }
        }
    }
}
