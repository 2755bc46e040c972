using System.Globalization;

namespace WorkScheduler.Base.Localization
{
    /// <summary>
    /// The language of the user interface; a change is announced by UICultureChanged.
    /// </summary>
    public static class CultureManager
    {
        public static event EventHandler UICultureChanged;

        public static CultureInfo UICulture
        {
            get => CultureInfo.CurrentUICulture;
            set
            {
                if (Equals(value, CultureInfo.CurrentUICulture)) return;
                CultureInfo.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
