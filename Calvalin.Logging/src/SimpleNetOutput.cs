using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Calvalin.Logging
{
	public class SimpleNetOutput : ILogOutput
	{
		#region Private Classes
		private class EmptyErrorStorage : IErrorStorage
		{
			#region IErrorStorage implementation
			public string Load(string key)
			{
				return null;
			}

			public void Save(string key, string value)
			{
			}
			#endregion
		}
		#endregion

		#region Constants
		private const string LastErrorKeyFormat = "Calvalin.Logging.SimpleNetOutput.LastError.[{0}]";
		#endregion
		#region Private Fields
		private WebClient _webClient;
		private Uri _serverUri;
		private IErrorStorage _storage;
		private string _lastErrorKey;
		#endregion

		#region Constructor
		public SimpleNetOutput(IErrorStorage storage = null, string serverUrl = "http://errors.example/Error/Add-Json")
		{
			// The key depends on the URL's hash, so each server keeps a separate pending error. The
			// hash must be the same in the next run (string.GetHashCode differs from run to run).
			_lastErrorKey = string.Format(LastErrorKeyFormat,
				BitConverter.ToInt32(MD5.HashData(Encoding.UTF8.GetBytes(serverUrl)), 0));

			_serverUri = new Uri(serverUrl);
			_storage = storage ?? new EmptyErrorStorage();
			// Resends an error that was stored but not sent in an earlier run; this runs during
			// construction.
			UploadLastErrorIfExists();
		}
		#endregion

		#region Properties
		private WebClient WebClient { get { return _webClient ?? (_webClient = CreateWebClient()); } }
		#endregion

		#region Public Methods
		public void Write(LogItem logItem)
		{
			if (logItem.Level.Equals(LogLevel.Fatal))
			{
				string errorRecord = logItem.ToJson();
				// Saved before the upload, so a crash in the middle of sending still leaves the
				// record for the next start.
				_storage.Save(_lastErrorKey, errorRecord);
				try
				{
					// A client of its own: the shared one may still be resending the stored error,
					// or another thread may be sending its fatal, and a WebClient takes one at a time.
					using (var client = new WebClient())
					{
						client.UploadString(_serverUri, errorRecord);
					}
				}
				catch (WebException)
				{
					// The record stays stored so it can be resent at the next start.
					return;
				}
				// Storing null marks the pending error as delivered.
				_storage.Save(_lastErrorKey, null);
			}
		}
		#endregion

		#region Private Methods
		private void UploadLastErrorIfExists()
		{
			var lastData = _storage.Load(_lastErrorKey);
			if (!string.IsNullOrEmpty(lastData) && !WebClient.IsBusy)
			{
				WebClient.UploadStringAsync(_serverUri, lastData);
			}
		}

		private void UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			// Clears the record only after the async upload succeeds; on failure it stays for the
			// next attempt.
			if (!e.Cancelled && e.Error == null)
				_storage.Save(_lastErrorKey, null);
		}

		private WebClient CreateWebClient()
		{
			var client = new WebClient();
			client.UploadStringCompleted += UploadStringCompleted;
			return client;
		}
		#endregion
	}
}
