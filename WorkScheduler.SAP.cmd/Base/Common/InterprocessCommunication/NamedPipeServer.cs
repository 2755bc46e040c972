/*
 * Keeps a pool of listeners on one pipe name so several clients can be served at once. Each
 * listener that accepts a client triggers the creation of a fresh listener, so another client can
 * connect. Finished listeners are pruned at that moment, and the pool never exceeds the instance
 * cap. Every request from any listener is passed on through this class's NewRequest event, with
 * the listener as sender. Disposing disposes all listeners.
 */
using System;
using System.Collections.Generic;
using WorkScheduler.Base.Common.Auxiliary;

namespace WorkScheduler.Base.Common.InterprocessCommunication
{
    public class NamedPipeServer : Disposable
    {
        /// <summary>
        /// Also serves as the lock object for every change to the pool.
        /// </summary>
        private readonly List<NamedPipeServerInstance> servers_ = new List<NamedPipeServerInstance>();
        private readonly string pipeName_;
        private readonly int maxNumberOfServerInstances_;

        /// <summary>
        /// Defaults: up to 20 instances, with 4 listening from the start. A handler given here gets
        /// the requests that arrive as soon as the instances listen.
        /// </summary>
        public NamedPipeServer(string pipeName, EventHandler<PipeMessageEventArgs> newRequest = null) : this(pipeName, 20, 4, newRequest)
        {
        }

        public NamedPipeServer(string pipeName, int maxNumberOfServerInstances, int initialNumberOfServerInstances, EventHandler<PipeMessageEventArgs> newRequest = null)
        {
            NewRequest = newRequest;
            pipeName_ = pipeName ?? throw new ArgumentNullException(nameof(pipeName));
            if (maxNumberOfServerInstances <= 0)
                throw new ArgumentOutOfRangeException(nameof(maxNumberOfServerInstances));
            maxNumberOfServerInstances_ = maxNumberOfServerInstances;

            // A zero or negative initial count starts no listener, and new ones are only created
            // after a connection.
            if (initialNumberOfServerInstances > maxNumberOfServerInstances_)
                throw new ArgumentOutOfRangeException(nameof(initialNumberOfServerInstances));

            for (int i = 0; i < initialNumberOfServerInstances; i++)
                CreateServerInstance();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CleanServers(true);
        }

        public event EventHandler<PipeMessageEventArgs> NewRequest;

        private void CreateServerInstance()
        {
            // Connections arrive on several threads; the list is changed under its lock. Finished
            // instances are removed first, so their slots are free for the new listener.
            lock (servers_)
            {
                CleanServers(false);
                // At the cap no listener is added here; the next connection tries again after
                // pruning.
                if (servers_.Count < maxNumberOfServerInstances_)
                {
                    var serverinstance = new NamedPipeServerInstance(pipeName_, maxNumberOfServerInstances_);
                    // Runs on the connection callback before that instance's communication task
                    // starts, so a new listener is ready while the first client is still being
                    // served.
                    serverinstance.ClientConnected += (s, e) => CreateServerInstance();
                    // The lambda reads NewRequest each time it fires, so handlers attached after
                    // construction still receive requests.
                    serverinstance.NewRequest += (s, e) => NewRequest?.Invoke(s, e);
                    serverinstance.Start();

                    servers_.Add(serverinstance);
                }
            }
        }

        /// <summary>
        /// Monitor locks are reentrant, so this can run inside CreateServerInstance's lock. With
        /// false, it removes null entries and instances whose task has completed, faulted or been
        /// cancelled. Listeners still waiting have no task and stay.
        /// </summary>
        private void CleanServers(bool disposeAll)
        {
            lock (servers_)
            {
                if (disposeAll)
                {
                    foreach (var serverInstance in servers_)
                        serverInstance.Dispose();

                    servers_.Clear();
                }
                else
                {
                    // Walks backwards so RemoveAt does not shift entries that have not been
                    // visited yet.
                    for (int i = servers_.Count - 1; i >= 0; i--)
                    {
                        if (servers_[i] == null)
                            servers_.RemoveAt(i);
                        else if (servers_[i].TaskIsFinished())
                        {
                            servers_[i].Dispose();
                            servers_.RemoveAt(i);
                        }
                    }
                }
            }
        }
    }
}
