using System.Runtime.InteropServices;

namespace WorkScheduler.Util
{
    /// <summary>
    /// Gives the program a console for its output: a new console window, or the console of the
    /// process that started it.
    /// </summary>
    public static class ConsoleHandling
    {
        private const int c_AttachParentProcess = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int processId);

        public static void Initialize(bool createNewConsole)
        {
            if (createNewConsole)
                AllocConsole();
            else
                AttachConsole(c_AttachParentProcess);
        }
    }
}
