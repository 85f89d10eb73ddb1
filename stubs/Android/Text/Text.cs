// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Text —
// editable text, text-change events, the length filter, Html.FromHtml (as plain text), the text paint and layout.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using Java.Lang;

namespace Android.Text
{
	public interface ISpanned : ICharSequence { }

	public interface IEditable : ICharSequence
	{
		int Length();
		char CharAt(int index);
	}

	/// <summary>The text of an edit field handed to AfterTextChanged.</summary>
	public class SpannableStringBuilder : Java.Lang.Object, IEditable, ISpanned
	{
		readonly string text;

		public SpannableStringBuilder(string text) { this.text = text ?? ""; }

		public int Length() => this.text.Length;
		public char CharAt(int index) => this.text[index];
		public override string ToString() => this.text;
	}

	public class SpannedString : Java.Lang.Object, ISpanned
	{
		readonly string text;

		public SpannedString(string text) { this.text = text ?? ""; }

		public override string ToString() => this.text;
	}

	/// <summary>HTML to text: tags dropped (line and paragraph breaks kept), entities decoded.</summary>
	public static class Html
	{
		public static ISpanned FromHtml(string source)
		{
			var s = Regex.Replace(source ?? "", @"\s+", " ");
			s = Regex.Replace(s, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, @"</?(p|div|h\d)(\s[^>]*)?>", "\n\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, @"<li(\s[^>]*)?>", "\n• ", RegexOptions.IgnoreCase);
			s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
			s = Regex.Replace(Regex.Replace(s, @" *\n *", "\n"), @"\n{3,}", "\n\n");
			return new SpannedString(s.Trim());
		}
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable editable) { this.Editable = editable; }

		public IEditable Editable { get; }
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(ICharSequence text, int start, int before, int after) { this.Text = text; }

		public ICharSequence Text { get; }
	}

	public interface IInputFilter : Android.Runtime.IJavaObject { }

	/// <summary>Keeps the text at most Max characters long.</summary>
	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int max) { this.Max = max; }

		public int Max { get; }
	}

	[Flags]
	public enum InputTypes
	{
		Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
		TextFlagMultiLine = 0x20000, TextVariationPassword = 0x80, NumberVariationPassword = 0x10,
	}

	public class TextPaint : Paint
	{
		public int[] DrawableState { get; set; }
	}

	/// <summary>The laid-out text of a TextView: lines of the view's width.</summary>
	public class Layout : Java.Lang.Object
	{
		readonly Widget.TextView view;

		internal Layout(Widget.TextView view) { this.view = view; }

		public void Draw(Canvas canvas)
		{
			float y = 0;
			foreach (var line in this.view.Lines())
				canvas.DrawText(line, 0, y += this.view.TextSize * 1.2f, this.view.Paint);
		}
	}
}
