// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): layout and menu
// inflation from the XML under Resources/, the attribute sets handed to view constructors, menus, the screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Util;
using Android.Views;

namespace AndroidStandIn
{
	/// <summary>The attributes of one layout element (IAttributeSet), with the items of its style="@style/x".</summary>
	public sealed class XmlAttributes : Java.Lang.Object, IAttributeSet
	{
		public XElement Element { get; }

		public XmlAttributes(XElement element) { this.Element = element; }

		/// <summary>Raw value of android:<paramref name="name"/> (or of the app attribute when android is false), or null.</summary>
		public string Get(string name, bool android = true)
		{
			foreach (var a in this.Element.Attributes())
				if (a.Name.LocalName == name && (a.Name.NamespaceName == ResourceTable.AndroidNs) == android
					&& a.Name.NamespaceName != "http://schemas.android.com/tools" && (android || a.Name.Namespace != XNamespace.None))
					return a.Value;
			var style = (string)this.Element.Attribute("style");
			return style == null ? null : ResourceTable.StyleItem(style, android ? "android:" + name : name);
		}
	}

	public static class Inflation
	{
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		public static TypedArray ObtainStyledAttributes(Context context, IAttributeSet set, int[] attrs) => new TypedArray(context, set as XmlAttributes, attrs);

		/// <summary>Builds the views of <paramref name="x"/> (a layout root); as LayoutInflater.Inflate.</summary>
		public static View Inflate(Context context, XElement x, ViewGroup root, bool attach)
		{
			// Here only a null root is rejected, and with attach false the children are still
			// added to root, whereas Android throws InflateException for a merge root unless
			// attachToRoot is true.
			if (x.Name.LocalName == "merge")
			{
				Children(context, x, root ?? throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true"));
				return root;
			}
			var a = new XmlAttributes(x);
			var view = Create(context, x, a);
			var lp = root?.GenerateLayoutParams(a);
			Children(context, x, view as ViewGroup);
			if (root != null && attach)
			{
				root.AddView(view, lp);
				return root;
			}
			if (lp != null)
				view.LayoutParameters = lp;
			return view;
		}

		static void Children(Context context, XElement x, ViewGroup parent)
		{
			if (parent == null)
				return;
			foreach (var e in x.Elements())
			{
				var name = e.Name.LocalName;
				// The requestFocus tag is skipped, while Android makes the enclosing view request
				// focus.
				if (name == "requestFocus")
					continue;
				var a = new XmlAttributes(e);
				if (name == "include")
				{
					var lx = ResourceTable.Layout(ResourceTable.ResolveId((string)e.Attribute("layout")));
					if (lx.Name.LocalName == "merge")
					{
						Children(context, lx, parent);
						continue;
					}
					var la = new XmlAttributes(lx);
					var iv = Create(context, lx, la);
					Children(context, lx, iv as ViewGroup);
					// Only the include's android:id is carried over to the included root; its
					// android:visibility is ignored here, whereas Android applies it too.
					if (a.Get("id") != null)
						iv.Id = ResourceTable.ResolveId(a.Get("id"));
					parent.AddView(iv, parent.GenerateLayoutParams(a.Get("layout_width") != null ? a : la));
					continue;
				}
				var v = Create(context, e, a);
				var lp = parent.GenerateLayoutParams(a);
				Children(context, e, v as ViewGroup);
				parent.AddView(v, lp);
			}
		}

		static View Create(Context context, XElement e, XmlAttributes a)
		{
			var type = ViewType(e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName);
			try
			{
				return (View)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { context, a }, null);
			}
			catch (TargetInvocationException ex)
			{
				// The constructor's exception is rethrown as it is, whereas Android wraps such
				// failures in an InflateException.
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		/// <summary>Framework tags ("TextView"), support names ("android.support.v7.widget.Toolbar"), and the app's [Register("java.name")] views.</summary>
		public static Type ViewType(string tag)
		{
			lock (types)
			{
				if (types.TryGetValue(tag, out var t))
					return t;
				var mine = typeof(Inflation).Assembly;
				if (!tag.Contains('.'))
					t = new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(p => mine.GetType(p + tag)).FirstOrDefault(x => x != null);
				else
				{
					t = ResourceTable.App?.GetTypes().FirstOrDefault(x => typeof(View).IsAssignableFrom(x)
						&& (RegisterName(x) == tag || string.Equals(x.FullName, tag, StringComparison.OrdinalIgnoreCase)));
					t = t ?? mine.GetType(string.Join(".", tag.Split('.').Select(s => char.ToUpperInvariant(s[0]) + s.Substring(1))));
				}
				if (t == null || !typeof(View).IsAssignableFrom(t))
					throw new InflateException("Binary XML file: Error inflating class " + tag);
				return types[tag] = t;
			}
		}

		static string RegisterName(Type t) => t.GetCustomAttributesData().FirstOrDefault(d => d.AttributeType.Name == "RegisterAttribute")?.ConstructorArguments[0].Value as string;

		/// <summary>Adds the items of a menu XML to <paramref name="menu"/> (groups flattened, their checkableBehavior kept).</summary>
		internal static void InflateMenu(XElement x, Menu menu, int group = 0, bool single = false)
		{
			foreach (var e in x.Elements())
			{
				var a = new XmlAttributes(e);
				// Only checkableBehavior "single" is read from a group; Android also applies "all"
				// and the group's visible and enabled attributes.
				if (e.Name.LocalName == "group")
					InflateMenu(e, menu, ResourceTable.ResolveId(a.Get("id")), a.Get("checkableBehavior") == "single");
				else if (e.Name.LocalName == "item")
				{
					var item = new MenuItem(menu, ResourceTable.ResolveId(a.Get("id")), ResourceTable.ResolveString(a.Get("title")))
					{
						GroupId = group,
						IsCheckable = single || a.Get("checkable") == "true",
						SingleChecked = single,
						IsVisible = a.Get("visible") != "false",
						IsEnabled = a.Get("enabled") != "false",
					};
					item.SetChecked(a.Get("checked") == "true");
					menu.Items.Add(item);
					// A nested menu's items go into this same flat list with group 0, not into a
					// SubMenu of the item as in Android.
					var sub = e.Element("menu");
					if (sub != null)
						InflateMenu(sub, menu);
				}
			}
		}
	}

	/// <summary>An options or navigation menu (IMenu).</summary>
	public class Menu : Java.Lang.Object, IMenu
	{
		public Menu(Context context) { this.Context = context; }

		public Context Context { get; }
		public List<MenuItem> Items { get; } = new List<MenuItem>();

		/// <summary>Raised when an item's checked state changes (NavigationView redraws its rows).</summary>
		public event EventHandler Changed;
		internal void RaiseChanged() => this.Changed?.Invoke(this, EventArgs.Empty);
		public IMenuItem FindItem(int id) => this.Items.FirstOrDefault(i => i.ItemId == id);
	}

	public class MenuItem : Java.Lang.Object, IMenuItem
	{
		readonly Menu menu;
		bool isChecked;

		public MenuItem(Menu menu, int id, string title)
		{
			this.menu = menu;
			this.ItemId = id;
			this.Title = title;
		}

		public int ItemId { get; }
		public int GroupId { get; set; }
		public string Title { get; set; }
		public Java.Lang.ICharSequence TitleFormatted => this.Title == null ? null : new Java.Lang.String(this.Title);
		public bool IsCheckable { get; set; }
		internal bool SingleChecked { get; set; }
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public bool IsChecked => this.isChecked;

		public IMenuItem SetChecked(bool check)
		{
			if (check && this.SingleChecked && this.menu != null)
				foreach (var i in this.menu.Items)
					if (i != this && i.SingleChecked && i.GroupId == this.GroupId)
						i.isChecked = false;
			this.isChecked = check && this.IsCheckable;
			this.menu?.RaiseChanged();
			return this;
		}
	}

	/// <summary>The phone's screen (Context.WindowService): 1080x1920 px at density 3.</summary>
	public sealed class WindowManager : Java.Lang.Object, IWindowManager
	{
		public const int Width = 1080, Height = 1920;
		public const float Density = 3f;
		public static readonly WindowManager Instance = new WindowManager();
		public Display DefaultDisplay { get; } = new Display();
	}
}
