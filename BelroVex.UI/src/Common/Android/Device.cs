using Android.Content;
using Android.OS;
using Android.Provider;
using Calvalin.BelroVex.Common;

namespace BelroVex.Common.Android
{
    /// <summary>
    /// The Android device as the shared code sees it. DeviceId is the Android id, which the
    /// server uses to tell a known device from a new one.
    /// </summary>
    public class Device : IDevice
    {
        private readonly Context _context;

        public Device(Context context)
        {
            _context = context;
        }

        public string Model
        {
            get { return string.Format("{0} {1}", Build.Brand, Build.Model); }
        }

        public string OsName
        {
            get { return "Android"; }
        }

        public string OsVersion
        {
            get { return Build.VERSION.Release; }
        }

        public string DeviceId
        {
            get { return Settings.Secure.GetString(_context.ContentResolver, Settings.Secure.AndroidId); }
        }
    }
}
