/*
 * Provides the Android side of the app: two compound row controls that inflate their own layouts
 * and read one shared set of custom XML attributes, a text view whose font comes from a
 * process-wide cache, and helpers for carrying managed objects through Java-typed APIs. The
 * launcher activity loads registration and account state, starts GroStartActivity, calls
 * ServiceStarter on a first load and finishes itself. The locale and log classes implement the
 * ILocale and ILog interfaces with fixed Russian formatting and Android logging.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using System.Text;

namespace FenreLio.Droid
{
	/// <summary>Кастомный контрол</summary>
	[System.ComponentModel.DesignTimeVisible(true)]
	[global::Android.Runtime.Register("ru.calrerix.app.lk.FieldSettingsSwitch")]
	public class FieldSettingsSwitch : Android.Widget.LinearLayout
	{
		private Android.Widget.TextView tvDescription;

		private Android.Widget.TextView tvMain;

		private Android.Widget.ImageView ivIcon;

		private Android.Support.V7.Widget.SwitchCompat swToggle;

		private Android.Widget.LinearLayout llContainer;

		private Android.Views.View divider;

		private Android.Widget.ProgressBar progressView;

		/// <summary>
		/// While true, the control is disabled and the progress view takes the switch's place.
		/// </summary>
		private System.Boolean _InProgress = false;

		private System.Boolean _HideDivider = false;

		/// <summary>
		/// Also read when progress ends, so a hidden switch stays Gone instead of reappearing.
		/// </summary>
		private System.Boolean _HideSwitch = false;

		private System.Boolean _HideDescription = false;

		/// <summary>
		/// Built from code with no attribute set, so only the inflated layout defaults apply.
		/// </summary>
		public FieldSettingsSwitch(Context context)
			: base(context)
		{
			this.InitFields();
		}

		public FieldSettingsSwitch(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.InitFields();
			this.SetAttrs(context, attrs);
		}

		public FieldSettingsSwitch(Context context, IAttributeSet attrs, int defStyleAttr)
			: base(context, attrs, defStyleAttr)
		{
			this.InitFields();
			this.SetAttrs(context, attrs);
		}

		public FieldSettingsSwitch(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
			: base(context, attrs, defStyleAttr, defStyleRes)
		{
			this.InitFields();
			this.SetAttrs(context, attrs);
		}

		/// <summary>
		/// Used when the runtime wraps an existing Java instance; this path does not call
		/// InitFields, so the child-view fields are not looked up here.
		/// </summary>
		protected FieldSettingsSwitch(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Inflates the layout with this control as root, so its views become children of this
		/// LinearLayout, then caches them by id; it must run before SetAttrs, which writes into
		/// these views.
		/// </summary>
		private void InitFields()
		{
			var inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
			inflater.Inflate(Resource.Layout.FieldSettingsSwitch, this);

			this.tvDescription = this.FindViewById<TextView>(Resource.Id.tvDescription);
			this.tvMain        = this.FindViewById<TextView>(Resource.Id.tvMain);
			this.ivIcon        = this.FindViewById<ImageView>(Resource.Id.ivIcon);
			this.swToggle      = this.FindViewById<SwitchCompat>(Resource.Id.swToggle);
			this.llContainer   = this.FindViewById<LinearLayout>(Resource.Id.llContainer);
			this.llContainer.Click += this.ContainerClick;
			this.divider       = this.FindViewById<View>(Resource.Id.divider);
			
			this.progressView  = this.FindViewById<ProgressBar>(Resource.Id.progressView);
		}

		/// <summary>Есть ли прогресс (процесс)</summary>
		public System.Boolean InProgress
		{
			get
			{
				return this._InProgress;
			}
			set
			{
				// Acts only on a change, so setting the same value twice leaves Enabled and
				// visibility untouched.
				if (this._InProgress != value)
				{
					this._InProgress = value;

					if (this._InProgress)
					{
						// Disabling makes ContainerClick drop taps while busy; the switch becomes
						// Invisible rather than Gone so it keeps its space and the row does not
						// shift.
						this.Enabled = false;
						this.progressView.Visibility = Android.Views.ViewStates.Visible;
						this.swToggle.Visibility = Android.Views.ViewStates.Invisible;
					}
					else
					{
						this.Enabled = true;
						this.progressView.Visibility = Android.Views.ViewStates.Gone;
						this.swToggle.Visibility = this._HideSwitch ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
					}
				}
			}
		}

		/// <summary>Установить цвет икнки</summary>
		/// <param name="color">цвет</param>
		public void SetIconColor(Android.Graphics.Color color)
		{
			this.ivIcon.SetColorFilter(color, Android.Graphics.PorterDuff.Mode.SrcAtop);
		}

		/// <summary>Установить цвет икнки</summary>
		/// <param name="colorRes">Доступ к цвету ресурса</param>
		public void SetIconColor(int colorRes)
		{
			// The int is a color resource id, not an ARGB value; it is resolved to a Color and
			// passed to the other overload.
			this.SetIconColor(this.Resources.GetColor(colorRes));
		}

		/// <summary>
		/// Raised only from a tap on the inner container, and only while Enabled; the sender passed
		/// on is the inner container, not this control.
		/// </summary>
		public event System.EventHandler Click;

		private void ContainerClick(object sender, System.EventArgs e)
		{
			if (this.Enabled)
				this.Click?.Invoke(sender, e);
		}

		private void SetAttrs(Context context, IAttributeSet attrs)
		{
			// Iterates only the attributes actually present in the XML (IndexCount and GetIndex),
			// so anything not set keeps its layout default; the styleable is the same one
			// FieldInfo reads.
			using (var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes))
			{
				var n = attrArray.IndexCount;
				for (int i = 0; i < n; ++i)
				{
					int attr = attrArray.GetIndex(i);
					switch (attr)
					{
						case Resource.Styleable.CustomAttributes_title:
							this.tvMain.Text = attrArray.GetString(attr);
							break;

						case Resource.Styleable.CustomAttributes_description:
							this.tvDescription.Text = attrArray.GetString(attr);
							break;

						case Resource.Styleable.CustomAttributes_descriptionTextSize:
							// GetDimension returns pixels, hence the Px unit; the fallback is the
							// view's current size.
							this.tvDescription.SetTextSize(ComplexUnitType.Px, attrArray.GetDimension(attr, this.tvDescription.TextSize));
							break;

						case Resource.Styleable.CustomAttributes_titleTextSize:
							this.tvMain.SetTextSize(ComplexUnitType.Px, attrArray.GetDimension(attr, this.tvMain.TextSize));
							break;

						case Resource.Styleable.CustomAttributes_icon:
							var drawable = attrArray.GetDrawable(attr);
							this.ivIcon.SetImageDrawable(drawable);
							break;

						case Resource.Styleable.CustomAttributes_hideDescription:
							// Goes through the property, so the change guard and the visibility
							// update both apply.
							this.HideDescription = attrArray.GetBoolean(attr, this._HideDescription);
							break;

						case Resource.Styleable.CustomAttributes_hideSwitch:
							this.HideSwitch = attrArray.GetBoolean(attr, this._HideSwitch);
							break;

						case Resource.Styleable.CustomAttributes_checked:
							this.Checked = attrArray.GetBoolean(attr, false);
							break;

						case Resource.Styleable.CustomAttributes_iconPaddingTop:
							// GetLayoutDimension yields an integer pixel size; only the top
							// padding changes, the other three are copied back as they are.
							var paddingTop = attrArray.GetLayoutDimension(attr, this.ivIcon.PaddingTop);
							this.ivIcon.SetPadding(this.ivIcon.PaddingLeft, paddingTop, this.ivIcon.PaddingRight, this.ivIcon.PaddingBottom);
							break;

						case Resource.Styleable.CustomAttributes_iconColor:
							var iconColor = attrArray.GetColor(attr, new Android.Graphics.Color(0, 0, 0, 0));
							this.SetIconColor(iconColor);
							break;

						case Resource.Styleable.CustomAttributes_hideDivider:
							this.HideDivider = attrArray.GetBoolean(attr, this._HideDivider);
							break;
					}
				}

				// Returns the typed array for reuse before the using block disposes its managed
				// wrapper.
				attrArray.Recycle();
			}
		}

		/// <summary>Скрыт ли divider</summary>
		public System.Boolean HideDivider
		{
			get
			{
				return this._HideDivider;
			}
			set
			{
				// Same change guard as InProgress; Gone removes the divider from layout entirely.
				if (this._HideDivider != value)
				{
					this._HideDivider = value;

					if (this._HideDivider)
						this.divider.Visibility = Android.Views.ViewStates.Gone;
					else
						this.divider.Visibility = Android.Views.ViewStates.Visible;
				}
			}
		}

		/// <summary>Скрыт ли switch (toggle)</summary>
		public System.Boolean HideSwitch
		{
			get
			{
				return this._HideSwitch;
			}
			set
			{
				if (this._HideSwitch != value)
				{
					this._HideSwitch = value;

					if (this._HideSwitch)
					{
						this.swToggle.Visibility = Android.Views.ViewStates.Gone;
					}
					else
					{
						this.swToggle.Visibility = Android.Views.ViewStates.Visible;
					}
				}
			}
		}

		/// <summary>Скрыто ли описание</summary>
		public System.Boolean HideDescription
		{
			get
			{
				return this._HideDescription;
			}
			set
			{
				if (this._HideDescription != value)
				{
					this._HideDescription = value;

					if (this._HideDescription)
					{
						this.tvDescription.Visibility = Android.Views.ViewStates.Gone;
					}
					else
					{
						this.tvDescription.Visibility = Android.Views.ViewStates.Visible;
					}
				}
			}
		}

		/// <summary>Текст описания</summary>
		public new System.String Description
		{
			get
			{
				return this.tvDescription.Text;
			}
			set
			{
				this.tvDescription.Text = value;
			}
		}

		/// <summary>Заголовок</summary>
		public new System.String Text
		{
			get
			{
				return this.tvMain.Text;
			}
			set
			{
				this.tvMain.Text = value;
			}
		}

		/// <summary>Иконка</summary>
		public new Android.Graphics.Drawables.Drawable Img
		{
			get
			{
				return this.ivIcon.Drawable;
			}
			set
			{
				// Skips the call when the same drawable instance is already shown.
				if (this.ivIcon.Drawable != value)
				{
					this.ivIcon.SetImageDrawable(value);
				}
			}
		}

		/// <summary>Значение switch (toggle)</summary>
		public System.Boolean Checked
		{
			get
			{
				return this.swToggle.Checked;
			}

			set
			{
				this.swToggle.Checked = value;
			}
		}

		/// <summary>Быстрая простановка значения без события</summary>
		public void SetCheckedFast(System.Boolean check)
		{
			// Sets the switch state while it is Invisible, then makes it Visible regardless of
			// what HideSwitch or InProgress currently say.
			this.swToggle.Visibility = Android.Views.ViewStates.Invisible;
			this.swToggle.Checked = check;
			this.swToggle.Visibility = Android.Views.ViewStates.Visible;
		}

		protected override void Dispose(Boolean disposing)
		{
			// Base disposal runs first; then each cached child wrapper is released and nulled, and
			// the null checks let a repeated Dispose pass through without touching a released
			// wrapper.
			base.Dispose(disposing);

			if (disposing)
			{
				if (tvDescription != null)
				{
					tvDescription.Dispose();
					tvDescription = null;
				}
				if (tvMain != null)
				{
					tvMain.Dispose();
					tvMain = null;
				}
				if (ivIcon != null)
				{
					ivIcon.Dispose();
					ivIcon = null;
				}
				if (swToggle != null)
				{
					swToggle.Dispose();
					swToggle = null;
				}
				if (llContainer != null)
				{
					// The click handler is detached before the container wrapper is released.
					llContainer.Click -= ContainerClick;
					llContainer.Dispose();
					llContainer = null;
				}
				if (divider != null)
				{
					divider.Dispose();
					divider = null;
				}
				if (progressView != null)
				{
					progressView.Dispose();
					progressView = null;
				}
			}
		}
	}

	/// <summary>Кастомный контрол</summary>
	[System.ComponentModel.DesignTimeVisible(true)]
	[global::Android.Runtime.Register("ru.calrerix.app.lk.FieldInfo")]
	public class FieldInfo : Android.Widget.LinearLayout
	{
		private Android.Widget.TextView tvCaption;

		private Android.Widget.TextView tvMain;

		private Android.Support.V7.Widget.AppCompatImageView ivIcon;

		private Android.Widget.LinearLayout container;

		private Android.Views.View divider;
		
		/// <summary>
		/// Tracks divider visibility so the setter can skip unchanged values.
		/// </summary>
		private System.Boolean _HideDivider = false;

		public FieldInfo(Context context)
			: base(context)
		{
			this.InitFields();
		}

		public FieldInfo(Context context, IAttributeSet attrs)
			: base(context, attrs)
		{
			this.InitFields();
			this.SetAttrs(context, attrs);
		}

		public FieldInfo(Context context, IAttributeSet attrs, int defStyleAttr)
			: base(context, attrs, defStyleAttr)
		{
			this.InitFields();
			this.SetAttrs(context, attrs);
		}

		public FieldInfo(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
			: base(context, attrs, defStyleAttr, defStyleRes)
		{
			this.InitFields();
			this.SetAttrs(context, attrs);
		}

		protected FieldInfo(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		/// <summary>
		/// Inflates with this control as root and caches the children; SetAttrs depends on these
		/// fields, so the order in the constructors matters.
		/// </summary>
		private void InitFields()
		{
			var inflater = (LayoutInflater)this.Context.GetSystemService(Context.LayoutInflaterService);
			inflater.Inflate(Resource.Layout.FieldInfo, this);
			
			this.tvCaption = this.FindViewById<TextView>(Resource.Id.tvCaption);
			this.tvMain    = this.FindViewById<TextView>(Resource.Id.tvMain);
			this.ivIcon    = this.FindViewById<AppCompatImageView>(Resource.Id.ivIcon);
			this.container = this.FindViewById<LinearLayout>(Resource.Id.container);
			this.divider   = this.FindViewById<View>(Resource.Id.divider);

			this.container.Click += LlCont_Click;
		}

		/// <summary>при переопределнном клике ловим его</summary>
		public event System.EventHandler Click;

		private void LlCont_Click(object sender, System.EventArgs e)
		{
			this.Click?.Invoke(this, e);
		}

		private void SetAttrs(Context context, IAttributeSet attrs)
		{
			using (var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes))
			{
				var n = attrArray.IndexCount;
				for (int i = 0; i < n; ++i)
				{
					int attr = attrArray.GetIndex(i);
					switch (attr)
					{
						case Resource.Styleable.CustomAttributes_title:
							this.tvMain.Text = attrArray.GetString(attr);
							break;

						case Resource.Styleable.CustomAttributes_textUnderline:
							// Routed through the property so only the underline bit of the paint
							// flags changes.
							this.TextUnderline = attrArray.GetBoolean(attr, false);
							break;

						case Resource.Styleable.CustomAttributes_caption:
							this.tvCaption.Text = attrArray.GetString(attr);
							break;

						case Resource.Styleable.CustomAttributes_captionTextSize:
							this.tvCaption.SetTextSize(ComplexUnitType.Px, attrArray.GetDimension(attr, this.tvCaption.TextSize));
							break;

						case Resource.Styleable.CustomAttributes_titleTextSize:
							this.tvMain.SetTextSize(ComplexUnitType.Px, attrArray.GetDimension(attr, this.tvMain.TextSize));
							break;

						case Resource.Styleable.CustomAttributes_icon:
							var drawable = attrArray.GetDrawable(attr);
							this.ivIcon.SetImageDrawable(drawable);
							break;

						case Resource.Styleable.CustomAttributes_iconRes:
							// Loads the icon from a resource id; when both icon and iconRes are
							// set, whichever the array lists later wins.
							var resId = attrArray.GetResourceId(attr, 0);
							this.ivIcon.SetImageResource(resId);
							break;

						case Resource.Styleable.CustomAttributes_iconWidth:
							// Writes into the icon's existing layout params; the cast truncates,
							// so 24.7 px becomes 24, and the fallback used is the caption's text
							// size.
							this.ivIcon.LayoutParameters.Width = (System.Int32)attrArray.GetDimension(attr, this.tvCaption.TextSize);
							break;

						case Resource.Styleable.CustomAttributes_iconHeight:
							this.ivIcon.LayoutParameters.Height = (System.Int32)attrArray.GetDimension(attr, this.tvCaption.TextSize);
							break;

						case Resource.Styleable.CustomAttributes_iconColor:
							var iconColor = attrArray.GetColor(attr, new Android.Graphics.Color(0, 0, 0, 0));
							this.SetIconColor(iconColor);
							break;

						case Resource.Styleable.CustomAttributes_titleColor:
							var mainColor = attrArray.GetColor(attr, new Android.Graphics.Color(0, 0, 0, 0));
							this.tvMain.SetTextColor(mainColor);
							break;

						case Resource.Styleable.CustomAttributes_paddingLeft:
							// Replaces only the left padding of the container, copying the other
							// three sides back unchanged.
							var paddingLeft = attrArray.GetLayoutDimension(attr, this.container.PaddingLeft);
							this.container.SetPadding(paddingLeft, this.container.PaddingTop, this.container.PaddingRight, this.container.PaddingBottom);
							break;

						case Resource.Styleable.CustomAttributes_paddingRight:
							var paddingRight = attrArray.GetLayoutDimension(attr, this.container.PaddingRight);
							this.container.SetPadding(this.container.PaddingLeft, this.container.PaddingTop, paddingRight, this.container.PaddingBottom);
							break;
						
						case Resource.Styleable.CustomAttributes_hideDivider:
							this.HideDivider = attrArray.GetBoolean(attr, this._HideDivider);
							break;
					}
				}

				attrArray.Recycle();
			}
		}

		/// <summary>Скрыт ли divider</summary>
		public System.Boolean HideDivider
		{
			get
			{
				return this._HideDivider;
			}
			set
			{
				if (this._HideDivider != value)
				{
					this._HideDivider = value;
					// Same change guard as in FieldSettingsSwitch, written as a single
					// conditional.
					this.divider.Visibility = this._HideDivider ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible;
				}
			}
		}

		/// <summary>Заголовок</summary>
		public new System.String Caption
		{
			get
			{
				return this.tvCaption.Text;
			}
			set
			{
				this.tvCaption.Text = value;
			}
		}

		/// <summary>Значение</summary>
		public new System.String Text
		{
			get
			{
				return this.tvMain.Text;
			}
			set
			{
				this.tvMain.Text = value;
			}
		}

		/// <summary>Установить размер шрифта</summary>
		/// <param name="unit">Единица измерения</param>
		public new void SetTextSize([global::Android.Runtime.GeneratedEnum] Android.Util.ComplexUnitType unit, System.Single size)
		{
			// Affects only the value text; the caption keeps its own size.
			this.tvMain.SetTextSize(unit, size);
		}

		/// <summary>Возможен ли клик по контейнеру</summary>
		public System.Boolean ClickableContainer
		{
			get
			{
				return this.container.Clickable;
			}
			set
			{
				// Sets Clickable on the inner container only; whether the Click event can fire
				// depends on that view accepting taps.
				this.container.Clickable = value;
            }
        }

		/// <summary>Иконка</summary>
		public new Android.Graphics.Drawables.Drawable Img
		{
			get
			{
				return this.ivIcon.Drawable;
			}
			set
			{
				if (this.ivIcon.Drawable != value)
				{
					this.ivIcon.SetImageDrawable(value);
				}
			}
		}

		/// <summary>Установить цвет иконки</summary>
		/// <param name="color">цвет</param>
		public void SetIconColor(Android.Graphics.Color color)
		{
			this.ivIcon.SetColorFilter(color, Android.Graphics.PorterDuff.Mode.SrcAtop);
		}

		/// <summary>Установить цвет иконки</summary>
		/// <param name="colorRes">Доступ к цвету ресурса</param>
		public void SetIconColor(int colorRes)
		{
			this.SetIconColor(this.Resources.GetColor(colorRes));
		}

		/// <summary>Установить цвет текста tvMain</summary>
		/// <param name="color">цвет</param>
		public void SetTextColor(Android.Graphics.Color color)
		{
			this.tvMain.SetTextColor(color);
		}

		/// <summary>Установить цвет текста tvMain</summary>
		/// <param name="colorRes">Доступ к цвету ресурса</param>
		public void SetTextColor(int colorRes)
		{
			this.SetTextColor(this.Resources.GetColor(colorRes));
		}

		/// <summary>Подчеркнут ли текст заголовка</summary>
		public System.Boolean TextUnderline
		{
			get
			{
				// Tests one bit: with flags UnderlineText and AntiAlias set, the mask leaves
				// UnderlineText and the result is true.
				return (this.tvMain.PaintFlags & Android.Graphics.PaintFlags.UnderlineText) == Android.Graphics.PaintFlags.UnderlineText;
			}
			set
			{
				// OR-ing in or masking out only UnderlineText keeps every other paint flag, such
				// as anti-aliasing, intact.
				if (value)
					this.tvMain.PaintFlags |= Android.Graphics.PaintFlags.UnderlineText;
				else
					this.tvMain.PaintFlags &= ~Android.Graphics.PaintFlags.UnderlineText;
			}
		}

		protected override void Dispose(Boolean disposing)
		{
			// Base disposal first, then each cached child wrapper is disposed and nulled behind a
			// null check.
			base.Dispose(disposing);

			if (disposing)
			{
				if (tvCaption != null)
				{
					tvCaption.Dispose();
					tvCaption = null;
				}
				if (tvMain != null)
				{
					tvMain.Dispose();
					tvMain = null;
				}
				if (ivIcon != null)
				{
					ivIcon.Dispose();
					ivIcon = null;
				}
				if (container != null)
				{
					container.Dispose();
					container = null;
				}
				if (divider != null)
				{
					divider.Dispose();
					divider = null;
				}
			}
		}
	}

	/// <summary>Текст с моей подстановкой шрифта</summary>
	[global::Android.Runtime.Register ("ru.calrerix.app.lk.MoneyTextView")]
	public class MoneyTextView : Android.Widget.TextView
	{
		/// <summary>
		/// Every constructor, including the JNI one, applies the cached Roboto font.
		/// </summary>
		public MoneyTextView(Android.Content.Context context) : base(context)
		{
			this.SetFont();
		}

		public MoneyTextView(Android.Content.Context context, Android.Util.IAttributeSet attrs) : base(context, attrs)
		{
			this.SetFont();
		}

		public MoneyTextView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			this.SetFont();
		}

		public MoneyTextView(Android.Content.Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			this.SetFont();
		}

		protected MoneyTextView(System.IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			this.SetFont();
		}
		
		void SetFont()
		{
			// If FontCache fails to load the file, it returns null and that null is assigned here.
			var typeface = FontCache.GetTypeface("Roboto-Regular.ttf", this.Context);
			this.Typeface = typeface;
		}
	}

	/*Шрифт For Android*/
	static class FontCache
	{
		/// <summary>
		/// Process-wide cache keyed by file name; entries are never removed and the dictionary has
		/// no locking.
		/// </summary>
		static Dictionary<string, Typeface> cache = new Dictionary<string, Typeface>();

		/// <summary>
		/// The first call for a name loads "fonts/" plus the name from the assets and caches it;
		/// later calls return the cached Typeface whatever context is passed. On failure it logs,
		/// returns null and caches nothing, so the next call tries again.
		/// </summary>
		public static Typeface GetTypeface(string name, Context context)
		{
			Typeface tf;
			if (!cache.TryGetValue(name, out tf))
			{
				try
				{
					tf = Typeface.CreateFromAsset(context.Assets, "fonts/" + name);
				}
				catch (Exception ex)
				{
					Log.Error(nameof(FontCache), ex);
					return null;
				}
				cache.Add(name, tf);
			}
			return tf;
		}
	}

	/// <summary>
	/// Lets a managed value travel where a Java.Lang.Object is required, such as a view tag or a
	/// collection of Java objects.
	/// </summary>
	public class JavaObjectWrapper<T> : Java.Lang.Object
	{
		public T Obj { get; set; }

		public JavaObjectWrapper(T obj)
		{
			this.Obj = obj;
		}
	}

	public static class ObjectTypeHelper
	{
		/// <summary>
		/// Reflects on the runtime type for a public property named "Instance"; it returns null
		/// when there is no such property or its value is not a T, and a null obj throws
		/// NullReferenceException.
		/// </summary>
		public static T Cast<T>(this Java.Lang.Object obj) where T : class
		{
			var propInfo = obj.GetType().GetProperty("Instance");
			return propInfo == null ? null : propInfo.GetValue(obj, null) as T;
		}
	}

	/// <summary>Loading Activity</summary>
	[Activity(Label = "@string/app_name",
		  MainLauncher = true,
		  Icon = "@mipmap/ic_launcher",
		  Theme = "@style/Theme.AppTheme.Loading",
		  NoHistory = true,
		  Name = "ru.calrerix.app.lk.LoadingActivity")]
	public class LoadingActivity : Activity
	{
		static readonly string LOG_TAG = "LoadingActivity";

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Counted as a first launch when registration data is not yet loaded in this process;
			// that flag also decides whether ServiceStarter runs below.
			var bIsFirstLaunching = !AppLk.RegistrationManager.IsLoaded;
			if (bIsFirstLaunching)
				AppLk.RegistrationManager.Load();

			if (!AppLk.AccountManager.IsLoaded)
				AppLk.AccountManager.Load();

			// Parameters forwarded from a launching intent, for example a notification; null when
			// absent.
			string param = this.Intent.GetStringExtra("LaunchParams");
			bool bPerformActivity = true;
			// The using block releases the managed intent wrapper once StartActivity has been
			// called.
			using (var intent = new Intent(this, typeof(GroStartActivity)))
			{
				// goto auth
				if (AppLk.AccountManager.CurrentAccount == null)
				{
					// ClearTop removes any activities above an existing GroStartActivity; flags
					// and launch parameters are added only when no account is current.
					intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
					// pass the notification's launch parameters on
					if (param != null)
					{
						intent.PutExtra("LaunchParams", param);
						bPerformActivity = true;
					}
				}

				// bPerformActivity starts true and is only ever set to true, so GroStartActivity
				// is started on every path.
				if (bPerformActivity)
					this.StartActivity(intent);
			}

			// стартуем сервис если первый запуск
			if (bIsFirstLaunching)
				ServiceStarter.StartOnLoading(this);

			// Together with NoHistory, finishing keeps the loading screen out of the back stack.
			this.Finish();
		}
	}

	/// <summary>Получение системной локали и форматирование</summary>
	public class LocaleImplementation : ILocale
	{
		private Java.Text.DecimalFormat _CurrencyFormat;
		private CultureInfo _CultureInfo;
		private Java.Text.NumberFormat _NumberFormat;
		private Java.Text.DateFormat _ShortDateFormat;
		private Java.Text.DateFormat _LongDateFormat;

		public LocaleImplementation()
		{
			// Uses ru-RU whatever the device locale is, and makes it the JVM default, which
			// changes Java formatting for the whole process.
			var locale = new Java.Util.Locale("ru", "RU");
			Java.Util.Locale.Default = locale;
			this._NumberFormat = Java.Text.NumberFormat.GetInstance(locale);
			this._CurrencyFormat = (Java.Text.DecimalFormat)Java.Text.NumberFormat.GetCurrencyInstance(locale);
			// The symbols are edited on a copy and assigned back, because changing the object
			// returned by the getter does not alter the format.
			var sym = this._CurrencyFormat.DecimalFormatSymbols.Clone() as Java.Text.DecimalFormatSymbols;
			sym.CurrencySymbol = "₽";
			this._CurrencyFormat.DecimalFormatSymbols = sym;
			// Forces two fraction digits, so 5 is formatted as 5 with two zeros after the decimal
			// comma, followed by the ruble sign.
			this._CurrencyFormat.MinimumFractionDigits = 2 ;
			
			this._CultureInfo = System.Globalization.CultureInfo.CreateSpecificCulture("ru");
			this._ShortDateFormat = Java.Text.DateFormat.GetDateInstance(Java.Text.DateFormat.Short, locale);
			this._LongDateFormat = Java.Text.DateFormat.GetDateInstance(Java.Text.DateFormat.Long, locale);
		}
		
		public string CurrencyFormat(float val)
		{
			// Zero skips the formatter, giving "0 ₽" without fraction digits; negative zero also
			// compares equal to 0 and takes this path.
			if (val == 0)
				return "0 " + this._CurrencyFormat.DecimalFormatSymbols.CurrencySymbol;
			return this._CurrencyFormat.Format(val);
		}

		public string NumberFormat(float val)
		{
			return this._NumberFormat.Format(val);
		}
		
		public string GetMonthYearText(System.DateTime dt)
		{
			return dt.ToString("MMMM, yyyy", this._CultureInfo);
		}
		
		public string CurrencySymbol
		{
			get
			{
				return this._CurrencyFormat.DecimalFormatSymbols.CurrencySymbol;
			}
		}

		public char DecimalSeparator
		{
			get
			{
				return this._CurrencyFormat.DecimalFormatSymbols.DecimalSeparator;
			}
		}

		public string ShortDateFormat(System.DateTime dt)
		{
			// Uses the Date(year, month, day) constructor, which counts years from 1900 and months
			// from 0, so month 3 becomes index 2; the time of day is dropped and local midnight is
			// used.
			return this._ShortDateFormat.Format(new Java.Util.Date(dt.Year - 1900, dt.Month - 1, dt.Day));
		}

		public string LongDateFormat(System.DateTime dt)
		{
			return this._LongDateFormat.Format(new Java.Util.Date(dt.Year - 1900, dt.Month - 1, dt.Day));
		}

		public string DateFormatWithDayOfWeek(DateTime dt)
		{
			// With a day next to it, "MMMM" gives the genitive month name in the Russian culture,
			// as used in phrases like "05 марта".
			return dt.ToString("dd MMMM, ddd", _CultureInfo);
		}
		
		public string[] GetMonths()
		{
			// Formats day 1 of each month with "MMMM" alone, which gives the nominative name in
			// the Russian culture; index 0 holds January.
			var months = new string[12];
			for (int i = 0; i < 12; ++i)
				months[i] = new System.DateTime(2000, i + 1, 1).ToString("MMMM", this._CultureInfo);
			return months;
		}

		public string GetVolumeUnit()
		{
			// Resolved through the application context, so it needs no activity.
			return Android.App.Application.Context.Resources.GetString(Resource.String.abc_cube_meter);
		}

		/// <summary>Имя месяца за который долг</summary>
		/// <param name="dt">mm.yyyy</param>
		public string GetOverDateString(DateTime dt)
		{
			// Builds "за ", the lower-cased month name, a space and the year as an unpadded
			// integer; the month is formatted with "MMMM" alone, so it is in its nominative form.
			var sb = new System.Text.StringBuilder("за ");
			sb.Append(dt.ToString("MMMM", this._CultureInfo).ToLower());
			sb.Append(" ");
			sb.Append(dt.Year);

			return sb.ToString();
		}
	}

	public class LogImplementation : ILog
	{
		public LogImplementation()
		{

		}

		public void Error(string tag, string msg)
		{
			Android.Util.Log.Error(tag, msg);
		}

		public void Error(string tag, string msg, Exception ex)
		{
			// Only the exception message is logged; the stack trace and inner exceptions are not
			// written.
			Android.Util.Log.Error(tag, msg + ". Exception: " + ex.Message);
		}

		public void Error(string tag, Exception ex)
		{
			// Logs just ex.Message under the tag, with no stack trace.
			Android.Util.Log.Error(tag, ex.Message);
		}

		public void Warn(string tag, string msg)
		{
			Android.Util.Log.Warn(tag, msg);
		}

		public void Debug(string tag, string msg)
		{
			Android.Util.Log.Debug(tag, msg);
		}

		public void Info(string tag, string msg)
		{
			Android.Util.Log.Info(tag, msg);
		}
	}
}
