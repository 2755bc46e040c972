using System.IO;
using System.IO.Pipes;
using System.Text;

namespace WorkScheduler.Base.Common.InterprocessCommunication
{
    /// <summary>
    /// Client of <see cref="NamedPipeServer"/>: sends one line per request and reads the one reply
    /// line. The connection is made on the first request and kept until Dispose.
    /// </summary>
    public class NamedPipeClient : IDisposable
    {
        private const int c_DefaultTimeout = 5000;

        private readonly string pipeName_;
        private readonly int timeout_;
        private NamedPipeClientStream pipe_;
        private StreamReader reader_;
        private StreamWriter writer_;

        public NamedPipeClient(string pipeName) : this(pipeName, c_DefaultTimeout)
        {
        }

        /// <param name="timeout">Milliseconds to wait for the server when connecting.</param>
        public NamedPipeClient(string pipeName, int timeout)
        {
            pipeName_ = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
            timeout_ = timeout;
        }

        /// <summary>
        /// Returns the reply line, or null when the server closed the connection.
        /// </summary>
        public string SendRequest(string request)
        {
            if (pipe_ == null)
            {
                var pipe = new NamedPipeClientStream(".", pipeName_, PipeDirection.InOut);
                try
                {
                    pipe.Connect(timeout_);
                }
                catch
                {
                    pipe.Dispose();
                    throw;
                }
                pipe_ = pipe;
                var encoding = new UTF8Encoding(false);
                reader_ = new StreamReader(pipe_, encoding);
                writer_ = new StreamWriter(pipe_, encoding) { AutoFlush = true };
            }

            writer_.WriteLine(request);
            return reader_.ReadLine();
        }

        public void Dispose()
        {
            pipe_?.Dispose();
            pipe_ = null;
            GC.SuppressFinalize(this);
        }
    }
}
