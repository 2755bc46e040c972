/*
 * Exercises the shared infrastructure one piece at a time: message delivery by type and ident
 * code, change notification of the binding collections, enum and XML helpers, the rotating file
 * log, string encryption and the named pipe request channel. Each test builds its own objects. The
 * log test writes into a TestEnvironment folder that is disposed when the test ends.
 */
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Xml;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Common.InterprocessCommunication;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Provider;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Tests.Base
{
    public class InfrastructureTests
    {
        /// <summary>
        /// Records every message it is handed, in arrival order, so the assertions can tell which
        /// registrations were reached.
        /// </summary>
        private sealed class Recipient
        {
            public List<string> Received { get; } = new();
            public void Take(string message) => Received.Add(message);
        }

        [Fact]
        public void MessengerDeliversByTypeAndIdentCodeAndDropsDeadRecipients()
        {
            var messenger = new Messenger();
            var plain = new Recipient();
            var coded = new Recipient();
            messenger.Register<string>(plain, plain.Take);
            messenger.Register<string>(coded, "dialog", coded.Take);

            // Send without an ident code reaches only plain, because coded registered under
            // "dialog". For an unknown ident code, Send throws ArgumentOutOfRangeException, while
            // TrySend returns false, as it also does for int, which has no recipients.
            messenger.Send("to plain");
            Assert.True(messenger.TrySend("to dialog", "dialog"));
            Assert.False(messenger.TrySend(42));
            Assert.Throws<ArgumentOutOfRangeException>(() => messenger.Send("nobody", "other"));
            Assert.Equal(new[] { "to plain" }, plain.Received);
            Assert.Equal(new[] { "to dialog" }, coded.Received);

            // Once the "dialog" registration is removed, nothing answers it. The two calls that
            // follow name a message type with no registrations and must not throw.
            messenger.Unregister<string>(coded, "dialog");
            Assert.False(messenger.TrySend("again", "dialog"));
            messenger.Unregister<Recipient>(coded, "dialog");
            messenger.UnregisterAll<Recipient>();

            // The recipient is created in a separate method so that no local of this test keeps it
            // alive. After a full collection, GetIdentCodes lists only the null code of plain, so
            // the dead "gone" registration has been dropped.
            RegisterShortLived(messenger);
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.Equal(new string[] { null }, messenger.GetIdentCodes<string>());
        }

        private static void RegisterShortLived(Messenger messenger)
        {
            var shortLived = new Recipient();
            messenger.Register<string>(shortLived, "gone", shortLived.Take);
        }

        [Fact]
        public void CollectionsReportReplacedItemsAndTakeFiltersAndDuplicateEnumValues()
        {
            var tasks = new TaskBindingList { new WorkScheduler.Base.Model.Task(1, "Old") };
            var changes = new List<NotifyCollectionChangedEventArgs>();
            tasks.CollectionChanged += (s, e) => changes.Add(e);
            ((IList<WorkScheduler.Base.Model.Task>)tasks)[0] = new WorkScheduler.Base.Model.Task(1, "New");
            Assert.Equal((NotifyCollectionChangedAction.Replace, "Old"), (changes.Single().Action, ((WorkScheduler.Base.Model.Task)changes.Single().OldItems[0]).Description));

            var dictionary = new BindingDictionary<int, object>(Comparer<KeyValuePair<int, object>>.Create((a, b) => a.Key.CompareTo(b.Key)));
            ((IList)dictionary)[0] = new KeyValuePair<int, object>(1, "one");
            dictionary.Filter = "Shift = 'Day'";
            Assert.Equal("one", dictionary[1]);

            // HttpStatusCode has several names sharing one value, so building the dictionary must
            // cope with duplicate values.
            Assert.Contains("OK", OptionSettingType.EnumValuesDict(typeof(HttpStatusCode), null).Keys);
            var activity = new XmlDocument().CreateElement("Activity");
            activity.SetAttribute("number", "1");
            // Renaming the element keeps its attributes.
            Assert.Equal("1", KonfigurationManager.RenameXmlElement(activity, "Task").GetAttribute("number"));
        }

        [Fact]
        public void FileLogProviderWritesLevelsAboveTheMinimumAndRotatesLargeFiles()
        {
            using var env = new TestEnvironment();
            var file = env.PathOf("app.log");
            // With MinLogLevel at Debug, the Trace line is left out and the Warning line is
            // written with the [W] marker.
            ILogProvider log = new FileLogProvider(file) { MinLogLevel = LogLevel.Debug };
            log.Trace("hidden");
            log.Warning("shown");
            Assert.DoesNotContain("hidden", File.ReadAllText(file));
            Assert.Contains("[W]", File.ReadAllText(file));

            // Grows the file to 4194305 bytes (4 MiB plus one). The next write moves the whole
            // file to app.log.ba1 and starts a new app.log holding the error's message.
            File.WriteAllBytes(file, new byte[4194305]);
            log.Error(new InvalidOperationException("boom"));

            Assert.Equal(4194305, new FileInfo(file + ".ba1").Length);
            Assert.Contains("boom", File.ReadAllText(file));
        }

        [Fact]
        public void CryptRoundTripsAndHidesThePassword()
        {
            // The cipher text must not show the plain text, and two encryptions of the same input
            // must differ. Decryption must restore the input, non-ASCII letter included.
            var cipher = Crypt.EncryptString("secret päss");
            Assert.DoesNotContain("secret", cipher);
            Assert.NotEqual(cipher, Crypt.EncryptString("secret päss"));
            Assert.Equal("secret päss", Crypt.DecryptString(cipher));
        }

        [Fact]
        public void NamedPipeClientAndServerExchangeOneLinePerRequest()
        {
            var pipeName = "ws-test-" + Guid.NewGuid().ToString("N");
            using var server = new NamedPipeServer(pipeName, 2, 1);
            // Each request is answered with the handler's Response. An exception thrown by the
            // handler comes back to the client as text containing its message, and the server goes
            // on answering.
            server.NewRequest += (s, e) =>
            {
                if (e.Request == "fail") throw new InvalidOperationException("refused");
                e.Response = e.Request.ToUpperInvariant();
            };

            var client = new NamedPipeClient(pipeName, 5000);
            Assert.Equal("HELLO", client.SendRequest("hello"));
            Assert.Contains("refused", client.SendRequest("fail"));
            Assert.Equal("AGAIN", client.SendRequest("again"));

            // With both instances taken, the slot of a finished connection goes to a new listener.
            client.Dispose();
            // Gives the server time to notice the closed connection before the next client
            // connects.
            Thread.Sleep(500);
            using var second = new NamedPipeClient(pipeName, 5000);
            Assert.Equal("TWO", second.SendRequest("two"));
            using var third = new NamedPipeClient(pipeName, 5000);
            // Runs the third request on a worker and waits at most five seconds, so a server that
            // never answers fails the test instead of hanging it.
            var reply = System.Threading.Tasks.Task.Run(() => third.SendRequest("three"));
            Assert.True(reply.Wait(5000) && reply.Result == "THREE");
        }
    }
}
