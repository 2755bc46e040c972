/*
 * Holds the settings for one configure message: a personal number, a table name, and column
 * identifiers for each value and each weekday. It also holds the codes for the number and date
 * formats. The two static methods turn those codes into .NET format objects for parsing and
 * formatting values. Any code they do not recognise, including null and the default NumberFormat
 * of a single space, yields the invariant culture's format.
 */
using System;
using System.Globalization;

namespace WorkScheduler.SAP.Common.Model
{
    public class SAPGUIConfigure : SAPGUIData
    {
        public string SAPPersonalNumber { get; set; } = "";
        public string TableCatsd { get; set; } = "";
        public string ColLinetype { get; set; } = "";
        public string ColReceiverCostCenter { get; set; } = "";
        public string ColNetwork { get; set; } = "";
        public string ColActivity { get; set; } = "";
        public string ColAttendcanceAbsence { get; set; } = "";
        public string ColOvertime { get; set; } = "";
        public Boolean OutputAllColumns { get; set; }        
        public string ColMonday { get; set; } = "";
        public string ColTuesday { get; set; } = "";
        public string ColWednesday { get; set; } = "";
        public string ColThursday { get; set; } = "";
        public string ColFriday { get; set; } = "";
        public string ColSaturday { get; set; } = "";
        public string ColSunday { get; set; } = "";
        /// <summary>
        /// The default single space matches no case in GetNumberFormat, so it gives invariant
        /// number formatting.
        /// </summary>
        public string NumberFormat { get; set; } = " ";
        /// <summary>
        /// The default "1" selects the dd.MM.yyyy date pattern in GetDateFormat.
        /// </summary>
        public string DateFormat { get; set; } = "1";

        /// <summary>
        /// Each recognised code returns a new writable NumberFormatInfo with two decimal digits.
        /// Its other settings start from invariant values.
        /// </summary>
        public static NumberFormatInfo GetNumberFormat(string newFormat)
        {
            NumberFormatInfo numberFormatInfo;

            switch (newFormat)
            {
                // With "-", 1234.5 formatted with "N" gives "1.234,50".
                case "-":
                    numberFormatInfo = new NumberFormatInfo()
                    {
                        NumberGroupSeparator = ".",
                        NumberDecimalSeparator = ",",
                        NumberDecimalDigits = 2
                    };
                    break;
                // With "X", 1234.5 formatted with "N" gives "1,234.50".
                case "X":
                    numberFormatInfo = new NumberFormatInfo()
                    {
                        NumberGroupSeparator = ",",
                        NumberDecimalSeparator = ".",
                        NumberDecimalDigits = 2
                    };
                    break;
                // With "Y", 1234.5 formatted with "N" gives "1 234,50".
                case "Y":
                    numberFormatInfo = new NumberFormatInfo()
                    {
                        NumberGroupSeparator = " ",
                        NumberDecimalSeparator = ",",
                        NumberDecimalDigits = 2
                    };
                    break;
                default:
                    // This is the shared read-only invariant instance, so callers must not modify
                    // it.
                    numberFormatInfo = CultureInfo.InvariantCulture.NumberFormat;
                    break;
            }

            return numberFormatInfo;
        }

        /// <summary>
        /// Each recognised code returns a new DateTimeFormatInfo. Only the separator and the short
        /// date pattern differ from invariant values. For example, with "6", 31 March of year 2000
        /// formats with "d" as "2000-03-31".
        /// </summary>
        public static DateTimeFormatInfo GetDateFormat(string newFormat)
        {
            DateTimeFormatInfo dateTimeFormatInfo;

            switch (newFormat)
            {
                case "1":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = ".",
                        ShortDatePattern = "dd.MM.yyyy"
                    };
                    break;
                case "2":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "/",
                        ShortDatePattern = "MM/dd/yyyy"
                    };
                    break;
                case "3":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "-",
                        ShortDatePattern = "MM-dd-yyyy"
                    };
                    break;
                case "4":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = ".",
                        ShortDatePattern = "yyyy.MM.dd"
                    };
                    break;
                case "5":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "/",
                        ShortDatePattern = "yyyy/MM/dd"
                    };
                    break;
                case "6":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "-",
                        ShortDatePattern = "yyyy-MM-dd"
                    };
                    break;
                case "7":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = ".",
                        ShortDatePattern = "yy.MM.dd"
                    };
                    break;
                case "8":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "/",
                        ShortDatePattern = "yy/MM/dd"
                    };
                    break;
                case "9":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "-",
                        ShortDatePattern = "yy-MM-dd"
                    };
                    break;
                // Codes "A", "B" and "C" give the same pattern and separator as "5".
                case "A":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "/",
                        ShortDatePattern = "yyyy/MM/dd"
                    };
                    break;
                case "B":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "/",
                        ShortDatePattern = "yyyy/MM/dd"
                    };
                    break;
                case "C":
                    dateTimeFormatInfo = new DateTimeFormatInfo()
                    {
                        DateSeparator = "/",
                        ShortDatePattern = "yyyy/MM/dd"
                    };
                    break;
                default:
                    dateTimeFormatInfo = CultureInfo.InvariantCulture.DateTimeFormat;
                    break;
            }

            return dateTimeFormatInfo;
        }

    }
}
