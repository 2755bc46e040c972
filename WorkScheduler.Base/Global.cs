/*
 * Returns the path of the executable that started the current process, which may be null.
 */
namespace WorkScheduler.Base
{
    public class Global
    {
        public static string? GetApplicationExeName()
        {
            return Environment.ProcessPath;
        }
    }
}
