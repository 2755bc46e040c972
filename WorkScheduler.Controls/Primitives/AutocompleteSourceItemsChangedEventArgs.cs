using System;

namespace WorkScheduler.Controls.Primitives
{
    /// <summary>
    /// The items of an autocomplete source changed.
    /// </summary>
    public class AutocompleteSourceItemsChangedEventArgs : EventArgs
    {
    }
}
