/*
 * Draws a horizontal balance bar with a caption and a currency-formatted value above it and a
 * description below, and moves between visual states through a small state machine. Init creates
 * the paints and default sizes, then SetAttrs lets XML attributes override them. Value, Min and
 * Max feed UpdateProgress, whose fraction OnDraw turns into a filled width. Callers request a
 * state with SetEmptyState or SetFilledState, and ProcessStates walks one EState step at a time
 * from currentState toward targetState, switching the new state on or the old one off. The nested
 * states write CaptionParam, ValueParam, DescriptionParam and the value fields directly, and
 * OnDraw reads them on every frame.
 */
using System;
using System.ComponentModel;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;

namespace FenreLio.Droid
{
	/// <summary>
	/// Registered under this Java class name so layouts can refer to the view by it.
	/// </summary>
	[Register("example.app.balance.BalanceProgressBar")]
	[DesignTimeVisible(true)]
	public class BalanceProgressBar : View
	{
		/// <summary>
		/// The numbers order the states: GetNextState moves one step up or down, and ProcessStates
		/// compares absolute values, so loading and prepare each sit one step from empty and filled
		/// sits two steps away.
		/// </summary>
		enum EState {
			loading = -1,
			empty = 0,
			prepare = 1,
			filled = 2,
		}

		Paint paintProgressBack;
		Paint paintProgress;
		Paint paintCaption;
		Paint paintValue;
		Paint paintDesciption;
		Paint paintCurrency;

		string _Caption = "Caption";
		string _Description = "Description";
		float _Radius = 4;

		string _ValueText = "0";
		float _Max = 1;
		float _Progress;
		float _Value;
		float _Min;
		float _ProgressHeight = 10;

		/// <summary>
		/// Animation parameters, 0 or 1 at rest: 0 puts the caption at the left with value and
		/// description fully visible, and 1 centres the caption with value and description
		/// transparent.
		/// </summary>
		float _CaptionParam;
		float _ValueParam;
		float _DescriptionParam;

		int _CaptionPaddingLeft;
		int _CaptionPaddingBottom;
		int _ValuePaddingRight;
		int _ValuePaddingBottom;
		int _DescriptionPaddingTop;
		int _DescriptionPaddingBottom;

		Color _ProgressColorStart;
		Color _ProgressColorEnd;

		/// <summary>
		/// currentState is the state shown now; targetState is the one requested and is set to null
		/// once reached. The two can be the same object, so disposal code compares them first.
		/// </summary>
		ViewState<EState, BalanceProgressBar> currentState;
		ViewState<EState, BalanceProgressBar> targetState;

		/// <summary>
		/// Set while the outgoing or incoming state is animating; ProcessStates does nothing until
		/// the matching ChangeComplete handler clears its flag.
		/// </summary>
		bool prevStateChanging;
		bool currStateChanging;

		public BalanceProgressBar (Context context) : base(context)
		{
			Init();
		}

		public BalanceProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init();
			SetAttrs(context, attrs);
		}

		public BalanceProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			Init();
			SetAttrs(context, attrs);
		}

		public BalanceProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			Init();
			SetAttrs(context, attrs);
		}

		/// <summary>
		/// Wraps an existing Java peer. Init is not called on this path, so the paints, the states
		/// and the Init defaults are not created here.
		/// </summary>
		protected BalanceProgressBar(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Runs after Init, so each attribute read here overrides an Init default, with the current
		/// paint value as the fallback. Only attributes present in the XML are visited through
		/// GetIndex, and the first seven cases are read but ignored.
		/// </summary>
		private void SetAttrs(Context context, IAttributeSet attrs) {
			var attrsArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes, 0, 0);

			for (var i = 0; i < attrsArray.IndexCount; i++) {
				var attr_id = attrsArray.GetIndex(i);
				switch (attr_id)
				{
				case Resource.Styleable.CustomAttributes_android_id:
					break;
				case Resource.Styleable.CustomAttributes_android_enabled:
					break;
				case Resource.Styleable.CustomAttributes_android_isScrollContainer:
					break;
				case Resource.Styleable.CustomAttributes_android_focusable:
					break;
				case Resource.Styleable.CustomAttributes_android_clickable:
					break;
				case Resource.Styleable.CustomAttributes_android_foreground:
					break;
				case Resource.Styleable.CustomAttributes_android_textCursorDrawable:
					break;
				case Resource.Styleable.CustomAttributes_android_description:
					_Description = attrsArray.GetString(attr_id);
					break;
				case Resource.Styleable.CustomAttributes_android_descriptionTextSize:
					paintDesciption.TextSize = attrsArray.GetDimension(attr_id, paintDesciption.TextSize);
					break;
				case Resource.Styleable.CustomAttributes_android_caption:
					_Caption = attrsArray.GetString(attr_id);
					break;
				case Resource.Styleable.CustomAttributes_android_captionTextSize:
					paintCaption.TextSize = attrsArray.GetDimension(attr_id, paintCaption.TextSize);
					break;
				case Resource.Styleable.CustomAttributes_android_valueTextSize:
					paintValue.TextSize = attrsArray.GetDimension(attr_id, paintValue.TextSize);
					break;
				case Resource.Styleable.CustomAttributes_android_progressValue:
					// Goes through the Value setter, so the text and progress are recomputed and a
					// redraw is requested.
					Value = attrsArray.GetFloat(attr_id, Value);
					break;
				case Resource.Styleable.CustomAttributes_android_captionPaddingLeft:
					_CaptionPaddingLeft = attrsArray.GetLayoutDimension(attr_id, _CaptionPaddingLeft);
					break;
				case Resource.Styleable.CustomAttributes_android_captionPaddingBottom:
					_CaptionPaddingBottom = attrsArray.GetLayoutDimension(attr_id, _CaptionPaddingBottom);
					break;
				case Resource.Styleable.CustomAttributes_android_valuePaddingRight:
					_ValuePaddingRight = attrsArray.GetLayoutDimension(attr_id, _ValuePaddingRight);
					break;
				case Resource.Styleable.CustomAttributes_android_valuePaddingBottom:
					_ValuePaddingBottom = attrsArray.GetLayoutDimension(attr_id, _ValuePaddingBottom);
					break;
				case Resource.Styleable.CustomAttributes_android_desciptionPaddingTop:
					_DescriptionPaddingTop = attrsArray.GetLayoutDimension(attr_id, _DescriptionPaddingTop);
					break;
				case Resource.Styleable.CustomAttributes_android_valueTextColor:
					{
						// Only the RGB of the attribute is used; the paint keeps its current
						// alpha, which ValueParam drives later.
						var color = attrsArray.GetColor(attr_id, (int)paintValue.Color);
						paintValue.Color = new Color(color.R, color.G, color.B, paintValue.Color.A);
					}
					break;
				case Resource.Styleable.CustomAttributes_android_valueTypefaceMode:
					{
						// The integer is cast straight to TypefaceStyle; the fallback 0 is Normal.
						var style = attrsArray.GetInt(attr_id, 0);
						paintValue.SetTypeface(Typeface.Create(Typeface.Default, (TypefaceStyle)style));
					}
					break;
				case Resource.Styleable.CustomAttributes_android_desciptionTextColor:
					{
						// Keeps the current alpha for the same reason as the value colour;
						// DescriptionParam drives it.
						var color = attrsArray.GetColor(attr_id, (int)paintDesciption.Color);
						paintDesciption.Color = new Color(color.R, color.G, color.B, paintDesciption.Color.A);
					}
					break;
				case Resource.Styleable.CustomAttributes_android_captionTextColor:
					// The caption colour is taken with its own alpha, and no parameter changes the
					// caption alpha afterwards.
					paintCaption.Color = attrsArray.GetColor(attr_id, (int)paintCaption.Color);
					break;
				case Resource.Styleable.CustomAttributes_android_captionTypefaceMode:
					{
						var style = attrsArray.GetInt(attr_id, 0);
						paintCaption.SetTypeface(Typeface.Create(Typeface.Default, (TypefaceStyle)style));
					}
					break;
				case Resource.Styleable.CustomAttributes_android_progressColor:
					paintProgress.Color = attrsArray.GetColor(attr_id, (int)paintProgress.Color);
					break;
				case Resource.Styleable.CustomAttributes_android_progressColorStart:
					// Both gradient ends fall back to the progress colour as it stands at this
					// point in the loop.
					_ProgressColorStart = attrsArray.GetColor(attr_id, (int)paintProgress.Color);
					break;
				case Resource.Styleable.CustomAttributes_android_progressColorEnd:
					_ProgressColorEnd = attrsArray.GetColor(attr_id, (int)paintProgress.Color);
					break;
				}
			}

			// Releases the TypedArray; this must come after the last read.
			attrsArray.Recycle();
		}

		/// <summary>
		/// Converts density-independent pixels to pixels for the current screen, e.g. 7 dp at
		/// density 2 gives 14 px.
		/// </summary>
		private float DpToPx(float dp) {
			return TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Context.Resources.DisplayMetrics);
		}

		/// <summary>
		/// Paddings are truncated to whole pixels by the int casts, while text sizes are scaled by
		/// ScaledDensity, so 16 at a scaled density of 2 gives a 32 px caption. InitStateMachine
		/// runs last because its states read Description and change the paints' alpha.
		/// </summary>
		private void Init() {
			float scaledDensity = Context.Resources.DisplayMetrics.ScaledDensity;

			_ValuePaddingBottom = (int)DpToPx(7);
			_ValuePaddingRight = (int)DpToPx(1);
			_CaptionPaddingBottom = (int)DpToPx(7);
			_CaptionPaddingLeft = (int)DpToPx(1);
			_DescriptionPaddingTop = (int)DpToPx(4);
			_DescriptionPaddingBottom = (int)DpToPx(2);
			_ProgressHeight = DpToPx(5);
			_Radius = DpToPx(2);

			paintProgressBack = new Paint(PaintFlags.AntiAlias);
			paintProgressBack.SetStyle(Paint.Style.Fill);
			paintProgressBack.Color = new Color(231, 231, 231);

			paintProgress = new Paint(PaintFlags.AntiAlias);
			paintProgress.SetStyle(Paint.Style.Fill);
			// Default fill colour; UpdateProgress replaces it with ProgressPositiveColor or
			// ProgressNegativeColor whenever it runs.
			paintProgress.Color = new Color(0, 122, 194);

			paintCaption = new Paint(PaintFlags.AntiAlias);
			paintCaption.SetStyle(Paint.Style.FillAndStroke);
			paintCaption.TextSize = 16f * scaledDensity;
			paintCaption.Color = Color.Black;

			paintValue = new Paint(PaintFlags.AntiAlias);
			paintValue.SetStyle(Paint.Style.Fill);
			paintValue.TextSize = 30f * scaledDensity;
			paintValue.Color = new Color(25, 25, 25);
			// Right alignment makes the x passed to DrawText the right edge of the value, so
			// OnDraw can place it left of the currency sign.
			paintValue.TextAlign = Paint.Align.Right;

			paintCurrency = new Paint(PaintFlags.AntiAlias);
			paintCurrency.SetStyle(Paint.Style.Fill);
			paintCurrency.TextSize = 20f * scaledDensity;
			paintCurrency.SetTypeface(FontCache.GetTypeface("Roboto-Light.ttf", Context));
			paintCurrency.Color = new Color(25, 25, 25);
			paintCurrency.TextAlign = Paint.Align.Right;

			paintDesciption = new Paint(PaintFlags.AntiAlias);
			paintDesciption.SetStyle(Paint.Style.Fill);
			paintDesciption.Color = new Color(25, 25, 25);
			paintDesciption.TextAlign = Paint.Align.Center;
			paintDesciption.TextSize = 14f * scaledDensity;

			InitStateMachine();
		}

		/// <summary>
		/// The bar's top sits below the taller of the caption and value text sizes; caption, value
		/// and currency use that top as their baseline, lifted by their bottom paddings.
		/// </summary>
		protected override void OnDraw(Canvas canvas)
		{
			var progressTop = Math.Max(paintCaption.TextSize, paintValue.TextSize) + PaddingTop;

			int left = PaddingLeft;
			int right = Width - PaddingRight;

			#region Progress 
			canvas.DrawRoundRect(new RectF(left, progressTop, right, progressTop + _ProgressHeight), _Radius, _Radius, paintProgressBack);
			// A 300 px wide view with 10 px side paddings and _Progress 0.25 gives a 280 px track
			// and a 70 px fill ending at x = 80.
			var progressWidth = (right - left) * _Progress;
			canvas.DrawRoundRect(new RectF(left, progressTop, left + progressWidth, progressTop + _ProgressHeight), _Radius, _Radius, paintProgress);
			#endregion

			#region Caption and Value
			// bounds is overwritten by each GetTextBounds below, so each use reads it right after
			// its own measurement.
			paintCaption.GetTextBounds(_Caption, 0, _Caption.Length, bounds);
			var captionY = progressTop;
			var captionXStart = left + _CaptionPaddingLeft;
			// At _CaptionParam 0 the caption starts at the left padding; at 1 it is centred across
			// the full view width, shifted by the left padding.
			var captionXEnd = left + (Width - bounds.Width()) * 0.5f;
			var captionX = MathExt.Lerp(captionXStart, captionXEnd, _CaptionParam);
			canvas.DrawText(_Caption, captionX, captionY - _CaptionPaddingBottom, paintCaption);

			var currSign = Locale.Curr.CurrencySymbol;
			paintCurrency.GetTextBounds(currSign, 0, currSign.Length, bounds);
			canvas.DrawText(currSign, right - _ValuePaddingRight, captionY - _ValuePaddingBottom, paintCurrency);

			// The value's right edge lies 1.4 times the currency sign's width left of the sign's
			// right edge, leaving a gap between them.
			var currCharsWidth = bounds.Width() * 1.4f;
			var textValue = GetTextValue();
			paintValue.GetTextBounds(textValue, 0, textValue.Length, bounds);
			canvas.DrawText(textValue, (right - _ValuePaddingRight - currCharsWidth), captionY - _ValuePaddingBottom, paintValue);
			#endregion

			#region Description
			paintDesciption.GetTextBounds(_Description, 0, _Description.Length, bounds);
			// bounds.Top is negative, the text height above the baseline, so subtracting it puts
			// the baseline one text height plus the top padding below the bar; descY2 uses half
			// that height, so the description rises toward the bar as DescriptionParam goes to 1.
			var descY1 = progressTop + _ProgressHeight - bounds.Top + _DescriptionPaddingTop;
			var descY2 = progressTop + _ProgressHeight - bounds.Top * 0.5f;
			var descriptionY = MathExt.Lerp(descY1, descY2, _DescriptionParam);
			canvas.DrawText(_Description, (left + (right - left) * 0.5f), descriptionY, paintDesciption);
			#endregion
		}

		/// <summary>
		/// Changes only the caption position read by OnDraw; the caller must invalidate.
		/// </summary>
		protected float CaptionParam {
			get { return _CaptionParam; }
			set {
				_CaptionParam = value;
			}
		}

		protected float ValueParam {
			get { return _ValueParam; }
			set
			{
				_ValueParam = value;
				// Opacity falls as the parameter rises: 0 gives alpha 255, 0.5 gives 255 - 127 =
				// 128, and 1 gives 0.
				paintValue.Alpha = 255 - (int)(_ValueParam * 255);
			}
		}

		protected float DescriptionParam {
			get { return _DescriptionParam; }
			set
			{
				_DescriptionParam = value;
				paintDesciption.Alpha = 255 - (int)(_DescriptionParam * 255);
				// The currency sign fades together with the description, not with the value.
				paintCurrency.Alpha = paintDesciption.Alpha;
			}
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
		}

		#region PUBLIC PROPERTIES:

		public string Caption {
			get {
				return _Caption;
			}
			set {
				_Caption = value;
			}
		}

		public string Description {
			get {
				return _Description;
			}
			set
			{
				_Description = value;
			}
		}

		public float Radius {
			get {
				return _Radius;
			}

			set {
				_Radius = value;
			}	
		}

		/// <summary>
		/// Read-only; only UpdateProgress writes it.
		/// </summary>
		public float Progress {
			get {
				return _Progress;
			}
		}
		/// <summary>
		/// The fill uses the magnitude of _Value over the width of the Min..Max range, passed to
		/// MathExt.Clamp with bounds 0 and 1; the sign only picks the colour, with 0 counted as
		/// negative. Min 0, Max 200 and Value -50 give 0.25 in ProgressNegativeColor, and equal Min
		/// and Max give 0 instead of a division by zero. No redraw is requested here.
		/// </summary>
		private void UpdateProgress() {
			var delta = _Max - _Min;

			if (_Value > 0) {
				ProgressColor = ProgressPositiveColor;
			} else {
				ProgressColor = ProgressNegativeColor;
			}

			if (delta != 0) {
				_Progress = MathExt.Clamp(Math.Abs(_Value) / delta, 0, 1);
			} else {
				_Progress = 0;
			}
		}

		public string GetTextValue() {
			return _ValueText;
		}

		private const string LOG_TAG = "BalanceProgressBar";

		/// <summary>
		/// Text and progress are recomputed before the redraw is requested.
		/// </summary>
		public float Value
		{
			get { return _Value; }
			set {
				_Value = value;
				UpdateValueText();
				UpdateProgress();
				Invalidate();
			}
		}

		/// <summary>
		/// Keeps the formatted currency string without its last two characters, so the string from
		/// Locale.CurrencyFormat must be at least two characters long.
		/// </summary>
		private void UpdateValueText() {
			var valueText = Locale.CurrencyFormat(_Value);
			_ValueText = valueText.Substring(0, valueText.Length - 2);
		}

		/// <summary>
		/// Recomputes progress but requests no redraw; the next Invalidate shows it.
		/// </summary>
		public float Max
		{
			get { return _Max; }
			set {
				_Max = value;
				UpdateProgress();
			}
		}

		/// <summary>
		/// Same as Max: progress is recomputed without a redraw.
		/// </summary>
		public float Min
		{
			get { return _Min; }
			set {
				_Min = value;
				UpdateProgress();
			}
		}

		public float ProgressHeight {
			get { return _ProgressHeight; }
			set { _ProgressHeight = value; }
		}

		/// <summary>
		/// Scratch rectangle for OnDraw's text measurements, released in Dispose.
		/// </summary>
		Rect bounds = new Rect();
		/// <summary>
		/// The minimum height stacks the bar, the taller of caption and value above it (each text's
		/// ascent plus its bottom padding), and the description text size with its paddings below;
		/// the minimum width is a fixed 150 px. Exactly takes the given size, AtMost the smaller of
		/// minimum and limit, anything else the minimum.
		/// </summary>
		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			using (var valueBounds = new Rect())
			{
				paintValue.GetTextBounds(_ValueText, 0, _ValueText.Length, valueBounds);
				using (var captionBounds = new Rect())
				{
					paintCaption.GetTextBounds(_Caption, 0, _Caption.Length, captionBounds);

					var minw = 150;
					var minh = (int)(_ProgressHeight
						+ Math.Max(-captionBounds.Top + _CaptionPaddingBottom, -valueBounds.Top + _ValuePaddingBottom)
						+ paintDesciption.TextSize + _DescriptionPaddingTop + _DescriptionPaddingBottom);

					var wm = MeasureSpec.GetMode(widthMeasureSpec);
					var ws = MeasureSpec.GetSize(widthMeasureSpec);

					var hm = MeasureSpec.GetMode(heightMeasureSpec);
					var hs = MeasureSpec.GetSize(heightMeasureSpec);

					int w;
					if (wm == MeasureSpecMode.Exactly)
						w = ws;
					else if (wm == MeasureSpecMode.AtMost)
						w = Math.Min(minw, ws);
					else
						w = minw;

					int h;

					if (hm == MeasureSpecMode.Exactly)
						h = hs;
					else if (hm == MeasureSpecMode.AtMost)
						h = Math.Min(minh, hs);
					else
						h = minh;

					SetMeasuredDimension(w, h);
				}
			}
		}

		public int CaptionPaddingLeft {
			get { return _CaptionPaddingLeft; }
			set {
				_CaptionPaddingLeft = value;
			}
		}

		public int CaptionPaddingBottom
		{
			get { return _CaptionPaddingBottom; }
			set {
				_CaptionPaddingBottom = value;
			}
		}

		public int ValuePaddingRight
		{
			get { return _ValuePaddingRight; }
			set
			{
				_ValuePaddingRight = value;
			}
		}

		public int ValuePaddingBottom
		{
			get { return _ValuePaddingBottom; }
			set
			{
				_ValuePaddingBottom = value;
			}
		}

		public int DesciptioPaddingTop
		{
			get { return _DescriptionPaddingTop; }
			set
			{
				_DescriptionPaddingTop = value;
			}
		}

		public int DescriptionPaddingBottom
		{
			get { return _DescriptionPaddingBottom; }
			set
			{
				_DescriptionPaddingBottom = value;
			}
		}

		/// <summary>
		/// Reads and writes the fill paint's colour directly; UpdateProgress overwrites it.
		/// </summary>
		protected Color ProgressColor
		{
			get
			{
				return paintProgress.Color;
			}
			set{
				paintProgress.Color = value;
			}
		}

		/// <summary>
		/// UpdateProgress copies one of these to the fill: positive for values above zero, negative
		/// otherwise.
		/// </summary>
		public Color ProgressPositiveColor { get; set; }
		public Color ProgressNegativeColor { get; set; }

		public Color ProgressColorStart {
			get { return _ProgressColorStart; }
			set {
				_ProgressColorStart = value;
			}
		}

		public Color ProgressColorEnd {
			get { return _ProgressColorEnd; }
			set {
				_ProgressColorEnd = value;
			}
		}

		/// <summary>
		/// In milliseconds, the unit of ValueAnimator.SetDuration; InitStateMachine sets both to
		/// 1000, and GetNextState copies them into each prepare step.
		/// </summary>
		public long AnimOnDelay { get; set; }

		public long AnimOnDuration { get; set; }
		#endregion

		#region State machine

		/// <summary>
		/// Starts from a prepare state created on and requests empty without animation:
		/// ProcessStates steps to a new StateEmpty, SetFast(false) on the prepare sets all
		/// parameters to 1, and the requested StateEmpty is dropped when the types match. The view
		/// starts empty, caption centred, value and description transparent.
		/// </summary>
		void InitStateMachine() {
			AnimOnDelay = 1000;
			AnimOnDuration = 1000;

			if (currentState != null)
				currentState.Dispose();

			currentState = new StatePrepare(this, 0, Description, true);
			SetEmptyState(false);
		}

		/// <summary>
		/// Replaces any pending target that isn't already current and starts moving toward it. If a
		/// transition is animating, ProcessStates returns at once and the ChangeComplete handlers
		/// pick up the new target later.
		/// </summary>
		public void SetFilledState(float targetValue, float targetMax, string targetDescripton, bool smooth = true) {

			if (targetState != null && targetState != currentState)
				targetState.Dispose();

			targetState = new StateFilled(this, targetValue, targetMax, targetDescripton);
			targetState.Duration = AnimOnDuration;

			ProcessStates(smooth);
		}

		public void SetLoadingState() {
		}

		/// <summary>
		/// Same replacement rule as SetFilledState, but the new StateEmpty gets no Duration and
		/// supplies no animators.
		/// </summary>
		public void SetEmptyState(bool smooth = true) {
			if (targetState != null && targetState != currentState) {
				targetState.Dispose();
			}
			targetState = new StateEmpty(this);

			ProcessStates(smooth);
		}

		bool IsChangingState {
			get
			{
				return prevStateChanging || currStateChanging;
			}
		}

		/// <summary>
		/// Advances one step per call toward targetState. When no step remains, the target is
		/// dropped, and disposed unless it became current. Otherwise the state farther from zero
		/// animates: stepping outward switches the new state on, stepping inward switches the old
		/// one off.
		/// </summary>
		void ProcessStates(bool smooth = true) {
			if (targetState == null) return;
			if (IsChangingState) return;

			var nextState = GetNextState();

			if (nextState == null)
			{
				if (targetState != null)
				{
					if (targetState != currentState)
						targetState.Dispose();
					targetState = null;
				}
				return;
			}

			var prevState = currentState;
			currentState = nextState;

			var prevStateTypeValue = (int)prevState.Type;
			// Prepare (1) to empty (0) gives false, so the prepare state is turned off; empty (0)
			// to loading (-1) gives true, so loading is turned on.
			bool currStateTypeMoreNear = Math.Abs((int)currentState.Type) > Math.Abs(prevStateTypeValue);
			var prevStateTypeMoreNear = !currStateTypeMoreNear;

			if (smooth)
			{
				// Only an outgoing state that is on is animated off, and its disposal waits for
				// PrevState_ChangeComplete; any other outgoing state is disposed at once.
				if (prevState.IsOn && prevStateTypeMoreNear)
				{
					prevStateChanging = true;
					prevState.ChangeComplete += PrevState_ChangeComplete;
					prevState.SetSmooth(false);
				}
				else
					prevState.Dispose();

				// A state created already on, like the reset states GetNextState builds, is not
				// switched on again.
				if (!currentState.IsOn && currStateTypeMoreNear)
				{
					currStateChanging = true;
					currentState.ChangeComplete += CurrentState_ChangeComplete;
					currentState.SetSmooth(true);
				}
			}
			else
			{
				// Without animation each step applies at once and the recursion walks to the
				// target in one call; the flags stay false so nothing blocks it, and each previous
				// state is disposed after the steps beyond it.
				if (prevStateTypeMoreNear)
					prevState.SetFast(false);
				if (currStateTypeMoreNear)
					currentState.SetFast(true);

				ProcessStates(false);

				if (prevState != null)
					prevState.Dispose();
			}
		}

		/// <summary>
		/// Detaches, disposes the outgoing state after its off animation and resumes stepping.
		/// </summary>
		void PrevState_ChangeComplete(ViewState<EState, BalanceProgressBar> state)
		{
			state.ChangeComplete -= PrevState_ChangeComplete;
			state.Dispose();
			prevStateChanging = false;

			ProcessStates();
		}

		/// <summary>
		/// The incoming state stays current and is not disposed; only its flag is cleared before
		/// the next step.
		/// </summary>
		void CurrentState_ChangeComplete(ViewState<EState, BalanceProgressBar> state)
		{
			state.ChangeComplete -= CurrentState_ChangeComplete;
			currStateChanging = false;

			ProcessStates();
		}

		/// <summary>
		/// Returns null when there is nothing to do: no target, the target already current, or the
		/// same type with nothing to reset. A filled target whose value or description differs from
		/// the filled or prepare state shown forces a detour down to empty, so the text can return
		/// with the new values.
		/// </summary>
		ViewState<EState, BalanceProgressBar> GetNextState() {
			if (targetState == null) return null;
			if (targetState == currentState) return null;

			if (targetState.Type == EState.filled) {
				var targetFilledState = targetState as StateFilled;

				if (currentState.Type == EState.filled)
				{
					var filledCurrentState = currentState as StateFilled;

					// Filled showing 100 with a target of 250: the next state is a prepare created
					// on with value 0, so the filled state drains to 0; the next call hits the
					// prepare branch, steps to empty, then climbs through a new prepare carrying
					// 250.
					if ((filledCurrentState.TargetValue != targetFilledState.TargetValue) || (filledCurrentState.TargetDescription != targetFilledState.TargetDescription)) {
						return new StatePrepare(this, 0, Description, true)
						{
							StartDelay = AnimOnDelay,
							Duration = AnimOnDuration
						};
					}
				}
				else if (currentState.Type == EState.prepare)
				{
					var pState = currentState as StatePrepare;

					if ((pState.TargetValue != targetFilledState.TargetValue) || (pState.TargetDescription != targetFilledState.TargetDescription))
					{
						return new StateEmpty(this, true);
					}
				}
			}

			var targetTypeValue = (int)targetState.Type;
			var currTypeValue = (int)currentState.Type;

			EState resultType;

			// One enum step toward the target; equal types give no step.
			if (targetTypeValue > currTypeValue)
				resultType = (EState)(currTypeValue + 1);
			else if (targetTypeValue < currTypeValue)
				resultType = (EState)(currTypeValue - 1);
			else
				return null;

			switch (resultType)
			{
				// When heading for filled, the prepare step carries the target's value and
				// description, so the text fades in already showing them.
				case EState.prepare:
					if (targetState.Type == EState.filled) {
						var targetFilledState = targetState as StateFilled;
						var value = targetFilledState.TargetValue;
						return new StatePrepare(this, value, targetFilledState.TargetDescription)
						{
							StartDelay = AnimOnDelay,
							Duration = AnimOnDuration
						};
					}
					else
						return new StatePrepare(this, 0, Description)
						{
							StartDelay = AnimOnDelay,
							Duration = AnimOnDuration
						};
				case EState.empty:
					return new StateEmpty(this);
				case EState.loading:
					return new StateLoading(this);
				// Only filled reaches here, since the other values have their own cases; the
				// requested object itself becomes current.
				default:
					if (resultType == targetState.Type)
						return targetState;
					else
						return null;
			}
		}

		/// <summary>
		/// Loading state with no animators; its SetFast only calls the base.
		/// </summary>
		class StateLoading : ViewState<EState, BalanceProgressBar>
		{
			public StateLoading(BalanceProgressBar view) : base (EState.loading, view)
			{
			}

			protected override Android.Animation.Animator GetOnAnimator()
			{
				return null;
			}

			protected override Android.Animation.Animator GetOffAnimator()
			{
				return null;
			}

			protected override Android.Animation.Animator GetRunAnimator()
			{
				return null;
			}

			public override void SetFast(bool on)
			{
				base.SetFast(on);
			}
		}

	/// <summary>
	/// Shows or hides the caption, value text and description through the three parameters.
	/// TargetValue only feeds the text, and _Value is put back to 0 so the bar itself stays empty.
	/// </summary>
	class StatePrepare : ViewState<EState, BalanceProgressBar>
	{
		public float TargetValue { get; private set; }
		public string TargetDescription { get; private set; }

		public StatePrepare(BalanceProgressBar view, float targetValue, string targetDescription, bool isOn = false) 
			: base (EState.prepare, view, isOn)
		{
			TargetValue = targetValue;
			TargetDescription = targetDescription;
		}

		Android.Animation.Animator anim;

		protected override Android.Animation.Animator GetOnAnimator()
		{
			// Runs the parameters from 1 to 0: the caption slides from centre to left while value,
			// currency sign and description fade in.
			var vanim = ValueAnimator.OfFloat(1, 0);
			vanim.SetDuration(Duration);
			vanim.SetInterpolator(new AccelerateDecelerateInterpolator());
			vanim.Update += OnAnimUpdateValue;

			anim = vanim;
			return anim;
		}

		/// <summary>
		/// All three parameters follow one animated value, then a redraw is requested.
		/// </summary>
		void OnAnimUpdateValue(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
		{
			var value = (float)e.Animation.AnimatedValue;

			View.CaptionParam = value;
			View.ValueParam = value;
			View.DescriptionParam = value;
			View.Invalidate();
		}

		protected override Android.Animation.Animator GetOffAnimator()
		{
			// The reverse run, 0 to 1, slides the caption back to the centre and fades the texts
			// out.
			var vanim = ValueAnimator.OfFloat(0, 1);
			vanim.SetDuration(Duration);
			vanim.SetInterpolator(new AccelerateDecelerateInterpolator());
			vanim.Update += OnAnimUpdateValue;

			anim = vanim;
			return anim;
		}

		protected override Android.Animation.Animator GetRunAnimator()
		{
			return null;
		}

		/// <summary>
		/// Jumps to the end of the on or off animation. _Value is briefly set to TargetValue so
		/// UpdateValueText formats it, then reset to 0; _Progress is not recomputed here.
		/// </summary>
		public override void SetFast(bool on)
		{
			base.SetFast(on);

			if (on) {

				View._Value = TargetValue;

				View.UpdateValueText();
				View._Value = 0;
				View.Description = TargetDescription;
				View.CaptionParam = 0;
				View.ValueParam = 0;
				View.DescriptionParam = 0;
			}
			else {
				View.CaptionParam = 1;
				View.ValueParam = 1;
				View.DescriptionParam = 1;
			}
			View.Invalidate();
		}

		/// <summary>
		/// Puts the parameters at the starting point of the matching animator (1 for on, 0 for off)
		/// before the base call, and for on also loads text and description first so they fade in
		/// already set.
		/// </summary>
		public override void SetSmooth(bool on)
		{
			if (on) {
				View._Value = TargetValue;

				View.UpdateValueText();
				View._Value = 0;
				View.Description = TargetDescription;
				View.CaptionParam = 1;
				View.ValueParam = 1;
				View.DescriptionParam = 1;
			} else {
				View.CaptionParam = 0;
				View.ValueParam = 0;
				View.DescriptionParam = 0;
			}

			base.SetSmooth(on);
		}

		/// <summary>
		/// Disposes the animator it created before the base cleanup.
		/// </summary>
		public override void Dispose()
		{
			if (anim != null) {
				anim.Dispose();
				anim = null;
			}

			base.Dispose();
        }
    }

    /// <summary>
    /// Animates the numeric value and so the bar fill; the text and description are set once when
    /// it switches on.
    /// </summary>
    class StateFilled : ViewState<EState, BalanceProgressBar>
    {
		public float TargetValue { get; private set; }
        public string TargetDescription { get; private set; }
		float targetMax;

		public StateFilled(BalanceProgressBar view, float targetValue, float targetMax, string targetDescription) 
			: base (EState.filled, view)
        {
			TargetValue = targetValue;
			TargetDescription = targetDescription;
			this.targetMax = targetMax;
        }

		Android.Animation.Animator anim;

        protected override Android.Animation.Animator GetOnAnimator()
		{
			// Starts from the value shown now, e.g. 0 after a prepare step, and ends at
			// TargetValue.
			var vanim = ValueAnimator.OfFloat(View.Value, TargetValue);
			vanim.SetDuration(Duration);
			vanim.SetInterpolator(new AccelerateDecelerateInterpolator());
			vanim.Update += OnAnimUpdateValue;

			anim = vanim;
			return anim;
		}

		/// <summary>
		/// Writes _Value directly, bypassing the Value setter, so the text keeps the formatted
		/// target while only the fill and its colour follow the animation.
		/// </summary>
		void OnAnimUpdateValue(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
		{
			View._Value = (float)e.Animation.AnimatedValue;
			View.UpdateProgress();
			View.Invalidate();
		}

		protected override Android.Animation.Animator GetOffAnimator()
		{
			// Drains the fill to 0 in half the Duration.
			var vanim = ValueAnimator.OfFloat(View.Value, 0);
			vanim.SetDuration(Duration / 2);
			vanim.SetInterpolator(new AccelerateDecelerateInterpolator());
			vanim.Update += OnAnimUpdateValue;

			anim = vanim;
			return anim;
		}

		protected override Android.Animation.Animator GetRunAnimator()
		{
			return null;
		}

		/// <summary>
		/// Value reformats the text, recomputes progress and invalidates; Max then recomputes
		/// progress against the new range. Switching off without animation does nothing beyond the
		/// base.
		/// </summary>
		public override void SetFast(bool on)
		{
			base.SetFast(on);
			if (on)
			{
                View.Description = TargetDescription;
				View.Value = TargetValue;
				View.Max = targetMax;
			}
		}

		/// <summary>
		/// Max is set first so the fill animation is measured against the new range; the target is
		/// formatted by swapping _Value in and out, leaving the shown value where the on animator
		/// starts.
		/// </summary>
		public override void SetSmooth(bool on)
		{
			if (on) {
				View.Description = TargetDescription;
				View.Max = targetMax;
				var prevValue = View._Value;
				View._Value = TargetValue;
				View.UpdateValueText();
				View._Value = prevValue;
			}
			base.SetSmooth(on);
		}

		public override void Dispose()
		{
			if (anim != null) {
				anim = null;
			}
			base.Dispose();
        }
	}

	/// <summary>
	/// Resting state between loading and prepare, with no animators and no drawing changes of its
	/// own.
	/// </summary>
	class StateEmpty : ViewState<EState, BalanceProgressBar>
	{
		public StateEmpty(BalanceProgressBar view, bool isOn = false) 
			: base (EState.empty, view, isOn)
		{
		}

		protected override Android.Animation.Animator GetOnAnimator()
		{
			return null;
		}

		protected override Android.Animation.Animator GetOffAnimator()
		{
			return null;
		}

		protected override Android.Animation.Animator GetRunAnimator()
		{
			return null;
		}

		public override void SetFast(bool on)
		{
			base.SetFast(on);
		}
	}

	#endregion

	/// <summary>
	/// Each field is checked for null before disposal, which covers the Java-peer constructor that
	/// skips Init.
	/// </summary>
	protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
			if(disposing)
			{
				if (paintProgressBack != null) paintProgressBack.Dispose();
				if (paintProgress != null) paintProgress.Dispose();
				if (paintCaption != null) paintCaption.Dispose();
				if (paintValue != null) paintValue.Dispose();
				if (paintDesciption != null) paintDesciption.Dispose();
				if (paintCurrency != null) paintCurrency.Dispose();
				if (bounds != null) bounds.Dispose();
                if (currentState != null) currentState.Dispose();
                if (targetState != null) targetState.Dispose();
            }
		}

	}
}
