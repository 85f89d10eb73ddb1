// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Graphics
// (colours, paints, bitmaps that keep only their size, a canvas that keeps no pixels but remembers the texts drawn).
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		readonly int _Argb;
		public Color(int argb) { this._Argb = argb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { this._Argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF); }
		public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a) { }
		public byte A => (byte)(this._Argb >> 24);
		public byte R => (byte)(this._Argb >> 16);
		public byte G => (byte)(this._Argb >> 8);
		public byte B => (byte)this._Argb;
		public static Color Black => new Color(0, 0, 0);
		public int ToArgb() => this._Argb;
		public bool Equals(Color other) => this._Argb == other._Argb;
		public override bool Equals(object obj) => obj is Color c && this.Equals(c);
		public override int GetHashCode() => this._Argb;
		public override string ToString() => "#" + ((uint)this._Argb).ToString("X8");
		public static bool operator ==(Color left, Color right) => left._Argb == right._Argb;
		public static bool operator !=(Color left, Color right) => left._Argb != right._Argb;
		public static implicit operator int(Color color) => color._Argb;
	}

	[Flags]
	public enum PaintFlags
	{
		AntiAlias = 1,
		UnderlineText = 8,
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3,
	}

	public class Typeface : Java.Lang.Object
	{
		Typeface(string family, TypefaceStyle style) { this.Family = family; this.Style = style; }

		internal string Family { get; }
		public TypefaceStyle Style { get; }
		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface((family ?? Default).Family, style);

		/// <summary>Шрифт из папки Assets приложения; нет файла - исключение, как на телефоне</summary>
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
		{
			if (!File.Exists(System.IO.Path.Combine(mgr.Root, path)))
				throw new Java.Lang.RuntimeException("Font asset not found " + path);
			return new Typeface(path, TypefaceStyle.Normal);
		}
	}

	public class Paint : Java.Lang.Object
	{
		public sealed class Style : Java.Lang.Object { Style() { } public static readonly Style Fill = new Style(), Stroke = new Style(), FillAndStroke = new Style(); }
		public sealed class Cap : Java.Lang.Object { Cap() { } public static readonly Cap Butt = new Cap(), Round = new Cap(); }
		public sealed class Align : Java.Lang.Object { Align() { } public static readonly Align Left = new Align(), Center = new Align(), Right = new Align(); }
		Style _Style = Style.Fill;
		PaintFlags _Flags;
		public Paint() { }
		public Paint(PaintFlags flags) { this._Flags = flags; }

		public bool AntiAlias
		{
			get { return (this._Flags & PaintFlags.AntiAlias) != 0; }
			set { this._Flags = value ? this._Flags | PaintFlags.AntiAlias : this._Flags & ~PaintFlags.AntiAlias; }
		}

		public Color Color { get; set; } = Color.Black;

		public int Alpha
		{
			get { return this.Color.A; }
			set { this.Color = new Color(this.Color.R, this.Color.G, this.Color.B, value); }
		}

		public float StrokeWidth { get; set; }
		public Cap StrokeCap { get; set; } = Cap.Butt;
		public float TextSize { get; set; } = 12;
		public Align TextAlign { get; set; } = Align.Left;
		public bool FilterBitmap { get; set; }
		public bool Dither { get; set; }
		internal Shader Shader { get; private set; }
		internal PathEffect PathEffect { get; private set; }
		internal Xfermode Xfermode { get; private set; }
		internal Typeface Typeface { get; private set; }
		public void SetStyle(Style style) => this._Style = style;
		public Style GetStyle() => this._Style;
		public Shader SetShader(Shader shader) => this.Shader = shader;
		public PathEffect SetPathEffect(PathEffect effect) => this.PathEffect = effect;
		public Xfermode SetXfermode(Xfermode xfermode) => this.Xfermode = xfermode;
		public Typeface SetTypeface(Typeface typeface) => this.Typeface = typeface;

		/// <summary>Ширина строки: средняя ширина знака 0.55 кегля</summary>
		internal float MeasureText(string text) => text.Length * this.TextSize * 0.55f;

		/// <summary>Границы текста от базовой линии: прописные и цифры ~0.72 кегля вверх, 0.2 вниз</summary>
		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			if (end <= start)
			{
				bounds.Set(0, 0, 0, 0);
				return;
			}
			bounds.Set(0, -(int)Math.Ceiling(this.TextSize * 0.72f), (int)Math.Ceiling(this.MeasureText(text.Substring(start, end - start))), (int)Math.Ceiling(this.TextSize * 0.2f));
		}
	}

	public class Rect : Java.Lang.Object
	{
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { this.Set(left, top, right, bottom); }
		public int Left { get; set; }
		public int Top { get; set; }
		public int Right { get; set; }
		public int Bottom { get; set; }
		public int Width() => this.Right - this.Left;
		public int Height() => this.Bottom - this.Top;
		public void Set(int left, int top, int right, int bottom) { this.Left = left; this.Top = top; this.Right = right; this.Bottom = bottom; }
	}

	public class RectF : Java.Lang.Object
	{
		public float Left;
		public float Top;
		public float Right;
		public float Bottom;
		public RectF(float left, float top, float right, float bottom) { this.Left = left; this.Top = top; this.Right = right; this.Bottom = bottom; }
	}

	public class Point : Java.Lang.Object
	{
		public int X;
		public int Y;
		public Point() { }
	}

	public class Path : Java.Lang.Object
	{
		public sealed class Direction : Java.Lang.Object { Direction() { } public static readonly Direction Cw = new Direction(); }

		/// <summary>Контур как список отрезков/фигур (для отладки), пикселей нет</summary>
		internal readonly List<string> Segments = new List<string>();
		public Path() { }
		public void MoveTo(float x, float y) => this.Segments.Add($"M{x},{y}");
		public void LineTo(float x, float y) => this.Segments.Add($"L{x},{y}");
		public void AddCircle(float x, float y, float radius, Direction dir) => this.Segments.Add($"C{x},{y},{radius}");
		public void AddRect(float left, float top, float right, float bottom, Direction dir) => this.Segments.Add($"R{left},{top},{right},{bottom}");
	}

	public class Matrix : Java.Lang.Object
	{
		readonly float[] _Values = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };
		public Matrix() { }

		/// <summary>M' = R(degrees) * M</summary>
		public bool PostRotate(float degrees)
		{
			double rad = degrees * Math.PI / 180;
			float cos = (float)Math.Round(Math.Cos(rad), 6), sin = (float)Math.Round(Math.Sin(rad), 6);
			var m = (float[])this._Values.Clone();
			for (int col = 0; col < 3; ++col)
			{
				this._Values[col] = cos * m[col] - sin * m[3 + col];
				this._Values[3 + col] = sin * m[col] + cos * m[3 + col];
			}
			return true;
		}

		public void SetScale(float sx, float sy) => Array.Copy(new float[] { sx, 0, 0, 0, sy, 0, 0, 0, 1 }, this._Values, 9);

		public bool PostTranslate(float dx, float dy)
		{
			this._Values[2] += dx;
			this._Values[5] += dy;
			return true;
		}

		public void GetValues(float[] values) => Array.Copy(this._Values, values, 9);

		internal (float X, float Y) Map(float x, float y) =>
			(this._Values[0] * x + this._Values[1] * y + this._Values[2], this._Values[3] * x + this._Values[4] * y + this._Values[5]);
	}

	/// <summary>Картинка: хранит только размеры</summary>
	public class Bitmap : Java.Lang.Object
	{
		public sealed class Config : Java.Lang.Object { Config() { } public static readonly Config Argb8888 = new Config(); }

		internal Bitmap(int width, int height)
		{
			if (width <= 0 || height <= 0)
				throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
			this.Width = width;
			this.Height = height;
		}

		public sealed class CompressFormat : Java.Lang.Object { CompressFormat() { } public static readonly CompressFormat Png = new CompressFormat(); }

		public int Width { get; }
		public int Height { get; }
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height) => CreateBitmap(source, x, y, width, height, null, false);

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
				throw new Java.Lang.IllegalArgumentException("x + width must be <= bitmap.width() and y + height <= bitmap.height()");
			if (m == null)
				return new Bitmap(width, height);
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			foreach (var (cx, cy) in new[] { (0f, 0f), (width, 0f), (0f, height), (width, height) })
			{
				var p = m.Map(cx, cy);
				minX = Math.Min(minX, p.X); maxX = Math.Max(maxX, p.X);
				minY = Math.Min(minY, p.Y); maxY = Math.Max(maxY, p.Y);
			}
			return new Bitmap((int)Math.Round(maxX - minX), (int)Math.Round(maxY - minY));
		}

		/// <summary>Пишет заголовок PNG с размерами (пикселей нет); BitmapFactory читает его обратно</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Format and quality are ignored, and only this fixed header with the size is written,
			// with no chunk checksum or image data, while Android writes a complete encoded image.
			var head = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
				(byte)(this.Width >> 24), (byte)(this.Width >> 16), (byte)(this.Width >> 8), (byte)this.Width,
				(byte)(this.Height >> 24), (byte)(this.Height >> 16), (byte)(this.Height >> 8), (byte)this.Height, 8, 6, 0, 0, 0 };
			stream.Write(head, 0, head.Length);
			return true;
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds;
			public int InSampleSize;
			public bool InPurgeable;
			public int OutWidth;
			public int OutHeight;
		}

		public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

		/// <summary>Читает размеры PNG/JPEG из заголовка; нет файла или не картинка - null</summary>
		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			int width = 0, height = 0;
			try
			{
				using (var r = new BinaryReader(File.OpenRead(pathName)))
				{
					var head = r.ReadBytes(24);
					if (head.Length == 24 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
					{
						width = head[16] << 24 | head[17] << 16 | head[18] << 8 | head[19];
						height = head[20] << 24 | head[21] << 16 | head[22] << 8 | head[23];
					}
					else if (head.Length >= 2 && head[0] == 0xFF && head[1] == 0xD8)
					{
						r.BaseStream.Position = 2;
						while (r.BaseStream.Position < r.BaseStream.Length - 8)
						{
							if (r.ReadByte() != 0xFF)
								continue;
							int marker = r.ReadByte();
							int length = r.ReadByte() << 8 | r.ReadByte();
							if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
							{
								r.ReadByte();
								height = r.ReadByte() << 8 | r.ReadByte();
								width = r.ReadByte() << 8 | r.ReadByte();
								break;
							}
							r.BaseStream.Position += length - 2;
						}
					}
				}
			}
			catch (IOException)
			{
				return null;
			}
			// Here a missing or unreadable file leaves opts unchanged, while Android sets OutWidth
			// to -1 when decoding fails.
			if (width <= 0 || height <= 0)
				return null;
			// Any InSampleSize above 1 is used exactly as given and the sizes are rounded up, e.g.
			// 100 by 3 gives 34, while Android rounds the sample size down to a power of two.
			int sample = opts != null && opts.InSampleSize > 1 ? opts.InSampleSize : 1;
			if (opts != null)
			{
				opts.OutWidth = (width + sample - 1) / sample;
				opts.OutHeight = (height + sample - 1) / sample;
				if (opts.InJustDecodeBounds)
					return null;
			}
			return new Bitmap((width + sample - 1) / sample, (height + sample - 1) / sample);
		}
	}

	/// <summary>Холст без пикселей: помнит уровень Save и нарисованные тексты</summary>
	public class Canvas : Java.Lang.Object
	{
		int _SaveCount = 1;
		readonly List<string> _Texts = new List<string>();
		public Canvas() { }
		public Canvas(Bitmap bitmap) { this.Bitmap = bitmap; }
		internal Bitmap Bitmap { get; }

		/// <summary>Тексты, нарисованные на этом холсте (для экрана устройства)</summary>
		public IReadOnlyList<string> DrawnTexts => this._Texts;
		public int Save() => this._SaveCount++;

		public void Restore()
		{
			if (this._SaveCount <= 1)
				throw new Java.Lang.IllegalStateException("Underflow in restore - more restores than saves");
			--this._SaveCount;
		}

		/// <summary>
		/// Only whether the given rectangle is non-empty is returned, since no clip is kept, while
		/// Android intersects it with the current clip and returns whether that result is
		/// non-empty.
		/// </summary>
		public bool ClipRect(int left, int top, int right, int bottom) => right > left && bottom > top;
		public bool ClipRect(float left, float top, float right, float bottom) => right > left && bottom > top;
		public void DrawPath(Path path, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
		/// <summary>
		/// Translate and Rotate keep no transform here, while on Android they change the matrix
		/// that later drawing calls use.
		/// </summary>
		public void Translate(float dx, float dy) { }
		public void Rotate(float degrees) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
		/// <summary>
		/// Only the string is recorded; position and paint are ignored, and nothing is drawn.
		/// </summary>
		public void DrawText(string text, float x, float y, Paint paint) => this._Texts.Add(text);
		public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
		public void DrawColor(Color color) { }
		public void DrawARGB(int a, int r, int g, int b) { }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object { Mode() { } public static readonly Mode Clear = new Mode(), SrcIn = new Mode(), SrcAtop = new Mode(); }
	}

	public class Xfermode : Java.Lang.Object { }

	public class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode mode) { this.Mode = mode; }
		internal PorterDuff.Mode Mode { get; }
	}

	public class Shader : Java.Lang.Object
	{
		public sealed class TileMode : Java.Lang.Object { TileMode() { } public static readonly TileMode Clamp = new TileMode(); }
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
		{
			this.Colors = new[] { color0, color1 };
		}

		internal Color[] Colors { get; }
	}

	public class PathEffect : Java.Lang.Object { }

	public class DashPathEffect : PathEffect
	{
		public DashPathEffect(float[] intervals, float phase)
		{
			if (intervals.Length < 2 || intervals.Length % 2 != 0)
				throw new Java.Lang.IllegalArgumentException("intervals array must have an even number of elements (>= 2)");
			this.Intervals = intervals;
		}

		internal float[] Intervals { get; }
	}
}
