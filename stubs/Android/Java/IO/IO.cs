// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Java.IO.
using System;

namespace Java.IO
{
	public class File : Java.Lang.Object
	{
		public File(string path) { this.AbsolutePath = path; }
		public string AbsolutePath { get; }

		public static File CreateTempFile(string prefix, string suffix, File directory)
		{
			try
			{
				// Java throws IOException when the directory is missing; this stub creates it
				// instead.
				System.IO.Directory.CreateDirectory(directory.AbsolutePath);
				string path;
				do
					path = System.IO.Path.Combine(directory.AbsolutePath, prefix + Random.Shared.NextInt64(long.MaxValue) + suffix);
				while (System.IO.File.Exists(path));
				System.IO.File.WriteAllBytes(path, new byte[0]);
				return new File(path);
			}
			catch (System.IO.IOException ex)
			{
				throw new IOException(ex.Message);
			}
		}

		public override string ToString() => this.AbsolutePath;
	}

	public class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message) { }
	}
}
