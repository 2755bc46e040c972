/*
 * Holds the settings the helper process needs for the time-sheet table, and turns single-character
 * number and date format codes into .NET format providers. SAPGUI keeps one instance and fills it
 * from application settings. It sends that instance in a configure request when the helper starts
 * or restarts, so edits made in between reach the helper only at the next configure. The two
 * static lookups read no instance state, and any code they do not match yields the
 * invariant-culture provider.
 */
using System.Globalization;

namespace WorkScheduler.SAP.Common.Model;

/// <summary>
/// Derives from SAPGUIData so it can travel in a request's Data list, where it is written with the
/// "configure" discriminator.
/// </summary>
public class SAPGUIConfigure : SAPGUIData
{
    public string SAPPersonalNumber { get; set; } = "";
    public bool OutputAllColumns { get; set; }
    // table
    public string TableCatsd { get; set; } = "";
    public string ColLinetype { get; set; } = "";
    // Receiver cost center
    public string ColReceiverCostCenter { get; set; } = "";
    // Network element
    public string ColNetwork { get; set; } = "";
    // Activity
    public string ColActivity { get; set; } = "";
    // Attendance or Absence
    public string ColAttendcanceAbsence { get; set; } = "";
    // Overtime Comment
    public string ColOvertime { get; set; } = "";
    // Monday
    public string ColMonday { get; set; } = "";
    // Tuesday
    public string ColTuesday { get; set; } = "";
    // Wednesday
    public string ColWednesday { get; set; } = "";
    // Thursday
    public string ColThursday { get; set; } = "";
    // Friday
    public string ColFriday { get; set; } = "";
    // Saturday
    public string ColSaturday { get; set; } = "";
    // Sunday
    public string ColSunday { get; set; } = "";
    /// <summary>
    /// Defaults to a single space, which no case in GetNumberFormat matches, so an unset code gives
    /// the invariant provider with a decimal point and comma grouping.
    /// </summary>
    public string NumberFormat { get; set; } = " ";
    /// <summary>
    /// Defaults to "1", which GetDateFormat maps to the dd.MM.yyyy pattern.
    /// </summary>
    public string DateFormat { get; set; } = "1";

    /// <summary>
    /// Codes are matched exactly, so "x" falls to the default. Each known code gives a new,
    /// writable provider with two decimal digits, and only the separators differ. For 1234.5
    /// formatted with "N", "-" gives 1.234,50, "X" gives 1,234.50 and "Y" gives 1 234,50. The
    /// invariant provider of the default case is read-only, so a caller must clone it before
    /// changing it.
    /// </summary>
    public static NumberFormatInfo GetNumberFormat(string newFormat)
    {
        NumberFormatInfo numberFormat;

        switch (newFormat)
        {
            case "-":
                numberFormat = new NumberFormatInfo
                {
                    NumberGroupSeparator = ".",
                    NumberDecimalSeparator = ",",
                    NumberDecimalDigits = 2
                };
                break;

            case "X":
                numberFormat = new NumberFormatInfo
                {
                    NumberGroupSeparator = ",",
                    NumberDecimalSeparator = ".",
                    NumberDecimalDigits = 2
                };
                break;

            case "Y":
                numberFormat = new NumberFormatInfo
                {
                    NumberGroupSeparator = " ",
                    NumberDecimalSeparator = ",",
                    NumberDecimalDigits = 2
                };
                break;

            // Reached for the default space, empty, null and any unknown code.
            default:
                numberFormat = CultureInfo.InvariantCulture.NumberFormat;
                break;
        }

        return numberFormat;
    }

    /// <summary>
    /// Works like GetNumberFormat: each known code sets only the separator and short date pattern
    /// on a new provider. Codes 1 to 3 put the day or month first with four-digit years, 4 to 6 put
    /// the year first, and 7 to 9 use two-digit years.
    /// </summary>
    public static DateTimeFormatInfo GetDateFormat(string newFormat)
    {
        DateTimeFormatInfo dtFormat;

        switch (newFormat)
        {
            case "1":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = ".",
                    ShortDatePattern = "dd.MM.yyyy"
                };
                break;

            case "2":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "/",
                    ShortDatePattern = "MM/dd/yyyy"
                };
                break;

            case "3":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "-",
                    ShortDatePattern = "MM-dd-yyyy"
                };
                break;

            case "4":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = ".",
                    ShortDatePattern = "yyyy.MM.dd"
                };
                break;

            case "5":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "/",
                    ShortDatePattern = "yyyy/MM/dd"
                };
                break;

            case "6":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "-",
                    ShortDatePattern = "yyyy-MM-dd"
                };
                break;

            case "7":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = ".",
                    ShortDatePattern = "yy.MM.dd"
                };
                break;

            case "8":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "/",
                    ShortDatePattern = "yy/MM/dd"
                };
                break;

            case "9":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "-",
                    ShortDatePattern = "yy-MM-dd"
                };
                break;

            // "A", "B" and "C" all give the same slash-separated, year-first pattern as "5".
            case "A":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "/",
                    ShortDatePattern = "yyyy/MM/dd"
                };
                break;

            case "B":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "/",
                    ShortDatePattern = "yyyy/MM/dd"
                };
                break;

            case "C":
                dtFormat = new DateTimeFormatInfo
                {
                    DateSeparator = "/",
                    ShortDatePattern = "yyyy/MM/dd"
                };
                break;

            // Null, empty and unknown codes keep the invariant short date pattern MM/dd/yyyy.
            default:
                dtFormat = CultureInfo.InvariantCulture.DateTimeFormat;
                break;
        }

        return dtFormat;
    }
}
