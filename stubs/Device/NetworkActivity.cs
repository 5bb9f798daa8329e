// Part of the device stand-in (the Android host's part): the requests the app has on the network, counted
// from the HTTP client's diagnostic events, so that the device waits for answers before it reads the screen.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AndroidDevice
{
    internal sealed class NetworkActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private const string HttpListenerName = "HttpHandlerDiagnosticListener";
        private const string RequestEvent = "System.Net.Http.Request";
        private const string ResponseEvent = "System.Net.Http.Response";
        private static readonly object Locker = new object();
        private static NetworkActivity instance;
        private int inFlight;

        private NetworkActivity()
        {
        }

        public static NetworkActivity Start()
        {
            lock (Locker)
            {
                if (instance == null)
                {
                    instance = new NetworkActivity();
                    DiagnosticListener.AllListeners.Subscribe(instance);
                }
                return instance;
            }
        }

        /// <summary>
        /// Requests sent and not yet answered (or failed).
        /// </summary>
        public bool IsBusy => Volatile.Read(ref inFlight) > 0;

        void IObserver<DiagnosticListener>.OnNext(DiagnosticListener listener)
        {
            if (listener.Name == HttpListenerName)
                listener.Subscribe(this, name => name == RequestEvent || name == ResponseEvent);
        }

        void IObserver<KeyValuePair<string, object>>.OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == RequestEvent)
                Interlocked.Increment(ref inFlight);
            else if (value.Key == ResponseEvent)
                Interlocked.Decrement(ref inFlight);
        }

        void IObserver<DiagnosticListener>.OnCompleted()
        {
        }

        void IObserver<DiagnosticListener>.OnError(Exception error)
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnCompleted()
        {
        }

        void IObserver<KeyValuePair<string, object>>.OnError(Exception error)
        {
        }
    }
}
