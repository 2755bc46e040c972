using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using WorkScheduler.Base.Common.Auxiliary;

namespace WorkScheduler.Base.Common.InterprocessCommunication
{
    public class NamedPipeServerInstance : Disposable
    {
        private readonly NamedPipeServerStream server_;
        private bool disposed_;

        public NamedPipeServerInstance(string pipeName, int maxNumberOfServerInstances)
        {
            // Byte mode (lines carry the messages; message mode is Windows-only) and asynchronous I/O; every instance shares the pipe name and the same
            // OS-level instance cap.
            server_ = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumberOfServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Listens for a client; called once the events are subscribed, so no request is missed.
        /// </summary>
        public void Start()
        {
            server_.BeginWaitForConnection(OnConnected, null);
        }

        protected override void DisposingCore()
        {
            // The flag is set first: disposing completes the pending wait, whose callback reads it.
            disposed_ = true;
            server_.Dispose();
        }

        public Task TaskCommunication { get; private set; }

        public bool TaskIsFinished()
        {
            return (TaskCommunication != null)
                   && (TaskCommunication.IsCompleted
                       || TaskCommunication.IsCanceled
                       || TaskCommunication.IsFaulted);
        }

        public event EventHandler ClientConnected;
        public event EventHandler<PipeMessageEventArgs> NewRequest;

        private void OnConnected(IAsyncResult result)
        {
            // Disposing the stream completes the pending wait, so this callback still runs; ending
            // the wait at that point would throw.
            if (disposed_)
                return;

            server_.EndWaitForConnection(result);
            ClientConnected?.Invoke(this, EventArgs.Empty);
            // The callback returns at once, so the connection handling does not block the I/O
            // completion thread.
            TaskCommunication = Task.Factory.StartNew(Communication);
        }

        /// <summary>
        /// One request per line. Each line gets exactly one reply line, written in UTF-8, even when
        /// the handler throws; in that case the reply is the exception text, its line breaks written as the text \r\n.
        /// </summary>
        private void Communication()
        {
            using (var reader = new StreamReader(server_))
            {
                while (reader.EndOfStream == false)
                {
                    string message = reader.ReadLine();
                    if (message != null)
                    {
                        PipeMessageEventArgs e = new PipeMessageEventArgs(message);
                        try
                        {
                            NewRequest?.Invoke(this, e);
                        }
                        catch (Exception exc)
                        {
                            e.Response = exc.ToString().Replace(Environment.NewLine, "\\r\\n");
                        }

                        // A null Response still sends an empty line, so the client does not wait
                        // forever for a reply.
                        string responseline = e.Response + Environment.NewLine;
                        var responsebytes = Encoding.UTF8.GetBytes(responseline);
                        server_.Write(responsebytes, 0, responsebytes.Length);
                    }
                }
            }
        }
    }
}
