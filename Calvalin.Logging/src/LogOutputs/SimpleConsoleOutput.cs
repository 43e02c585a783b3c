/*
 * Prints each item to standard output in LogItem.ToString's one-line format.
 */
using System;

namespace Calvalin.Logging.LogOutputs
{
	public class SimpleConsoleOutput : ILogOutput
	{
		#region Constructor
		public SimpleConsoleOutput()
		{
		}
		#endregion

		#region Public Methods
		public void Write(LogItem logItem)
		{
			Console.WriteLine(logItem);
		}
		#endregion
	}
}
