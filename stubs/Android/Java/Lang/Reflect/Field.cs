// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.Lang.Reflect.
using System.Reflection;

namespace Java.Lang.Reflect
{
	public sealed class Field : Java.Lang.Object
	{
		internal const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		readonly FieldInfo _Field;
		internal Field(FieldInfo field) { this._Field = field; }
		public string Name => this._Field.Name;
		public bool Accessible { get; set; }
		public Java.Lang.Object Get(Java.Lang.Object obj) => this._Field.GetValue(obj) as Java.Lang.Object;
	}
}
