// Stand-in for the Android host (Xamarin.Android's Mono.Android): the Java.Lang, Java.Util and
// Android.Runtime members the project calls, done on plain .NET objects.
using System;
using System.Globalization;
using System.Reflection;

namespace Java.Lang
{
	public interface ICharSequence : Android.Runtime.IJavaObject
	{
	}

	public class Object : Android.Runtime.IJavaObject
	{
		public void Dispose()
		{
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new String(value);
		}
	}

	public sealed class String : Object, ICharSequence
	{
		private readonly string _value;

		public String(string value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return _value;
		}
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message = null) : base(message)
		{
		}
	}

	public class Exception : Throwable
	{
		public Exception(string message = null) : base(message)
		{
		}
	}

	/// <summary>A Java class, looked at through .NET reflection.</summary>
	public sealed class Class : Object
	{
		private readonly Type _type;

		private Class(Type type)
		{
			_type = type;
		}

		public static Class FromType(Type type)
		{
			return new Class(type);
		}

		public Reflect.Field GetDeclaredField(string name)
		{
			var field = _type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (field == null)
			{
				throw new Exception("No field " + name);
			}
			return new Reflect.Field(field);
		}
	}
}

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		private readonly FieldInfo _field;

		internal Field(FieldInfo field)
		{
			_field = field;
		}

		public bool Accessible { get; set; }

		public void SetBoolean(Java.Lang.Object obj, bool value)
		{
			_field.SetValue(_field.IsStatic ? null : obj, value);
		}
	}
}

namespace Java.Util
{
	public sealed class Locale : Java.Lang.Object
	{
		private static Locale _default;

		public Locale(string language)
		{
			Language = language.ToLowerInvariant();
		}

		public string Language { get; private set; }

		/// <summary>Starts as the host's own language.</summary>
		public static Locale Default
		{
			get { return _default ?? (_default = new Locale(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)); }
			set { _default = value; }
		}
	}
}

namespace Android.Runtime
{
	public interface IJavaObject : IDisposable
	{
	}

	public enum JniHandleOwnership
	{
		DoNotTransfer = 0
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name, string signature, string connector)
		{
		}
	}

	/// <summary>Names the app's generated Resource class; the host maps resources through it.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ResourceDesignerAttribute : Attribute
	{
		public ResourceDesignerAttribute(string fullName)
		{
			FullName = fullName;
		}

		public string FullName { get; private set; }
		public bool IsApplication { get; set; }
	}

	/// <summary>Called by the app's generated Resource class; the ids of a lone app need no updating.</summary>
	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}

	public class RaiseThrowableEventArgs : EventArgs
	{
		public RaiseThrowableEventArgs(System.Exception e)
		{
			Exception = e;
		}

		public System.Exception Exception { get; private set; }
	}

	public static class AndroidEnvironment
	{
		/// <summary>Raised for an exception that escapes code run by the main looper; then the app dies.</summary>
		public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

		internal static void Raise(System.Exception e)
		{
			UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(e));
		}
	}
}
