/*
 * A card-entry view that inflates credit_card_view and keeps the number, expiry and CVC fields in
 * a fixed shape while the user types. Each AfterTextChanged handler checks the text against the
 * expected pattern. If the check fails, the handler extracts the digits, rebuilds the text with
 * dividers, writes it back under the isRecur guard, and restores the cursor by counting
 * non-divider characters. The first digit of the card number decides which of the two brand icons
 * fades to full opacity. Animators are cancelled on detach, and the child wrappers are released in
 * Dispose.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Text;

using String = System.String;

namespace FenreLio.Droid
{
	[Register("ru.example.app.lk.CreditCardView")]
	[DesignTimeVisible(true)]
	public class CreditCardView: LinearLayout
	{
		EditText etCardNumber;
		EditText etExpireDate;
		EditText etCVC;
		EditText etName;

		ImageView mastercardView;
		ImageView visaView;

		/// <summary>
		/// Card number shape: 16 digits in groups of four separated by '-', 19 characters in total.
		/// Indexes 4, 9 and 14 must hold the divider.
		/// </summary>
		static readonly int CARD_NUMBER_TOTAL_SYMBOLS = 19;
		static readonly int CARD_NUMBER_TOTAL_DIGITS = 16;
		static readonly int CARD_NUMBER_DIVIDER_MODULO = 5;
		static readonly int CARD_NUMBER_DIVIDER_POSITION = CARD_NUMBER_DIVIDER_MODULO - 1;
		static readonly char CARD_NUMBER_DIVIDER = '-';

		/// <summary>
		/// Expiry shape: two digits, '/', two digits, 5 characters in total, with the divider at
		/// index 2.
		/// </summary>
		static readonly int CARD_DATE_TOTAL_SYMBOLS = 5;
		static readonly int CARD_DATE_TOTAL_DIGITS = 4;
		static readonly int CARD_DATE_DIVIDER_MODULO = 3;
		static readonly int CARD_DATE_DIVIDER_POSITION = CARD_DATE_DIVIDER_MODULO - 1;
		static readonly char CARD_DATE_DIVIDER = '/';

		static readonly int CARD_CVC_TOTAL_SYMBOLS = 3;

		/// <summary>
		/// Set while a handler writes reformatted text back. Assigning Text raises AfterTextChanged
		/// again, and the nested call returns at once.
		/// </summary>
		bool isRecur;


		ObjectAnimator animMstc;
		ObjectAnimator animVisa;

		/// <summary>
		/// Target alpha of the last animation started for each icon, not the icon's current alpha.
		/// UpdatePaySystemIcons compares against it so it starts a new animation only when the
		/// target changes.
		/// </summary>
		float currTargetAlphaVisa = 0.5f;
		float currTargetAlphaMstd = 0.5f;

		public CreditCardView(Context context) : base(context)
		{
			InitFields();
		}

		public CreditCardView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			InitFields();
			SetAttrs(context, attrs);
		}

		public CreditCardView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			InitFields();
			SetAttrs(context, attrs);
		}

		public CreditCardView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			InitFields();
			SetAttrs(context, attrs);
		}

		/// <summary>
		/// Constructor for wrapping an existing Java object. InitFields is not run, so the child
		/// view fields stay null in this instance.
		/// </summary>
		protected CreditCardView(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		private void InitFields()
		{
			(this.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater)
				.Inflate(Resource.Layout.credit_card_view, this);

			etCardNumber = this.FindViewById<EditText>(Resource.Id.editTextNumber);
			etExpireDate = this.FindViewById<EditText>(Resource.Id.editTextDate);
			etCVC = this.FindViewById<EditText>(Resource.Id.editTextCVC);
			etName = this.FindViewById<EditText>(Resource.Id.editTextName);

			mastercardView = this.FindViewById<ImageView>(Resource.Id.imageView_payc_type_right);
			visaView = this.FindViewById<ImageView>(Resource.Id.imageView_payc_type_left);

			etCardNumber.AfterTextChanged += EtCardNumber_AfterTextChanged;
			etCVC.AfterTextChanged += EtCVC_AfterTextChanged;
			etExpireDate.AfterTextChanged += EtExpireDate_AfterTextChanged;

			mastercardView.Alpha = currTargetAlphaMstd;
			visaView.Alpha = currTargetAlphaVisa;
		}

		private void SetAttrs(Context context, IAttributeSet attrs)
		{
			using (var typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes))
			{
				typedArray.Recycle();
			}
		}

		private void EtCardNumber_AfterTextChanged(object sender, global::Android.Text.AfterTextChangedEventArgs e)
		{
			if (isRecur) return;
			var s = e.Editable;

			// Text that already has the right shape is left as it is, including empty or partly
			// typed text such as '1234-56'.
			if (IsInputCorrect(s, CARD_NUMBER_TOTAL_SYMBOLS, CARD_NUMBER_DIVIDER_MODULO, CARD_NUMBER_DIVIDER))
			{
				UpdatePaySystemIcons();
				return;
			}

			// Example: typing a fifth digit gives '12345', which fails at index 4 and is rebuilt
			// as '1234-5'. Digits beyond the sixteenth are dropped.
			String result = ConcatString(GetDigitArray(s, CARD_NUMBER_TOTAL_DIGITS),
					CARD_NUMBER_DIVIDER_POSITION, CARD_NUMBER_DIVIDER);

			isRecur = true;


			// Taken from the old text before it is replaced: the cursor position counted in
			// non-divider characters.
			int truePos = GetTrueSelectStart(etCardNumber, CARD_NUMBER_DIVIDER);

			etCardNumber.Text = result;
			SetTrueSelectionStart(etCardNumber, CARD_NUMBER_DIVIDER, truePos);
			isRecur = false;

			UpdatePaySystemIcons();
		}

		private void UpdatePaySystemIcons()
		{
			int start = -1;
			// Any other first character, or an empty field where start stays -1, leaves both icons
			// at 0.5.
			if (etCardNumber.Text.Length > 0)
				start = etCardNumber.Text[0] - '0';

			float mstcAlpha = 0.5f;
			float visaAlpha = 0.5f;

			// visa = 4	
			// mastercard = 5
			switch (start)
			{
				case 4:
					visaAlpha = 1.0f;
					break;
				case 5:
					mstcAlpha = 1.0f;
					break;
			}

			// mastercard
			if (currTargetAlphaMstd != mstcAlpha)
			{
				if (animMstc != null)
				{
					animMstc.Cancel();
					animMstc.Dispose();
				}

				// Starts from the icon's current alpha, so a fade that was cancelled halfway
				// continues toward the new target without a jump.
				animMstc = ObjectAnimator.OfFloat(mastercardView, "alpha", mastercardView.Alpha, mstcAlpha);
				animMstc.SetDuration(500);
				animMstc.Start();

				currTargetAlphaMstd = mstcAlpha;
			}

			if (currTargetAlphaVisa != visaAlpha)
			{
				if (animVisa != null)
				{
					animVisa.Cancel();
					animVisa.Dispose();
				}

				animVisa = ObjectAnimator.OfFloat(visaView, "alpha", visaView.Alpha, visaAlpha);
				animVisa.SetDuration(500);
				animVisa.Start();

				currTargetAlphaVisa = visaAlpha;
			}
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();

			if (animMstc != null)
			{
				animMstc.Cancel();
				animMstc = null;
			}
			if (animVisa != null)
			{
				animVisa.Cancel();
				animVisa = null;
			}
		}

		private void EtExpireDate_AfterTextChanged(object sender, global::Android.Text.AfterTextChangedEventArgs e)
		{
			if (isRecur) return;
			var s = e.Editable;
			if (IsInputCorrect(s, CARD_DATE_TOTAL_SYMBOLS, CARD_DATE_DIVIDER_MODULO, CARD_DATE_DIVIDER))
			{
				return;
			}

			// Example: '1225' fails because index 2 is not '/', and it becomes '12/25'.
			String result = ConcatString(GetDigitArray(s, CARD_DATE_TOTAL_DIGITS),
					CARD_DATE_DIVIDER_POSITION, CARD_DATE_DIVIDER);

			isRecur = true;

			int truePos = GetTrueSelectStart(etExpireDate, CARD_DATE_DIVIDER);

			etExpireDate.Text = result;
			SetTrueSelectionStart(etExpireDate, CARD_DATE_DIVIDER, truePos);
			isRecur = false;
		}

		private void EtCVC_AfterTextChanged(object sender, global::Android.Text.AfterTextChangedEventArgs e)
		{
			if (isRecur) return;
			var s = e.Editable;

			// Text of up to 3 characters is accepted unchanged. Longer text is cut to its first 3
			// characters, and the cursor is clamped to the new end.
			if (s.Length() <= CARD_CVC_TOTAL_SYMBOLS) return;

			isRecur = true;

			int selStart = etCVC.SelectionStart;

			etCVC.Text = etCVC.Text.Substring(0, CARD_CVC_TOTAL_SYMBOLS);
			if (selStart > etCVC.Text.Length)
				selStart = etCVC.Text.Length;

			etCVC.SetSelection(selStart);

			isRecur = false;
		}

		/// <summary>
		/// Counts the non-divider characters before the cursor; for example, a cursor at 6 in
		/// '1234-5' gives 5.
		/// </summary>
		private int GetTrueSelectStart(EditText et, char divider)
		{
			int res = 0;
			for (int i = 0; i < et.SelectionStart; i++)
			{
				if (et.Text[i] == divider)
					continue;
				res++;
			}
			return res;
		}

		/// <summary>
		/// Puts the cursor before the selStart-th non-divider character of the new text, or at the
		/// end if there are fewer. Example: old '12345' with the cursor at 5 gives selStart 5.
		/// '1234-5' has only 5 such characters, so the cursor goes to the end, position 6.
		/// </summary>
		private void SetTrueSelectionStart(EditText et, char divider, int selStart)
		{
			int trues = 0;
			for (int i = 0; i < et.Text.Length; i++)
			{
				if (et.Text[i] == divider)
					continue;
				if (trues == selStart)
				{
					et.SetSelection(i);
					return;
				}

				trues++;
			}

			et.SetSelection(et.Text.Length);
		}

		/// <summary>
		/// Returns true when the text is no longer than size, every position whose one-based index
		/// is a multiple of dividerModulo holds the divider, and every other position holds a
		/// digit. Empty text passes.
		/// </summary>
		private bool IsInputCorrect(IEditable s, int size, int dividerModulo, char divider)
		{
			bool res = s.Length() <= size;

			for (int i = 0; i < s.Length(); i++)
			{
				if (i > 0 && (i + 1) % dividerModulo == 0)
				{
					res &= divider == s.CharAt(i);
				}
				else
				{
					res &= char.IsDigit(s.CharAt(i));
				}
			}
			return res;
		}

		/// <summary>
		/// Entries left as '\0' by GetDigitArray are skipped. A divider follows each digit at index
		/// i where i+1 is a multiple of dividerPosition, except the last slot, so a full 16-digit
		/// number gets no trailing '-'.
		/// </summary>
		private String ConcatString(char[] digits, int dividerPosition, char divider)
		{
			StringBuilder formatted = new StringBuilder();

			for (int i = 0; i < digits.Length; i++)
			{
				if (digits[i] != 0)
				{
					formatted.Append(digits[i]);
					if (i > 0 && i < digits.Length - 1 && (i + 1) % dividerPosition == 0)
					{
						formatted.Append(divider);
					}
				}
			}

			return formatted.ToString();
		}

		private char[] GetDigitArray(IEditable s, int size)
		{
			// Unfilled slots stay '\0', and ConcatString treats them as absent.
			char[] digits = new char[size];
			for (int i = 0, index = 0; i < s.Length() && index < size; i++)
			{
				char current = s.CharAt(i);
				if (char.IsDigit(current))
				{
					digits[index] = current;
					index++;
				}
			}
			return digits;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// After base.Dispose, drops the managed wrappers of the child views and animators and
			// clears the fields.
			if (disposing)
			{
				if (etCardNumber != null)
				{
					etCardNumber.Dispose();
					etCardNumber = null;
				}

				if (etExpireDate != null)
				{
					etExpireDate.Dispose();
					etExpireDate = null;
				}

				if (etCVC != null)
				{
					etCVC.Dispose();
					etCVC = null;
				}
				if (etName != null)
				{
					etName.Dispose();
					etName = null;
				}
				if (mastercardView != null)
				{
					mastercardView.Dispose();
					mastercardView = null;
				}
				if (visaView != null)
				{
					visaView.Dispose();
					visaView = null;
				}
				if (animMstc != null)
				{
					animMstc.Dispose();
					animMstc = null;
				}
				if (animVisa != null)
				{
					animVisa.Dispose();
					animVisa = null;
				}
			}
		}
	}

}
