/*
 * Defines the command and result values, plus a weekly project-line row that extends SAPGUIData
 * with a total, nullable hours per weekday, booking fields and one comment per day.
 */
namespace WorkScheduler.SAP.Common.Model
{
    public enum SAPGUICmd
    { configure, connect, read, write, writetesting}

    public enum SAPGUIResult
    { success, error }
    public class SAPGUIProjectLine : SAPGUIData
    {
        /// <summary>
        /// Total is set on its own; nothing here computes it from the daily values.
        /// </summary>
        public double Total { get; set; }
        
        /// <summary>
        /// A null day holds no value, which stays distinct from an explicit 0.
        /// </summary>
        public double? Monday { get; set; }
        public double? Tuesday { get; set; }
        public double? Wednesday { get; set; }
        public double? Thursday { get; set; }
        public double? Friday { get; set; }
        public double? Saturday { get; set; }
        public double? Sunday { get; set; }
        /// <summary>
        /// Text fields start as empty strings, so a new row has no nulls there.
        /// </summary>
        public string ReceiverCostCenter { get; set; } = "";
        public string Network { get; set; } = "";
        public string Activity { get; set; } = "";
        public string AttendanceAbsence { get; set; } = "";
        public string Overtime { get; set; } = "";
        
        public string MondayComment { get; set; } = "";
        public string TuesdayComment { get; set; } = "";
        public string WednesdayComment { get; set; } = "";
        public string ThursdayComment { get; set; } = "";
        public string FridayComment { get; set; } = "";
        public string SaturdayComment { get; set; } = "";
        public string SundayComment { get; set; } = "";

    }

}
