using System.Collections.Generic;


namespace WorkScheduler.Base.Service
{
    /// <summary>
    /// Handles the presentation/collection of deprecated plugin messages.
    /// </summary>
    public class ObsoleteMessage
    {
        public void UpdateObsoleteMessage(string interfaceName, string message)
        {
            // Adding or deleting an entry must update the modified-state
            if (message == null && !messages_.ContainsKey(interfaceName)) return;

            messages_[interfaceName] = message;
            HasChanges = true;
        }

        /// <summary>
        /// Question if the content of obsolete messages has been modified.
        /// </summary>
        public bool HasChanges { get; private set; }

        /// <summary>
        /// Returns the current entries and resets the modified-state.
        /// </summary>
        public IDictionary<string, string> GetAndReset()
        {
            HasChanges = false;
            // Returns the live dictionary, not a copy, so later updates are visible to the caller.
            return messages_;
        }

        private readonly Dictionary<string, string> messages_ = new Dictionary<string, string>();
    }
}
