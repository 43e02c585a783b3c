namespace Calvalin.Logging
{
	public static class LogManager
	{
		#region Private Fields
		private static LogSettings SettingsPrototype;
		#endregion

		#region Constructors
		static LogManager()
		{
			SettingsPrototype = new LogSettings();
		}
		#endregion

		#region Internal Methods
		internal static ILog Create(int traceOffset)
		{
			return new Logger(SettingsPrototype.Clone() as LogSettings, traceOffset);
		}
		#endregion

		#region Public Methods
		public static ILog Create()
		{
			// Each logger gets its own shallow copy, but the LogOutput and TypeConstraints
			// references remain shared.
			return new Logger(SettingsPrototype.Clone() as LogSettings);
		}

		public static void InitWith(LogSettings settings)
		{
			// Stores a copy, so later edits to the caller's object do not reach loggers created
			// afterwards.
			SettingsPrototype = settings.Clone() as LogSettings;
		}
		#endregion
	}
}
