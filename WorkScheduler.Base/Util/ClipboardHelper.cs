using System.Windows;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// Table rows in the clipboard: one line each, the columns separated by tabs.
    /// </summary>
    public static class ClipboardHelper
    {
        public enum LineSeparator
        {
            Tab
        }

        /// <summary>
        /// The rows of the text in the clipboard; empty lines are left out.
        /// </summary>
        public static IEnumerable<string[]> ParseClipboardData()
        {
            var text = Clipboard.ContainsText() ? Clipboard.GetText() : string.Empty;
            return text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                       .Select(line => line.Split('\t').Select(x => x.Trim()).ToArray())
                       .ToList();
        }

        public static void WriteClipboardData(IEnumerable<string[]> rows, LineSeparator separator)
        {
            Clipboard.SetText(string.Join(Environment.NewLine, rows.Select(row => string.Join("\t", row))));
        }
    }
}
