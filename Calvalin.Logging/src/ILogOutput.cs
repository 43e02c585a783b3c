/*
 * Destination that receives each finished LogItem from a logger and writes it somewhere.
 */
namespace Calvalin.Logging
{
	public interface ILogOutput
	{
		#region Methods
		void Write(LogItem logItem);
		#endregion
	}
}
