/*
 * Bit flags, so one settings value can enable several levels; All sets all four.
 */
using System;

namespace Calvalin.Logging
{
	[Flags]
	public enum LogLevel
	{
		Off = 0,
		Trace = 1,
		Debug = 2,
		Error = 4,
		Fatal = 8,
		All = Error | Fatal | Trace | Debug
	}
}
