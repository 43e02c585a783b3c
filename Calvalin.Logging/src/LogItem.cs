/*
 * Holds one log event: its message, level and tag, the calling method and type, the thread id, and
 * app and device details copied from LogSettings. ToJson builds the record sent over the network,
 * and ToString builds the one-line text used by the console and native outputs.
 */
using System.Linq;
using System.Reflection;
using System;
using System.Text.Json;

namespace Calvalin.Logging
{
	public class LogItem
	{
		#region Properties
		public string Tag { get; set; }
		public string Text { get; set; }
		public LogLevel Level { get; set; }
		public string AppName { get; set; }
		public string AppVersion  { get; set; }
		public string SourceId  { get; set; }
		public string DeviceModel  { get; set; }
		public string OSName  { get; set; }
		public string OSVersion  { get; set; }
		public string SourceTypeName
		{
			get
			{
				// Empty rather than null, so the JSON record always has a string here.
				return SourceType != null? SourceType.Name : string.Empty;
			}
		}
		public string MethodName
		{
			get
			{
				return MethodInfo != null? MethodInfo.Name : string.Empty;
			}
		}
		public MethodBase MethodInfo { get; set; }
		public Type SourceType { get; set;}
		public int ThreadId { get; set; }
		#endregion

		#region Constructor
		/// <summary>
		/// Copies the settings values once, so later changes to the settings object don't reach
		/// this item.
		/// </summary>
		public LogItem(LogSettings settings)
		{
			SourceId = settings.DeviceId;
			DeviceModel = settings.DeviceModel;
			AppName = settings.AppName;
			AppVersion = settings.AppVersion;
			OSName = settings.OSName;
			OSVersion = settings.OSVersion;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Level is written as its name, such as "Fatal", not as its number.
		/// </summary>
		public string ToJson()
		{
			// The serializer quotes the names and escapes the values, such as the quotes and line
			// breaks of a stack trace.
			return JsonSerializer.Serialize(new { Tag, Text, Level = Level.ToString(), AppName, AppVersion, SourceId, DeviceModel, OSName, OSVersion, SourceTypeName, MethodName });
		}

		/// <summary>
		/// Reads MethodInfo and SourceType directly, so both must be set first; Logger sets both.
		/// Example: thread 5, tag Error, Save(key, value) in Foo gives "#5 [Error: Foo] Save(key,
		/// value) text".
		/// </summary>
		public override string ToString()
		{
			var paramInfo = MethodInfo.GetParameters().Select(p => p.Name);
			var parameters = string.Join(", ", paramInfo.ToArray());
			return string.Format("#{0} [{1}: {2}] {3}({4}) {5}", ThreadId, Tag, SourceType.Name, MethodInfo.Name, parameters, Text);
		}
		#endregion
	}
}
