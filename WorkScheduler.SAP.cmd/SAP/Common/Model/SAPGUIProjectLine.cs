/*
 * One time-sheet row: assignment fields, a total, hours for each weekday and a comment for each
 * weekday. It is tagged "projectline" in JSON.
 */
namespace WorkScheduler.SAP.Common.Model
{
    public class SAPGUIProjectLine : SAPGUIData
    {
        public string ReceiverCostCenter { get; set; }="";
        public string Network { get; set; }="";
        public string Activity { get; set; }="";
        public double Total { get; set; }=0 ;
        public string AttendanceAbsence { get; set; }  = "";
        public string Overtime { get; set; }="";
        /// <summary>
        /// The weekday values are nullable, so a day with no value stays distinct from zero hours.
        /// Total has no such distinction and defaults to 0.
        /// </summary>
        public double? Monday { get; set; }
        public double? Tuesday { get; set; }
        public double? Wednesday { get; set; }
        public double? Thursday { get; set; }
        public double? Friday { get; set; }
        public double? Saturday { get; set; }
        public double? Sunday { get; set; }
        public string MondayComment { get; set; } ="";
        public string TuesdayComment { get; set; } = "";
        public string WednesdayComment { get; set; }  = "";
        public string ThursdayComment { get; set; } = "";
        public string FridayComment { get; set; }  = "";
        public string SaturdayComment { get; set; } = "";
        public string SundayComment { get; set; } = "";
    }
}
