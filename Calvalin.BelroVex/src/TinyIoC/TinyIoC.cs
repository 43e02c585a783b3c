#if PORTABLE
#define COMPILED_EXPRESSIONS
#endif

#if NETFX_CORE
#define COMPILED_EXPRESSIONS
#endif

#if (!SILVERLIGHT && !SALFORDCOMPACT && !UNITY && !PORTABLE && !NETFX_CORE)
#define APPDOMAIN_GETASSEMBLIES
#endif

#if (!SALFORDCOMPACT && !UNITY && !PORTABLE)
#define COMPILE_TO_ASSEMBLY
#endif

namespace TinyIoC
{
#if COMPILE_TO_ASSEMBLY
#if APPDOMAIN_GETASSEMBLIES
#endif
#if !UNITY && !NETFX_CORE
	using System.Reflection.Emit;
#endif
	using System;
#endif
	using System.Collections.Generic;

	/// <summary>
	/// Action to take when an unregistered type is requested
	/// </summary>
	public enum UnregisteredResolutionActions
	{
		/// <summary>
		/// Attempt to resolve type, even if the type isn't registered. 
		/// 
		/// Registered types/options will always take precedence.
		/// </summary>
		AttemptResolve,

		/// <summary>
		/// Fail resolution if type not explicitly registered
		/// </summary>
		Fail,

		/// <summary>
		/// Attempt to resolve unregistered type if requested type is generic
		/// and either the type itself or an unbound generic type was registered.
		/// </summary>
		GenericsOnly
	}

	/// <summary>
	/// Action to take when a named resolution fails
	/// </summary>
	public enum NamedResolutionFailureActions
	{
		/// <summary>
		/// Attempt to resolve the unnamed (default) type. If arguments were passed to the Resolve method the
		/// the container will attempt to construct the unnamed type.
		/// </summary>
		AttemptUnnamedResolution,

		/// <summary>
		/// Fail with a ResolutionException
		/// </summary>
		Fail,
	}

	/// <summary>
	/// Container of registered instances, one per type.
	/// </summary>
	public sealed class TinyIoCContainer
	{
		private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

		public static TinyIoCContainer Current { get; } = new TinyIoCContainer();

		/// <summary>
		/// Registers the instance under T, replacing an earlier registration of T.
		/// </summary>
		public void Register<T>(T instance) where T : class
		{
			lock (_instances)
				_instances[typeof(T)] = instance;
		}

		public T Resolve<T>() where T : class
		{
			lock (_instances)
			{
				object instance;
				if (_instances.TryGetValue(typeof(T), out instance))
					return (T)instance;
			}
			throw new InvalidOperationException("Unable to resolve type: " + typeof(T).FullName);
		}
	}
}
