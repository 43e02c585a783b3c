// Stand-in for the Android host (Xamarin.Android's Mono.Android): the LayoutInflater, which builds
// views from the app's layout XML (Resources/layout/NAME.xml beside the app's assembly).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
	/// <summary>The android: attributes of one layout element.</summary>
	internal sealed class AttributeSet : Java.Lang.Object, IAttributeSet
	{
		private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		private readonly XElement _element;

		public AttributeSet(XElement element)
		{
			_element = element;
		}

		public string this[string name]
		{
			get { return (string)_element.Attribute(AndroidNs + name); }
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		private static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

		private LayoutInflater(Context context)
		{
			Context = context;
		}

		public Context Context { get; private set; }

		public static LayoutInflater From(Context context)
		{
			return new LayoutInflater(context);
		}

		public static LayoutInflater FromContext(Context context)
		{
			return From(context);
		}

		public View Inflate(int resource, ViewGroup root)
		{
			return Inflate(resource, root, root != null);
		}

		/// <summary>Returns the root when the views were added to it, else the new view.</summary>
		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var view = Create(XElement.Load(Host.ResourceFile("layout", resource)));
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		/// <summary>A tag names a widget (TextView) or a class by its full name, in any case (android.support.v4.view.ViewPager, BelroVex.UI.Layout.CaptchaView).</summary>
		private View Create(XElement element)
		{
			var name = element.Name.LocalName;
			var ctor = Find(name)?.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
			if (ctor == null)
			{
				throw new Java.Lang.Exception("Binary XML file: Error inflating class " + name);
			}
			View view;
			try
			{
				view = (View)ctor.Invoke(new object[] { Context, new AttributeSet(element) });
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			foreach (var child in element.Elements())
			{
				((ViewGroup)view).AddView(Create(child));
			}
			return view;
		}

		private static Type Find(string name)
		{
			lock (Types)
			{
				Type type;
				if (!Types.TryGetValue(name, out type))
				{
					var assemblies = new[] { typeof(View).Assembly, Host.App }.Where(a => a != null);
					type = assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => typeof(View).IsAssignableFrom(t) && (name.Contains('.')
						? string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase)
						: t.Name == name && (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views")));
					Types[name] = type;
				}
				return type;
			}
		}
	}
}
