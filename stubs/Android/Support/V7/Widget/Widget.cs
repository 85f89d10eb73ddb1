// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the widgets of
// Android.Support.V7.Widget — Toolbar, RecyclerView (a row bound for every item), the AppCompat widgets.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.Support.V7.Widget
{
	/// <summary>A bar: the navigation button (when NavigationIcon is set), the title, then its other children.</summary>
	public class Toolbar : ViewGroup
	{
		readonly TextView title;
		ImageButton navigation;
		Drawable navigationIcon;
		public Toolbar(Context context) : this(context, null) { }

		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			this.title = new TextView(context);
			this.title.SetTextSize(ComplexUnitType.Sp, 20);
			AddView(this.title);
			if ((attrs as XmlAttributes)?.Get("title", false) is string t)
				this.Title = ResourceTable.ResolveString(t);
		}

		string titleText;

		/// <summary>The title (null until set, as in Android).</summary>
		public string Title
		{
			get => this.titleText;
			set => this.title.Text = this.titleText = value;
		}

		public int ContentInsetLeft => (int)(16 * WindowManager.Density);
		public class NavigationClickEventArgs : EventArgs { }
		public event EventHandler<NavigationClickEventArgs> NavigationClick;

		public Drawable NavigationIcon
		{
			get => this.navigationIcon;
			set
			{
				this.navigationIcon = value;
				if (value != null && this.navigation == null)
				{
					this.navigation = new ImageButton(this.Context);
					this.navigation.Click += (s, e) => this.NavigationClick?.Invoke(this, new NavigationClickEventArgs());
					AddView(this.navigation, 0);
				}
				else if (value == null && this.navigation != null)
				{
					RemoveView(this.navigation);
					this.navigation = null;
				}
				this.navigation?.SetImageDrawable(value);
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			int h = ResolveSize((int)(56 * WindowManager.Density), heightMeasureSpec);
			int hs = MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.AtMost);
			foreach (var c in this.Shown)
				c.Measure(c == this.navigation ? MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.Exactly) : GetChildMeasureSpec(widthMeasureSpec, 0, c.lp.Width),
					c == this.navigation ? MeasureSpec.MakeMeasureSpec(h, MeasureSpecMode.Exactly) : GetChildMeasureSpec(hs, 0, c.lp.Height));
			SetMeasuredDimension(ResolveSize(WindowManager.Width, widthMeasureSpec), h);
		}

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			int x = this.navigation == null ? this.ContentInsetLeft : 0;
			foreach (var c in this.Shown)
			{
				int y = (this.Height - c.MeasuredHeight) / 2;
				c.Layout(x, y, x + c.MeasuredWidth, y + c.MeasuredHeight);
				x += c.MeasuredWidth + (c == this.navigation ? (int)(16 * WindowManager.Density) : 0);
			}
		}
	}

	/// <summary>Binds a view holder for every item (as children, in item order) on the next loop turn after the
	/// adapter is set or notifies a change; "visible" items are those inside the list's height at its scroll offset.</summary>
	public class RecyclerView : ViewGroup
	{
		readonly List<ViewHolder> holders = new List<ViewHolder>();
		Adapter adapter;
		LayoutManager layout;
		bool bindPosted;
		public RecyclerView(Context context) : base(context) { }
		public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) { this.ItemView = itemView; }

			public View ItemView { get; }
			public int AdapterPosition { get; internal set; } = -1;
			public int ItemViewType { get; internal set; }
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal RecyclerView view;
			public abstract int ItemCount { get; }
			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
			public abstract void OnBindViewHolder(ViewHolder holder, int position);
			public virtual int GetItemViewType(int position) => 0;
			public virtual long GetItemId(int position) => -1;
			public void NotifyDataSetChanged() => this.view?.ScheduleBind();
			/// <summary>
			/// Any notification schedules a rebind of every item, whatever position it names. The
			/// library updates only the named item or range and animates the change.
			/// </summary>
			public void NotifyItemChanged(int position) => this.view?.ScheduleBind();
			public void NotifyItemInserted(int position) => this.view?.ScheduleBind();
			public void NotifyItemRemoved(int position) => this.view?.ScheduleBind();
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
			internal RecyclerView view;
		}

		public abstract class ItemAnimator : Java.Lang.Object { }

		public void SetAdapter(Adapter adapter)
		{
			if (this.adapter != null)
				this.adapter.view = null;
			this.adapter = adapter;
			if (adapter != null)
				adapter.view = this;
			ScheduleBind();
		}

		public void SetLayoutManager(LayoutManager layout)
		{
			this.layout = layout;
			// A null layout manager throws here. The library accepts null.
			layout.view = this;
			RequestLayout();
		}

		public ItemAnimator GetItemAnimator() => this.itemAnimator;
		ItemAnimator itemAnimator;
		public void SetItemAnimator(ItemAnimator animator) => this.itemAnimator = animator;
		public void ScrollToPosition(int position) => (this.layout as LinearLayoutManager)?.ScrollToPositionWithOffset(position, 0);

		internal void ScheduleBind()
		{
			if (this.bindPosted)
				return;
			this.bindPosted = true;
			UiLoop.Main.Post(Bind);
		}

		void Bind()
		{
			this.bindPosted = false;
			var old = this.holders.ToList();
			RemoveAllViews();
			this.holders.Clear();
			int n = this.adapter?.ItemCount ?? 0;
			for (int i = 0; i < n; i++)
			{
				int type = this.adapter.GetItemViewType(i);
				var h = old.FirstOrDefault(o => o.ItemViewType == type);
				if (h != null)
					old.Remove(h);
				else
				{
					h = this.adapter.OnCreateViewHolder(this, type);
					h.ItemViewType = type;
				}
				h.AdapterPosition = i;
				this.holders.Add(h);
				AddView(h.ItemView, h.ItemView.LayoutParameters ?? NewLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent));
			}
			foreach (var h in old)
				h.AdapterPosition = -1;
			for (int i = 0; i < this.holders.Count; i++)
				this.adapter.OnBindViewHolder(this.holders[i], i);
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => MeasureColumn(widthMeasureSpec, heightMeasureSpec);

		protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
		{
			LayoutColumn();
			(this.layout as LinearLayoutManager)?.Laid();
		}

		internal int ContentHeight => this.ChildCount == 0 ? 0 : GetChildAt(this.ChildCount - 1).Bottom + this.PaddingBottom;
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		int scrollY;
		int? pending;
		int pendingOffset;
		public LinearLayoutManager(Context context) { }

		/// <summary>The list shows its end first (scrolled to the bottom).</summary>
		public bool StackFromEnd { get; set; }

		public void ScrollToPositionWithOffset(int position, int offset)
		{
			this.pending = position;
			this.pendingOffset = offset;
			this.view?.RequestLayout();
			if (this.view?.Height > 0)
				Laid();
		}

		internal void Laid()
		{
			var v = this.view;
			int max = Math.Max(0, v.ContentHeight - v.Height);
			if (this.pending is int p && v.GetChildAt(p) is View c)
			{
				this.scrollY = c.Top - this.pendingOffset;
				this.pending = null;
			}
			else if (this.pending == null && this.StackFromEnd)
				this.scrollY = max;
			this.scrollY = Math.Max(0, Math.Min(max, this.scrollY));
		}

		public int FindFirstVisibleItemPosition()
		{
			for (int i = 0; i < this.view.ChildCount; i++)
				if (this.view.GetChildAt(i).Bottom > this.scrollY || this.view.Height == 0)
					return i;
			return -1;
		}

		public int FindLastVisibleItemPosition()
		{
			for (int i = this.view.ChildCount - 1; i >= 0; i--)
				if (this.view.GetChildAt(i).Top < this.scrollY + this.view.Height || this.view.Height == 0)
					return i;
			return -1;
		}
	}

	/// <summary>
	/// Runs no animations, unlike the library's DefaultItemAnimator, which animates additions,
	/// removals, moves and changes.
	/// </summary>
	public class DefaultItemAnimator : RecyclerView.ItemAnimator { }

	public class AppCompatImageView : ImageView
	{
		public AppCompatImageView(Context context) : base(context) { }
		public AppCompatImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class AppCompatSpinner : Spinner
	{
		public AppCompatSpinner(Context context) : base(context) { }
		public AppCompatSpinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class SwitchCompat : CompoundButton
	{
		public SwitchCompat(Context context) : base(context) { }
		public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}
