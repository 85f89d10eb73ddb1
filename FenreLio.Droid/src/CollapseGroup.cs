/*
 * Vertical LinearLayout whose first child is a caption TextView created in Init. Clicking the
 * caption flips IsExpanded, which shows or hides every other child and raises Expanded only when
 * the group opens. The caption can also be set in XML through the caption attribute of the
 * CustomAttributes styleable.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
	/// <summary>Группа полей с заголовком: нажатие на заголовок сворачивает и разворачивает группу</summary>
	[Register("ru.calrerix.app.lk.CollapseGroup")]
	public class CollapseGroup : LinearLayout
	{
		private TextView tvCaption;

		private bool _IsExpanded = true;

		/// <summary>Группа развёрнута пользователем</summary>
		public event Action<CollapseGroup> Expanded;

		public CollapseGroup(Context context) : base(context)
		{
			this.Init();
		}

		public CollapseGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.Init();
			this.SetAttrs(context, attrs);
		}

		public CollapseGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			this.Init();
			this.SetAttrs(context, attrs);
		}

		public CollapseGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
		{
			this.Init();
			this.SetAttrs(context, attrs);
		}

		/// <summary>
		/// Wraps an existing Java object; Init does not run here, so this constructor creates no
		/// caption view.
		/// </summary>
		protected CollapseGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		private void Init()
		{
			this.Orientation = Orientation.Vertical;

			this.tvCaption = new TextView(this.Context);
			int padding = (int)Convert.DpToPx(16);
			// 16 dp on three sides and half of that below, converted to pixels for the current
			// screen.
			this.tvCaption.SetPadding(padding, padding, padding, padding / 2);
			this.tvCaption.SetTextSize(ComplexUnitType.Sp, 16);
			this.tvCaption.Click += this.Caption_Click;
			this.AddView(this.tvCaption);
		}

		private void SetAttrs(Context context, IAttributeSet attrs)
		{
			// Only the caption attribute is read; other indexes in the array are skipped.
			using (var attrArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomAttributes))
			{
				for (int i = 0; i < attrArray.IndexCount; ++i)
				{
					int attr = attrArray.GetIndex(i);
					if (attr == Resource.Styleable.CustomAttributes_caption)
						this.Caption = attrArray.GetString(attr);
				}
				attrArray.Recycle();
			}
		}

		private void Caption_Click(object sender, EventArgs e)
		{
			this.IsExpanded = !this._IsExpanded;
		}

		/// <summary>Заголовок группы</summary>
		public string Caption
		{
			get { return this.tvCaption.Text; }
			set { this.tvCaption.Text = value; }
		}

		/// <summary>Развёрнута ли группа (поля под заголовком видны)</summary>
		public bool IsExpanded
		{
			get { return this._IsExpanded; }
			set
			{
				// An unchanged value means no loop and no Expanded event.
				if (this._IsExpanded == value)
					return;
				this._IsExpanded = value;
				// Children added after a collapse keep their own visibility until the next toggle.
				for (int i = 0; i < this.ChildCount; ++i)
				{
					var child = this.GetChildAt(i);
					if (child != this.tvCaption)
						child.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
				}
				if (value)
					this.Expanded?.Invoke(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// The click handler is detached before the caption view is disposed. The field is then
			// cleared, so a second Dispose skips this block.
			if (disposing && this.tvCaption != null)
			{
				this.tvCaption.Click -= this.Caption_Click;
				this.tvCaption.Dispose();
				this.tvCaption = null;
			}
		}
	}
}
