// Stand-in for Xamarin.Essentials.Connectivity (NetworkAccess, ConnectivityChanged) and its event
// args and enum. The terminal has Internet access until a host changes it with
// SendConnectivityChanged, which raises ConnectivityChanged when the access changes.
using System;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access)
        {
            NetworkAccess = access;
        }

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>Host hook: the terminal's network access becomes <paramref name="access"/>.</summary>
        public static void SendConnectivityChanged(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
