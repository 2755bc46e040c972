/*
 * Carries one request line from a pipe client and the reply a handler sets. Response stays null
 * unless set, which produces an empty reply line.
 */
using System;

namespace WorkScheduler.Base.Common.InterprocessCommunication
{
    public class PipeMessageEventArgs
    {
        public PipeMessageEventArgs(string request)
        {
            Request = request ?? throw new ArgumentNullException(nameof(request));
        }

        public string Request { get; private set; }

        public string Response { get; set; }
    }
}
