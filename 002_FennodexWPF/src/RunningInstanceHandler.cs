/*
 * Keeps the app to one instance. A named mutex marks the first process, and later processes send
 * their arguments to it over a named pipe with the same name. The first process listens on the
 * thread pool and raises ArgumentsReceived with each batch it receives. Callers check
 * IsFirstInstance, then either start listening or pass their arguments on.
 */
using Fennodex.UI.NativeMethods;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Fennodex.WPF
{
    public class RunningInstanceHandler
    {
        public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;

        private readonly bool ownsMutex = false;
        private readonly string instanceId = "fennodex-windows-client";
        private readonly Mutex mutex;

        /// <summary>
        /// A random GUID name gives this process its own mutex and pipe, so it is always first and
        /// never talks to a running client.
        /// </summary>
        public RunningInstanceHandler(bool forceNewInstance = false)
        {
            // For unit and integration test
            if (forceNewInstance)
            {
                instanceId = Guid.NewGuid().ToString();
            }

            // ownsMutex is true only when this call created the mutex. The field keeps the mutex
            // referenced for the handler's lifetime.
            mutex = new Mutex(true, instanceId, out ownsMutex);
        }

        public bool IsFirstInstance { get => ownsMutex; }

        public bool PassArgumentsToFirstInstance(string[] arguments)
        {
            if (IsFirstInstance) { return false; }

            try
            {
                using (var client = new NamedPipeClientStream(instanceId))
                using (var writer = new StreamWriter(client))
                {
                    // Waits up to 200 ms for the first instance's pipe; a timeout is logged and
                    // the method returns false.
                    client.Connect(200);
                    foreach (var argument in arguments)
                    {
                        // Each argument is sent on its own line, so an argument containing a
                        // newline arrives as two. Disposing the writer flushes and closes the
                        // pipe, which ends the reader's loop on the other side.
                        writer.WriteLine(argument);
                    }
                }
                return true;
            }
            catch (TimeoutException timeoutException)
            {
                Logger.Error($"PassArgumentsToFirstInstance timed out: {timeoutException.Message}");
            }
            catch (IOException ioException)
            {
                Logger.Error($"PassArgumentsToFirstInstance failed with IOException: {ioException.Message}");
            }
            catch (InvalidOperationException invalidOperationException)
            {
                Logger.Error($"PassArgumentsToFirstInstance failed with InvalidOperationException: {invalidOperationException.Message}");
            }

            return false;
        }

        public void ListenForArgumentsFromSuccessiveInstances()
        {
            if (IsFirstInstance)
            {
                ThreadPool.QueueUserWorkItem(ListenForArguments);
            }
        }

        private void ListenForArguments(object state)
        {
            try
            {
                using (NamedPipeServerStream server = new NamedPipeServerStream(instanceId))
                using (StreamReader reader = new StreamReader(server))
                {                    
                    // Each pass serves one client; the finally block queues a fresh listener for
                    // the next one.
                    server.WaitForConnection();

                    var arguments = new List<string>();

                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        arguments.Add(line);
                    }

                    // The event is raised on another pool thread, so handlers that touch WPF
                    // objects must marshal to the dispatcher.
                    ThreadPool.QueueUserWorkItem(OnArgumentsReceived, arguments.ToArray());
                }
            }
            catch (IOException)
            {
                //Pipe was broken, connection was closed before ending stream.
                //Handle gracefully by just ignoring it.
            }
            finally
            {
                ThreadPool.QueueUserWorkItem(ListenForArguments);
            }
        }

        private void OnArgumentsReceived(object arguments)
        {
            ArgumentsReceived?.Invoke(this, new ArgumentsReceivedEventArgs((string[])arguments));
        }
    }
}
