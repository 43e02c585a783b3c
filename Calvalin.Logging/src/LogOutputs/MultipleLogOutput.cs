/*
 * Sends one log item to several outputs in array order; an exception from one stops the rest.
 */
namespace Calvalin.Logging.LogOutputs
{
	public class MultipleLogOutput : ILogOutput
	{
		#region Private Fields
		private ILogOutput[] _logOutputs;
		#endregion

		#region Constructor
		public MultipleLogOutput(ILogOutput[] logOutputs)
		{
			// The array is kept as given, not copied.
			_logOutputs = logOutputs;
		}
		#endregion

		#region Public Methods
		public void Write(LogItem logItem)
		{
			foreach (var output in _logOutputs)
			{
				output.Write(logItem);
			}
		}
		#endregion
	}
}
