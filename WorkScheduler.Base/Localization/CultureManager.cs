namespace WorkScheduler.Base.Localization
{
    /// <summary>
    /// The language of the user interface; a change is announced by UICultureChanged.
    /// </summary>
    public static class CultureManager
    {
        public static event EventHandler UICultureChanged;
    }
}
