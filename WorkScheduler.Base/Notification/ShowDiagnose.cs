namespace WorkScheduler.Base.Notification
{
    public class ShowDiagnose
    {
        /// <summary>
        /// No check here, so Filename may be null or blank.
        /// </summary>
        public ShowDiagnose(string filename)
        {
            Filename = filename;
        }

        /// <summary>
        /// Gets name of a filename
        /// </summary>
        public string Filename { get; private set; }
    }
}
