/*
 * String settings by key, used to keep the generated device id across runs.
 */
namespace Calvalin.Logging
{
	internal interface IUserPreferences
	{
		string Get(string key);
		void Set(string key, string value);
	}
}
