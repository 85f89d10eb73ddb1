// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Runtime.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
		TransferLocalRef = 1,
		TransferGlobalRef = 2,
	}

	public interface IJavaObject : IDisposable { }

	/// <summary>Имя Java-класса; по нему разметка находит свои view</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name) { this.Name = name; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			if (instance != null && !(instance is TResult))
				throw new InvalidCastException(instance.GetType().Name + " -> " + typeof(TResult).Name);
			return (TResult)instance;
		}
	}
}
