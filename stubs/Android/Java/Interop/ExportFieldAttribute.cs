// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.Interop.
using System;

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ExportFieldAttribute : Attribute
	{
		public ExportFieldAttribute(string name) { this.Name = name; }

		public string Name { get; }
	}
}
