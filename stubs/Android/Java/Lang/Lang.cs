// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.Lang.
using System;
using Android.Runtime;

namespace Java.Lang
{
	/// <summary>Корень всех Java-типов. Dispose только ставит флаг: объект остаётся рабочим.</summary>
	public class Object : IJavaObject, IDisposable
	{
		public Object() { }
		/// <summary>
		/// The handle and ownership are ignored here, whereas Xamarin.Android binds the new
		/// instance to that Java object.
		/// </summary>
		protected Object(IntPtr handle, JniHandleOwnership transfer) { }
		internal bool IsDisposed { get; private set; }
		public Class Class => Class.FromType(this.GetType());

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			this.IsDisposed = true;
		}

		public static explicit operator float(Object value) => ((Float)value).Value;
	}

	/// <summary>Упакованное float-значение (AnimatedValue)</summary>
	public sealed class Float : Object
	{
		public Float(float value) { this.Value = value; }
		public float Value { get; }
		public override string ToString() => this.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public interface ICharSequence : IJavaObject { }

	public sealed class String : Object, ICharSequence
	{
		readonly string _Value;
		public String(string s) { this._Value = s; }
		public override string ToString() => this._Value;
	}

	public interface IRunnable : IJavaObject
	{
		void Run();
	}

	public sealed class Runnable : Object, IRunnable
	{
		readonly Action _Handler;
		public Runnable(Action handler) { this._Handler = handler; }
		public void Run() => this._Handler();
	}

	public sealed class Class : Object
	{
		Class(Type type) { this.Type = type; }

		internal Type Type { get; }
		public static Class FromType(Type type) => new Class(type);

		/// <summary>
		/// Fields come from .NET reflection on the C# type, not from the Java class as on Android.
		/// </summary>
		public Reflect.Field[] GetDeclaredFields() =>
			Array.ConvertAll(this.Type.GetFields(Reflect.Field.Flags), f => new Reflect.Field(f));

		public Reflect.Field GetDeclaredField(string name)
		{
			var f = this.Type.GetField(name, Reflect.Field.Flags);
			if (f == null)
				throw new NoSuchFieldException(name);
			return new Reflect.Field(f);
		}
	}

	public abstract class ClassLoader : Object { }

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string message) : base(message) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}

	public class NoSuchFieldException : Exception
	{
		public NoSuchFieldException(string message) : base(message) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message) : base(message) { }
	}
}
