/*
 * Key-value store of strings that SimpleNetOutput uses to keep a pending error record.
 */
namespace Calvalin.Logging
{
	public interface IErrorStorage
	{
		#region Methods
		string Load(string key);
		void Save(string key, string value);
		#endregion
	}
}
