using System;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// Wraps an exception
    /// </summary>
    public class ErrorMessage : ViewModelBase
    {
        private readonly Exception exc_;

        /// <summary>
        /// A null exception throws, so Message and StackTrace always have a source.
        /// </summary>
        public ErrorMessage(Exception exception)
        {
            exc_ = exception ?? throw new ArgumentNullException(nameof(exception));
            // Holds the full ToString text, including type, message, inner exceptions and the
            // trace, not the bare stack trace.
            StackTrace = exc_.ToString();
        }

        /// <summary>
        /// Gets error message
        /// </summary>
        public string Message { get { return exc_.Message; } }

        /// <summary>
        /// Stack trace of an error message
        /// </summary>
        public string StackTrace { get; private set; }
    }
}
