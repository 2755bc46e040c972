/*
 * Holds a status message with an optional command and a free tag, where two statuses count as
 * equal when their display text matches.
 */
using System;
using System.Windows.Input;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Model
{
    public class ExtendedStatus : NotifyableObject
    {
        public string Display { get { return display_; } private set { SetField(ref display_, value, "Display"); } }
        public ICommand Command { get { return command_; } private set { SetField(ref command_, value, "Command"); } }
        public object Tag { get { return tag_; } set { SetField(ref tag_, value, "Tag"); } }

        public ExtendedStatus(string message, ICommand command = null)
        {
            this.Display = message ?? throw new ArgumentNullException("message");
            this.Command = command;
        }
        /// <summary>
        /// Hash and equality use only display_, and Command and Tag are ignored, so statuses with
        /// the same text collapse into one in sets and dictionaries. display_ is set only in the
        /// constructor, which keeps the hash stable.
        /// </summary>
        public override int GetHashCode()
        {
            return display_.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            var es = obj as ExtendedStatus;
            return es != null && es.display_ == display_;
        }

        #region Privates
        private string display_;
        private ICommand command_;
        private object tag_;
        #endregion
    }
}
