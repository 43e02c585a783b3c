/*
 * Stores strings in the app's default Android shared preferences and reopens them on every call.
 */
using Android.App;
using Android.Content;
using Android.Preferences;

namespace Calvalin.Logging
{
	internal class UserPreferences : IUserPreferences
	{
		#region Private Fields
		private readonly Context _context;
		#endregion

		#region Constructor
		public UserPreferences(Context context)
		{
			_context = context;
		}
		#endregion

		#region IUserPreferences implementation
		public string Get(string key)
		{
			string result;
			using (var preferences = PreferenceManager.GetDefaultSharedPreferences(_context))
			{
				// Null when the key was never set, which GetDeviceId treats as missing.
				result = preferences.GetString(key, null);
			}
			return result;
		}

		public void Set(string key, string value)
		{
			using (var preferences = PreferenceManager.GetDefaultSharedPreferences(_context))
			{
				using (var editor = preferences.Edit())
				{
					editor.PutString(key, value);
					// Commit writes synchronously, so the value is saved before Set returns.
					editor.Commit();
				}
			}
		}
		#endregion
	}
}
