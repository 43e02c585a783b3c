using System;
using System.Collections.Generic;
#if __ANDROID__
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Calvalin.Logging.LogOutputs;
#endif

namespace Calvalin.Logging
{
	public class LogSettings : ICloneable
	{
		#region Private Fields
		private const string DeviceIdKey = "Calvalin.Logging.LogSettings.DeviceId";
		#endregion

		#region Properties
		public string OSName { get; set; }

		public string OSVersion { get; set; }

		public string AppName { get; set; }

		public string AppVersion { get; set; }

		public string DeviceId { get; set; }

		public string DeviceModel { get; set; }

		public LogLevel LogLevel { get; set; }

		public ILogOutput LogOutput { get; set; }
		
		public IEnumerable<Type> TypeConstraints { get; set; }
		#endregion

		#region Constructors
		public LogSettings() : this(true)
		{
		}

		private LogSettings(bool initialize)
		{
			if (initialize)
				Initialize();
		}
		#endregion

		#region Public Methods
		public object Clone()
		{
			return new LogSettings(false)
			{
				LogLevel = LogLevel,
				AppName = AppName,
				AppVersion = AppVersion,
				OSName = OSName,
				OSVersion = OSVersion,
				DeviceId = DeviceId,
				DeviceModel = DeviceModel,
				LogOutput = LogOutput,
				TypeConstraints = TypeConstraints
			};
		}
		#endregion

		#region Private Methods
		private static string GetDeviceId(IUserPreferences preferences)
		{
			string deviceId = preferences.Get(DeviceIdKey);
			if (string.IsNullOrEmpty(deviceId))
			{
				deviceId = Guid.NewGuid().ToString();
				preferences.Set(DeviceIdKey, deviceId);
			}
			return deviceId;
		}

		#if __ANDROID__
		private void Initialize()
		{
			Context context = Android.App.Application.Context;
			PackageInfo info = context.PackageManager.GetPackageInfo(context.PackageName, 0);

			OSName = "Android";
			OSVersion = Build.VERSION.Release;
			AppName = context.PackageName;
			AppVersion = info.VersionName;
			DeviceId = GetDeviceId(new UserPreferences(context));
			DeviceModel = string.Format("{0} {1}", Build.Brand, Build.Model);
			LogLevel = Calvalin.Logging.LogLevel.All;
			LogOutput = new MultipleLogOutput(new ILogOutput[] {
					new SimpleNetOutput(new ErrorStorage(), Environment.GetEnvironmentVariable("BELROVEX_ERRORS_URL") ?? "http://errors.example/Error/Add-Json"), 
					new NativeLogOutput()
				});
		}
#endif
		#endregion
	}
}
