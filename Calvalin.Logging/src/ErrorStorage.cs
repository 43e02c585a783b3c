using System;
using System.Security;
using System.IO;
using Environment = System.Environment;

namespace Calvalin.Logging
{
	public class ErrorStorage : IErrorStorage
	{
		public ErrorStorage()
		{
		}

		#region IErrorStorage implementation
		/// <summary>
		/// Returns null when the file is missing or unreadable, which callers treat as no pending
		/// error.
		/// </summary>
		public string Load(string key)
		{
			try
			{
				string filePath = GetSpecialPath(key);
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath);
				}
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (SecurityException)
			{
			}
			return null;
		}

		public void Save(string key, string value)
		{
			try
			{
				// File and access errors are ignored, so a failed save goes unnoticed and the
				// error can be lost.
				File.WriteAllText(GetSpecialPath(key), value);
			}
			catch (ArgumentException)
			{
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (SecurityException)
			{
			}
		}
		#endregion

		#region Private Methods
		private string GetSpecialPath(string key)
		{
			// The key is used directly as the file name in the user's home folder (Personal is empty
			// here when the home folder has no Documents, which left the file in the current folder).
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), key);
		}
		#endregion
	}
}
