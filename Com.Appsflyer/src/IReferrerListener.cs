/*
 * Exposes a Java referrer listener to .NET: the Register attributes map the Java type and each
 * callback, by name and JNI signature, to handler methods on an invoker class.
 */
namespace Com.Appsflyer
{
	[global::Android.Runtime.Register("com/appsflyer/ReferrerListener", "", "Com.Appsflyer.IReferrerListenerInvoker")]
	public interface IReferrerListener : global::Android.Runtime.IJavaObject
	{

		[global::Android.Runtime.Register("onReferrerNotFound", "()V", "GetOnReferrerNotFoundHandler:Com.Appsflyer.IReferrerListenerInvoker, AppsFlyerXamarinBindingAndroid")]
		void OnReferrerNotFound();

		/// <summary>
		/// The Java Map argument arrives here as a dictionary with string keys and string values.
		/// </summary>
		[global::Android.Runtime.Register("onReferrerReceived", "(Ljava/util/Map;)V", "GetOnReferrerReceived_Ljava_util_Map_Handler:Com.Appsflyer.IReferrerListenerInvoker, AppsFlyerXamarinBindingAndroid")]
		void OnReferrerReceived(global::System.Collections.Generic.IDictionary<string, string> p0);

	}
}
