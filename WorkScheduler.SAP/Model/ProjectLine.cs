/*
 * Holds one row of a weekly hours grid. Each row has four account strings (receiver cost center,
 * network, activity, attendance/absence), seven nullable daily hour values each with a comment, a
 * stored total and an error flag. The row kind is fixed at construction. Normal rows start with
 * empty days, total rows start every day at zero and show a sum marker, and overtime rows show a
 * "U" marker and copy the account strings of an existing row. Editable properties write through
 * SetField from the NotifyableObject base. Equality and hashing look only at network, activity,
 * attendance/absence and row kind.
 */
using System;
using WorkScheduler.Base.Model;

namespace WorkScheduler.SAP.Model
{
    [System.Diagnostics.DebuggerDisplay("{type_} / {ReceiverCostCenter} / {Network} / {Activity} / {AttendanceAbsence} / {Total}")]
    internal class ProjectLine : NotifyableObject
    {
        private bool isNotCorrect_ = false;
        /// <summary>
        /// Fixed for the object's lifetime, and part of both Equals and GetHashCode.
        /// </summary>
        private readonly ProjectLineTypes type_;
        /// <summary>
        /// Stored, not derived: nothing in this class sums the daily values into it, so callers
        /// must set it themselves.
        /// </summary>
        private double total_ = 0.0;
        /// <summary>
        /// Nullable, so a day with no entry stays null rather than 0; only total rows start with
        /// 0.0.
        /// </summary>
        private double? monday_;
        private double? tuesday_;
        private double? wednesday_;
        private double? thursday_;
        private double? friday_;
        private double? saturday_;
        private double? sunday_;

        /// <summary>
        /// Produces the sum row, whose days start at 0.0 rather than null.
        /// </summary>
        public static ProjectLine TotalLine()
        {
            return new ProjectLine(ProjectLineTypes.Total);
        }

        /// <summary>
        /// Copies only the four account strings, not hours, comments, total or flag. The
        /// initializer runs after the constructor and assigns the fields directly, so SetField is
        /// not called for them.
        /// </summary>
        public static ProjectLine OvertimeLine(ProjectLine copyFrom)
        {
            return new ProjectLine(ProjectLineTypes.Overtime)
            {
                receiverCostCenter_ = copyFrom.receiverCostCenter_,
                network_ = copyFrom.network_,
                activity_ = copyFrom.activity_,
                attendanceAbsence_ = copyFrom.attendanceAbsence_,
            };
        }

        /// <summary>
        /// Start as "" rather than null so Equals and GetHashCode can compare and hash a freshly
        /// built line.
        /// </summary>
        private string receiverCostCenter_ = "";
        private string network_ = "";
        private string activity_ = "";
        private string attendanceAbsence_ = "";
        /// <summary>
        /// Readonly and set only in the constructor: "" for normal rows, "∑" for total rows and "U"
        /// for overtime rows.
        /// </summary>
        private readonly string overtime_ = "";

        private string mondayComment_ = string.Empty;
        private string tuesdayComment_ = string.Empty;
        private string wednesdayComment_ = string.Empty;
        private string thursdayComment_ = string.Empty;
        private string fridayComment_ = string.Empty;
        private string saturdayComment_ = string.Empty;
        private string sundayComment_ = string.Empty;

        /// <summary>
        /// Normal has no switch case, so a default row keeps null days and an empty marker.
        /// </summary>
        public ProjectLine(ProjectLineTypes type = ProjectLineTypes.Normal)
        {
            type_ = type;
            switch (type)
            {
                case ProjectLineTypes.Total:
                    overtime_ = "∑";
                    // Set through the properties so that the sum row shows zeros instead of
                    // blanks.
                    Monday = 0.0;
                    Tuesday = 0.0;
                    Wednesday = 0.0;
                    Thursday = 0.0;
                    Friday = 0.0;
                    Saturday = 0.0;
                    Sunday = 0.0;
                    break;
                case ProjectLineTypes.Overtime:
                    overtime_ = "U";
                    break;
            }
        }

        // helper
        public override bool Equals(object obj)
        {
            // ReceiverCostCenter, hours, comments, total and flag are ignored. Two normal lines
            // with the same network, activity and code but different cost centers compare equal,
            // while an overtime copy of a line differs from it because the type differs.
            var o = obj as ProjectLine;
            return o != null && o.network_==network_ && o.activity_==activity_ && o.attendanceAbsence_==attendanceAbsence_ && o.type_==type_;
        }

        public override int GetHashCode()
        {
            // XORs exactly the fields that Equals compares, so equal lines always hash alike.
            return network_.GetHashCode() ^ activity_.GetHashCode() ^ attendanceAbsence_.GetHashCode() ^ type_.GetHashCode();
        }

        // form fields

        public bool IsNotCorrect
        {
            get
            {
                return isNotCorrect_;
            }
            set
            {
                // Nothing in this class reads the flag; it is only stored and passed to SetField.
                SetField(ref isNotCorrect_, value);
            }
        }

        public string ReceiverCostCenter
        {
            get
            {
                return receiverCostCenter_;
            }
            set
            {
                SetField(ref receiverCostCenter_, value);
            }
        }

        public string Network
        {
            get
            {
                return network_;
            }
            set
            {
                SetField(ref network_, value);
            }
        }

        public string Activity
        {
            get
            {
                return activity_;
            }
            set
            {
                SetField(ref activity_, value);
            }
        }

        public string AttendanceAbsence
        {
            get
            {
                return attendanceAbsence_;
            }
            set
            {
                SetField(ref attendanceAbsence_, value);
            }
        }

        /// <summary>
        /// Read-only; the kind cannot change after construction.
        /// </summary>
        public ProjectLineTypes Type
        {
            get
            {
                return type_;
            }
        }

        /// <summary>
        /// Read-only marker derived from the row kind in the constructor.
        /// </summary>
        public string Overtime
        {
            get
            {
                return overtime_;
            }
        }

        public double Total
        {
            get
            {
                return total_;
            }
            // Settable by callers, unlike Type and Overtime, since the total is not computed here.
            set
            {
                SetField(ref total_, value);
            }
        }

        // hours

        public double? Monday
        {
            get
            {
                return monday_;
            }
            // The same getter/SetField pattern repeats for all seven days; null means no hours
            // entered.
            set
            {
                SetField(ref monday_, value);
            }
        }

        /// <summary>
        /// Day comments start as string.Empty and are independent of the day's hour value.
        /// </summary>
        public string MondayComment
        {
            get
            {
                return mondayComment_;
            }
            set
            {
                SetField(ref mondayComment_, value);
            }
        }

        public double? Tuesday
        {
            get
            {
                return tuesday_;
            }
            // Assigning null clears the day back to "no entry" on any row kind, including total
            // rows.
            set
            {
                SetField(ref tuesday_, value);
            }
        }

        public string TuesdayComment
        {
            get
            {
                return tuesdayComment_;
            }
            set
            {
                SetField(ref tuesdayComment_, value);
            }
        }

        public double? Wednesday
        {
            get
            {
                return wednesday_;
            }
            set
            {
                SetField(ref wednesday_, value);
            }
        }

        public string WednesdayComment
        {
            get
            {
                return wednesdayComment_;
            }
            set
            {
                SetField(ref wednesdayComment_, value);
            }
        }

        /// <summary>
        /// Thursday follows the same nullable pattern; a total row starts it at 0.0.
        /// </summary>
        public double? Thursday
        {
            get
            {
                return thursday_;
            }
            set
            {
                SetField(ref thursday_, value);
            }
        }

        public string ThursdayComment
        {
            get
            {
                return thursdayComment_;
            }
            set
            {
                SetField(ref thursdayComment_, value);
            }
        }

        public double? Friday
        {
            get
            {
                return friday_;
            }
            set
            {
                SetField(ref friday_, value);
            }
        }

        public string FridayComment
        {
            get
            {
                return fridayComment_;
            }
            set
            {
                SetField(ref fridayComment_, value);
            }
        }

        /// <summary>
        /// Weekend days are handled exactly like weekdays; no rule here limits which days may hold
        /// hours.
        /// </summary>
        public double? Saturday
        {
            get
            {
                return saturday_;
            }
            set
            {
                SetField(ref saturday_, value);
            }
        }

        public string SaturdayComment
        {
            get
            {
                return saturdayComment_;
            }
            set
            {
                SetField(ref saturdayComment_, value);
            }
        }

        /// <summary>
        /// Sunday is the last of the seven day values, matching the order used in the total-row
        /// constructor.
        /// </summary>
        public double? Sunday
        {
            get
            {
                return sunday_;
            }
            set
            {
                SetField(ref sunday_, value);
            }
        }

        /// <summary>
        /// Like the other day comments, this is copied neither by OvertimeLine nor compared in
        /// Equals.
        /// </summary>
        public string SundayComment
        {
            get
            {
                return sundayComment_;
            }
            set
            {
                SetField(ref sundayComment_, value);
            }
        }
    }
}
