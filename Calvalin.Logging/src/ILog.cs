/*
 * Logging calls a logger offers: trace, formatted debug and error text, and exceptions.
 */
using System;

namespace Calvalin.Logging
{
	public interface ILog
	{
		void Trace();
	
		void Debug(string text = "", params object[] opt);
	
		void Error(string text = "", params object[] opt);
	
		void Fatal(Exception ex);
	}
}
