/*
 * Extension that cuts one part out of a value, using a rule made of a direction character followed
 * by a separator.
 */
using System;

namespace WorkScheduler.SAP.Common;

static class Util
{
    /// <summary>
    /// With "&lt;-", "4711 - Project" yields "4711". With "&gt;-", position 5 becomes 6 and the
    /// length 14-6=8, giving " Project", trimmed to "Project". A rule shorter than two characters
    /// returns the value untouched and untrimmed, and any other direction character returns the
    /// whole value trimmed.
    /// </summary>
    public static string GetValue(this string val, string settName)
    {
        if (settName.Length < 2)
            return val;
        int length = val.Length;
        string direction = settName.Substring(0, 1);
        string separator = settName.Substring(1);
        // A value without the separator is kept whole.
        int position = val.IndexOf(separator);
        if (direction == "<")
        {
            length = position < 0 ? length : position;
            position = 0;
        }
        else if (direction == ">")
        {
            position += 1;
            length -= position;
        }
        else
            position = 0;
        return val.Substring(position, length).Trim();
    }
}
