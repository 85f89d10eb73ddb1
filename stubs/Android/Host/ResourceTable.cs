// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the resource
// table at run time — the app's generated Resource class (ids by reflection) and its XML under Resources/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace AndroidStandIn
{
	public static class ResourceTable
	{
		public const string AndroidNs = "http://schemas.android.com/apk/res/android";
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<string, XElement> values = new Dictionary<string, XElement>();
		static readonly Dictionary<string, string> files = new Dictionary<string, string>();
		static readonly Dictionary<string, XElement> parsed = new Dictionary<string, XElement>();
		static readonly Dictionary<int[], string[]> styleables = new Dictionary<int[], string[]>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, int[]> styleableByName = new Dictionary<string, int[]>();
		static int nextFrameworkId = 0x01090000;

		/// <summary>The app assembly (the one holding FenreLio.Droid.Resource and the [Register] views).</summary>
		public static Assembly App { get; private set; }

		public static void Load(Assembly app, string resourcesDir)
		{
			App = app;
			var res = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.DeclaringType == null && t.GetNestedType("Id") != null);
			if (res != null)
				AddClass(res, "");
			AddClass(typeof(ResourceTable).Assembly.GetType("Android.Resource"), "android:");
			// Folder qualifiers are not matched to any configuration: every values-* folder is
			// merged, and a longer folder name overwrites entries from a shorter one. For other
			// types the file in the shortest folder name wins, whereas Android picks the best
			// match for the device.
			foreach (var dir in Directory.GetDirectories(resourcesDir).OrderBy(d => d.Length))
			{
				var type = System.IO.Path.GetFileName(dir).Split('-')[0];
				foreach (var f in Directory.GetFiles(dir))
				{
					if (type == "values")
					{
						if (f.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
							foreach (var e in XDocument.Load(f).Root.Elements())
								AddValue(e);
						continue;
					}
					var key = type + "/" + System.IO.Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
					if (!files.ContainsKey(key))
						files[key] = f;
				}
			}
		}

		static void AddClass(Type res, string prefix)
		{
			if (res == null)
				return;
			foreach (var nested in res.GetNestedTypes())
			{
				var type = TypeName(nested.Name);
				var fields = nested.GetFields(BindingFlags.Public | BindingFlags.Static);
				foreach (var f in fields)
				{
					if (f.FieldType == typeof(int) && type != "styleable")
					{
						var id = (int)f.GetValue(null);
						var key = type + "/" + prefix + Norm(f.Name, prefix);
						ids[key] = id;
						if (!names.ContainsKey(id))
							names[id] = prefix + type + "/" + f.Name;
					}
					else if (f.FieldType == typeof(int[]))
					{
						var arr = (int[])f.GetValue(null);
						var attrNames = new string[arr.Length];
						foreach (var idx in fields.Where(i => i.FieldType == typeof(int) && i.Name.StartsWith(f.Name + "_")))
						{
							int i = (int)idx.GetValue(null);
							var n = idx.Name.Substring(f.Name.Length + 1);
							if (i >= 0 && i < arr.Length)
								attrNames[i] = (arr[i] >> 24) == 1 && n.StartsWith("android_") ? "android:" + n.Substring(8) : n;
						}
						styleables[arr] = attrNames;
						styleableByName[f.Name] = arr;
					}
				}
			}
		}

		static string TypeName(string nested)
		{
			switch (nested)
			{
				case "Animation": return "anim";
				case "Attribute": return "attr";
				case "Dimension": return "dimen";
				case "Boolean": return "bool";
				default: return nested.ToLowerInvariant();
			}
		}

		// Framework names are matched without case and underscores ("simple_spinner_dropdown_item" = SimpleSpinnerDropDownItem).
		static string Norm(string name, string prefix) => prefix == "" ? name.Replace('.', '_') : name.Replace("_", "").ToLowerInvariant();

		static void AddValue(XElement e)
		{
			var name = (string)e.Attribute("name");
			if (name == null)
				return;
			var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
			if (type == "declare-styleable")
			{
				foreach (var a in e.Elements("attr"))
					if (a.HasElements || !values.ContainsKey("attr/" + (string)a.Attribute("name")))
						values["attr/" + (string)a.Attribute("name")] = a;
				return;
			}
			if (type == "string-array" || type == "integer-array")
				type = "array";
			if (type != null)
				values[type + "/" + Norm(name, "")] = e;
		}

		public static string NameOf(int id) => names.TryGetValue(id, out var n) ? n : null;

		/// <summary>Id of "type/name"; framework names are written "android:name" (ids asked by name get an id of their own).</summary>
		public static int IdOf(string type, string name)
		{
			bool fw = name.StartsWith("android:");
			var key = type + "/" + (fw ? "android:" + Norm(name.Substring(8), "android:") : Norm(name, ""));
			if (ids.TryGetValue(key, out var id))
				return id;
			if (!fw || type != "id")
				return 0;
			// Android's framework ids are fixed constants; here an android id missing from the
			// framework class gets the next counter value, so the id depends on the order of first
			// requests.
			ids[key] = id = nextFrameworkId++;
			names[id] = "android:id/" + name.Substring(8);
			return id;
		}

		static XElement Value(int id)
		{
			var n = NameOf(id);
			return n != null && values.TryGetValue(n.Substring(0, n.IndexOf('/') + 1) + Norm(n.Substring(n.IndexOf('/') + 1), ""), out var e) ? e : null;
		}

		static Exception NotFound(int id) => new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));

		// The framework strings the app asks for, as a Russian-language phone shows them.
		static readonly Dictionary<string, string> fwStrings = new Dictionary<string, string>
		{
			["ok"] = "ОК", ["cancel"] = "Отмена", ["yes"] = "Да", ["no"] = "Нет",
		};

		public static string GetString(int id)
		{
			var n = NameOf(id);
			if (n != null && n.StartsWith("android:string/") && fwStrings.TryGetValue(Norm(n.Substring(15), "android:"), out var fw))
				return fw;
			// Framework strings outside fwStrings throw NotFound here, though Android has them.
			var e = Value(id) ?? throw NotFound(id);
			return Unescape(e.Value);
		}

		public static int GetColor(int id) => ResolveColor((Value(id) ?? throw NotFound(id)).Value.Trim());
		public static float GetDimension(int id) => ResolveDimension((Value(id) ?? throw NotFound(id)).Value.Trim());

		static XElement File(int id)
		{
			var n = NameOf(id);
			if (n == null || !files.TryGetValue(n.ToLowerInvariant(), out var path))
				throw NotFound(id);
			lock (parsed)
			{
				if (!parsed.TryGetValue(path, out var root))
					parsed[path] = root = XDocument.Load(path).Root;
				return root;
			}
		}

		public static XElement Layout(int id) => File(id);
		public static XElement Menu(int id) => File(id);
		public static XElement Style(string name) => values.TryGetValue("style/" + Norm(name, ""), out var e) ? e : null;
		public static int[] Styleable(string name) => styleableByName.TryGetValue(name, out var a) ? a : null;
		internal static string[] StyleableNames(int[] styleable) => styleable != null && styleables.TryGetValue(styleable, out var n) ? n : null;

		/// <summary>An item of a style (or of its parents), e.g. "android:textSize" or "caption".</summary>
		internal static string StyleItem(string style, string item)
		{
			// The parent chain ends with null at a style the app does not define, such as a
			// framework one, since only the app's values are indexed; in Android those styles
			// supply their items.
			for (var name = Ref(style)?.Name; name != null;)
			{
				var s = Style(name);
				if (s == null)
					return null;
				var v = s.Elements("item").FirstOrDefault(i => (string)i.Attribute("name") == item);
				if (v != null)
					return v.Value.Trim();
				name = (string)s.Attribute("parent") ?? (name.Contains('.') ? name.Substring(0, name.LastIndexOf('.')) : null);
				if (name != null && name.StartsWith("@style/"))
					name = name.Substring(7);
			}
			return null;
		}

		/// <summary>"@[+][android:]type/name" split, or null for a literal.</summary>
		static (string Type, string Name)? Ref(string raw)
		{
			// Theme references such as "?attr/x" are treated as literals here, while Android
			// resolves them against the current theme.
			if (raw == null || raw.Length < 2 || raw[0] != '@' || !raw.Contains('/'))
				return null;
			var s = raw.Substring(raw[1] == '+' ? 2 : 1);
			bool fw = s.StartsWith("android:");
			if (fw)
				s = s.Substring(8);
			int slash = s.IndexOf('/');
			return (s.Substring(0, slash), (fw ? "android:" : "") + s.Substring(slash + 1));
		}

		/// <summary>Id named by "@+id/x", "@drawable/y", "@android:id/z"; 0 for anything else.</summary>
		public static int ResolveId(string raw)
		{
			var r = Ref(raw);
			return r == null ? 0 : IdOf(r.Value.Type, r.Value.Name);
		}

		static string Deref(string raw, string type)
		{
			for (int i = 0; i < 10; i++)
			{
				var r = Ref(raw);
				if (r == null || r.Value.Type != type && !(type == "integer" && r.Value.Type == "bool"))
					return raw;
				var e = Value(IdOf(r.Value.Type, r.Value.Name));
				if (e == null)
					return null;
				raw = e.Value.Trim();
			}
			return raw;
		}

		public static string ResolveString(string raw)
		{
			if (raw == null)
				return null;
			var r = Ref(raw);
			if (r != null && r.Value.Type == "string")
				return GetString(IdOf("string", r.Value.Name));
			return raw.StartsWith("\\@") || raw.StartsWith("\\?") ? raw.Substring(1) : raw;
		}

		public static int ResolveColor(string raw)
		{
			raw = Deref(raw, "color");
			switch (raw)
			{
				case "@android:color/white": return -1;
				case "@android:color/black": return unchecked((int)0xFF000000);
				case null: case "@android:color/transparent": return 0;
			}
			if (!raw.StartsWith("#"))
				return 0;
			var h = raw.Substring(1);
			if (h.Length <= 4)
				h = string.Concat(h.Select(c => new string(c, 2)));
			var v = uint.Parse(h, NumberStyles.HexNumber);
			return unchecked((int)(h.Length == 6 ? v | 0xFF000000 : v));
		}

		/// <summary>A dimension in pixels ("16dp", "14sp", "2px", "@dimen/x").</summary>
		public static float ResolveDimension(string raw)
		{
			raw = Deref(raw, "dimen");
			if (raw == null)
				return 0;
			int n = raw.Length;
			while (n > 0 && char.IsLetter(raw[n - 1]))
				n--;
			float v = float.Parse(raw.Substring(0, n), CultureInfo.InvariantCulture);
			switch (raw.Substring(n))
			{
				// sp is scaled by density alone, ignoring the font scale that Android's
				// scaledDensity includes. pt, in and mm use density × 160 in place of the
				// display's xdpi, so 12pt gives 12 × 3 × 160 / 72 = 80 px.
				case "dp": case "dip": case "sp": return v * WindowManager.Density;
				case "pt": return v * WindowManager.Density * 160 / 72;
				case "in": return v * WindowManager.Density * 160;
				case "mm": return v * WindowManager.Density * 160 / 25.4f;
				default: return v;
			}
		}

		public static bool ResolveBool(string raw) => Deref(raw, "bool") == "true";
		public static float ResolveFloat(string raw) => float.Parse(Deref(raw, "dimen"), CultureInfo.InvariantCulture);

		// Framework enum/flag values the layouts write by name.
		static readonly Dictionary<string, int> fwValues = new Dictionary<string, int>
		{
			["normal"] = 0, ["actionUnspecified"] = 0, ["actionNone"] = 1, ["actionGo"] = 2, ["actionSearch"] = 3,
			["actionSend"] = 4, ["actionNext"] = 5, ["actionDone"] = 6, ["actionPrevious"] = 7,
			["flagNoEnterAction"] = 0x40000000, ["flagNoExtractUi"] = 0x10000000,
			["none"] = 0, ["text"] = 1, ["textCapCharacters"] = 0x1001, ["textCapWords"] = 0x2001, ["textCapSentences"] = 0x4001,
			["textMultiLine"] = 0x20001, ["textNoSuggestions"] = 0x80001, ["textUri"] = 0x11, ["textEmailAddress"] = 0x21,
			["textPersonName"] = 0x61, ["textPassword"] = 0x81, ["textVisiblePassword"] = 0x91, ["number"] = 2,
			["numberSigned"] = 0x1002, ["numberDecimal"] = 0x2002, ["numberPassword"] = 0x12, ["phone"] = 3,
			["datetime"] = 4, ["date"] = 0x14, ["time"] = 0x24,
			["visible"] = 0, ["invisible"] = 4, ["gone"] = 8, ["horizontal"] = 0, ["vertical"] = 1,
			["top"] = 0x30, ["bottom"] = 0x50, ["left"] = 3, ["right"] = 5, ["center_vertical"] = 0x10, ["fill_vertical"] = 0x70,
			["center_horizontal"] = 1, ["fill_horizontal"] = 7, ["center"] = 0x11, ["fill"] = 0x77, ["start"] = 0x00800003, ["end"] = 0x00800005,
		};

		/// <summary>An integer, or the enum/flag names of attribute <paramref name="attr"/> ("actionDone", "a|b").</summary>
		public static int ResolveInt(string raw, string attr)
		{
			raw = Deref(raw, "integer");
			if (raw == null)
				return 0;
			if (raw.StartsWith("0x"))
				return unchecked((int)uint.Parse(raw.Substring(2), NumberStyles.HexNumber));
			if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
				return i;
			// A name found in neither the app's attr definition nor fwValues adds 0 silently,
			// where aapt rejects an unknown enum or flag value at build time.
			values.TryGetValue("attr/" + attr, out var def);
			int v = 0;
			foreach (var part in raw.Split('|'))
			{
				var e = def?.Elements().FirstOrDefault(x => (string)x.Attribute("name") == part.Trim());
				v |= e != null ? ResolveInt((string)e.Attribute("value"), null) : fwValues.TryGetValue(part.Trim(), out var f) ? f : 0;
			}
			return v;
		}

		/// <summary>aapt's rules for string values: whitespace runs collapse, quotes keep it, backslash escapes.</summary>
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			bool quoted = false, space = false;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length)
				{
					c = s[++i];
					if (space && sb.Length > 0)
						sb.Append(' ');
					space = false;
					if (c == 'u' && i + 4 < s.Length)
					{
						sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber));
						i += 4;
					}
					else
						sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
				}
				else if (c == '"')
					quoted = !quoted;
				else if (char.IsWhiteSpace(c) && !quoted)
					space = true;
				else
				{
					if (space && sb.Length > 0)
						sb.Append(' ');
					space = false;
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
