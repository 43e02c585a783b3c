/*
 * Registers a broadcast receiver for connectivity changes as soon as it is constructed and reports
 * only changes of the connected flag to a callback. The flag starts as connected, so a first
 * broadcast saying connected is ignored and a first one saying disconnected fires. Dispose
 * unregisters the receiver from the context it was registered with.
 */
using System;
using Android.Content;
using Android.Net;

namespace BelroVex.UI
{
    class NetworkStateListener : IDisposable
    {
        private Action<bool> _callback;

        private Context _context;

        private NetworkStateReceiver _receiver;

        private bool _connected = true;

        public NetworkStateListener(Context context, Action<bool> callback)
        {
            _context = context;
            _callback = callback;
            _receiver = new NetworkStateReceiver(this);
            var filter = new IntentFilter(ConnectivityManager.ConnectivityAction);
            context.RegisterReceiver(_receiver, filter);
        }

        public void Dispose()
        {
            _context.UnregisterReceiver(_receiver);
        }

        private class NetworkStateReceiver : BroadcastReceiver
        {
            private NetworkStateListener _outer;

            public NetworkStateReceiver(NetworkStateListener outer)
            {
                _outer = outer;
            }
            public override void OnReceive(Context context, Intent intent)
            {
                // A missing extra reads as false, which counts as connected.
                bool noConnection = intent.GetBooleanExtra(ConnectivityManager.ExtraNoConnectivity, false);
                bool connected = !noConnection;
                if (connected != _outer._connected)
                {
                    _outer._connected = connected;
                    _outer._callback(_outer._connected);
                }
            }
        }
    }
}
