// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): adapters and the
// adapter views of Android.Widget — every item gets a real row view (no scrolling window), rebuilt on change.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidStandIn;

namespace Android.Widget
{
	public interface IAdapter : IJavaObject
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
		int GetItemViewType(int position);
		int ViewTypeCount { get; }
	}

	public interface IListAdapter : IAdapter { }

	public interface ISpinnerAdapter : IAdapter
	{
		View GetDropDownView(int position, View convertView, ViewGroup parent);
	}

	public interface IFilterable : IJavaObject
	{
		Filter Filter { get; }
	}

	/// <summary>An item handed out as a Java object (Spinner.SelectedItem): its ToString is the item's.</summary>
	sealed class JavaItem : Java.Lang.Object
	{
		readonly object value;

		JavaItem(object value)
		{
			this.value = value;
		}

		internal static Java.Lang.Object Of(object value) => value as Java.Lang.Object ?? (value == null ? null : new JavaItem(value));
		public override string ToString() => this.value.ToString();
	}

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		/// <summary>
		/// Raised synchronously from NotifyDataSetChanged, so an adapter view that subscribed in
		/// SetAdapter rebuilds its rows at once, inside Add, AddAll or Clear. Android only marks
		/// the view for a new layout and calls GetView later.
		/// </summary>
		internal event Action Changed;
		public abstract int Count { get; }
		public Java.Lang.Object GetItem(int position) => ItemObject(position);
		internal abstract Java.Lang.Object ItemObject(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
		public virtual int GetItemViewType(int position) => 0;
		public virtual int ViewTypeCount => 1;

		/// <summary>The adapter views showing this adapter rebuild their rows.</summary>
		public void NotifyDataSetChanged() => this.Changed?.Invoke();
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		protected BaseAdapter() { }
		public abstract T this[int position] { get; }
		internal override Java.Lang.Object ItemObject(int position) => JavaItem.Of(this[position]);
	}

	/// <summary>Items shown as TextViews (the layout's root, or its TextView); changes notify at once.</summary>
	public class ArrayAdapter<T> : BaseAdapter
	{
		readonly List<T> items = new List<T>();
		readonly Context context;
		readonly int resource;
		int dropDownResource;

		public ArrayAdapter(Context context, int textViewResourceId)
		{
			this.context = context;
			this.resource = this.dropDownResource = textViewResourceId;
		}

		public override int Count => this.items.Count;
		public new T GetItem(int position) => this.items[position];
		internal override Java.Lang.Object ItemObject(int position) => JavaItem.Of(this.items[position]);
		public override long GetItemId(int position) => position;

		public void Add(T item)
		{
			this.items.Add(item);
			NotifyDataSetChanged();
		}

		public void AddAll(ICollection<T> collection)
		{
			this.items.AddRange(collection);
			NotifyDataSetChanged();
		}

		public void Clear()
		{
			this.items.Clear();
			NotifyDataSetChanged();
		}

		public void SetDropDownViewResource(int resource) => this.dropDownResource = resource;
		public override View GetView(int position, View convertView, ViewGroup parent) => Bind(this.resource, position, convertView, parent);
		public override View GetDropDownView(int position, View convertView, ViewGroup parent) => Bind(this.dropDownResource, position, convertView, parent);

		View Bind(int resource, int position, View convertView, ViewGroup parent)
		{
			var view = convertView;
			// A resource whose name starts with android:, or for which NameOf gives null, becomes
			// a bare TextView here instead of the framework layout Android would inflate.
			if (view == null)
				view = ResourceTable.NameOf(resource)?.StartsWith("android:") != false ? new TextView(this.context) : LayoutInflater.From(this.context).Inflate(resource, parent, false);
			// A root that is not a TextView is searched depth-first for its first TextView, and
			// with none at all First throws InvalidOperationException. Android's ArrayAdapter,
			// given only a resource id, throws IllegalStateException unless the root itself is a
			// TextView.
			var tv = view as TextView ?? Descendants(view).OfType<TextView>().First();
			tv.Text = this.items[position]?.ToString();
			return view;
		}

		static IEnumerable<View> Descendants(View v)
		{
			if (v is ViewGroup g)
				for (int i = 0; i < g.ChildCount; i++)
					foreach (var d in Descendants(g.GetChildAt(i)).Prepend(g.GetChildAt(i)))
						yield return d;
		}
	}

	/// <summary>Filters on a worker thread, then publishes the results on the UI thread.</summary>
	public abstract class Filter : Java.Lang.Object
	{
		int generation;
		protected Filter() { }

		public interface IFilterListener : IJavaObject
		{
			void OnFilterComplete(int count);
		}

		public class FilterResults : Java.Lang.Object
		{
			public int Count { get; set; }
			public Java.Lang.Object Values { get; set; }
		}

		protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);
		protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

		/// <summary>Filter.filter(constraint, listener): only the last request publishes.</summary>
		public void InvokeFilter(Java.Lang.ICharSequence constraint, IFilterListener listener)
		{
			int run = Interlocked.Increment(ref this.generation);
			var ctx = SynchronizationContext.Current;
			ctx?.OperationStarted();
			Task.Run(() => PerformFiltering(constraint)).ContinueWith(t => UiLoop.Main.Post(() =>
			{
				ctx?.OperationCompleted();
				if (run != this.generation)
					return;
				// An exception from PerformFiltering resurfaces here on the UI loop, wrapped in an
				// AggregateException by Result. Android's Filter catches it, logs it and publishes
				// empty results instead.
				var r = t.Result;
				PublishResults(constraint, r);
				listener?.OnFilterComplete(r?.Count ?? 0);
			}));
		}
	}

	/// <summary>Shows an adapter; rows are rebuilt when it is set and whenever it notifies a change.</summary>
	public abstract class AdapterView : ViewGroup
	{
		internal IAdapter adapter;
		public AdapterView(Context context) : base(context) { }
		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
			{
				this.Parent = parent;
				this.View = view;
				this.Position = position;
				this.Id = id;
			}

			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}

		public class ItemSelectedEventArgs : ItemClickEventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;
		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public int Count => this.adapter?.Count ?? 0;
		public Java.Lang.Object GetItemAtPosition(int position) => position >= 0 && position < this.Count ? this.adapter.GetItem(position) : null;
		public long GetItemIdAtPosition(int position) => position >= 0 && position < this.Count ? this.adapter.GetItemId(position) : long.MinValue;
		public int SelectedItemPosition { get; internal set; } = -1;
		public Java.Lang.Object SelectedItem => GetItemAtPosition(this.SelectedItemPosition);

		public bool PerformItemClick(View view, int position, long id)
		{
			if (this.ItemClick == null)
				return false;
			this.ItemClick(this, new ItemClickEventArgs(this, view, position, id));
			return true;
		}

		internal void RaiseItemSelected(int position) => this.ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, this.adapter.GetItemId(position)));

		internal void SetAdapter(IAdapter value)
		{
			if (this.adapter is BaseAdapter old)
				old.Changed -= Populate;
			this.adapter = value;
			if (value is BaseAdapter b)
				b.Changed += Populate;
			Populate();
		}

		internal abstract void Populate();
	}

	public class ListView : AdapterView
	{
		readonly List<int> rowTypes = new List<int>();
		int downRow = -1;
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter { get => (IListAdapter)this.adapter; set => SetAdapter(value); }

		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => NewLayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

		/// <summary>One row per item; old rows are handed back to the adapter as convertView by view type.</summary>
		internal override void Populate()
		{
			var old = Enumerable.Range(0, this.ChildCount).Select(i => (View: GetChildAt(i), Type: this.rowTypes[i])).ToList();
			RemoveAllViews();
			this.rowTypes.Clear();
			for (int i = 0; i < this.Count; i++)
			{
				int type = this.adapter.GetItemViewType(i);
				int k = old.FindIndex(o => o.Type == type);
				View convert = null;
				if (k >= 0)
				{
					convert = old[k].View;
					old.RemoveAt(k);
				}
				var row = this.adapter.GetView(i, convert, this);
				this.rowTypes.Add(type);
				AddView(row);
			}
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) => MeasureColumn(widthMeasureSpec, heightMeasureSpec);
		protected override void OnLayout(bool changed, int left, int top, int right, int bottom) => LayoutColumn();

		int RowAt(float y)
		{
			for (int i = 0; i < this.ChildCount; i++)
				if (y >= GetChildAt(i).Top && y < GetChildAt(i).Bottom)
					return i;
			return -1;
		}

		/// <summary>A tap on a row that does not take the touch itself is an item click.</summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
				this.downRow = this.Enabled ? RowAt(e.GetY()) : -1;
			else if (e.Action == MotionEventActions.Up && this.downRow >= 0 && RowAt(e.GetY()) == this.downRow)
			{
				PerformItemClick(GetChildAt(this.downRow), this.downRow, this.adapter.GetItemId(this.downRow));
				this.downRow = -1;
				return true;
			}
			return this.downRow >= 0;
		}
	}

	/// <summary>Shows the selected item; selecting one (and the first item set) raises ItemSelected on the next loop turn.</summary>
	public class Spinner : AdapterView
	{
		int notified = -1;
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ISpinnerAdapter Adapter { get => (ISpinnerAdapter)this.adapter; set => SetAdapter(value); }

		public void SetSelection(int position) => SetSelection(position, false);

		public void SetSelection(int position, bool animate)
		{
			if (position < 0 || position >= this.Count)
				return;
			this.SelectedItemPosition = position;
			Populate();
		}

		/// <summary>
		/// Only the selected item's view is built and no drop-down list is ever opened. So this
		/// Spinner never calls the adapter's GetDropDownView, which Android's Spinner uses when it
		/// shows its popup.
		/// </summary>
		internal override void Populate()
		{
			RemoveAllViews();
			if (this.Count == 0)
			{
				this.SelectedItemPosition = this.notified = -1;
				return;
			}
			if (this.SelectedItemPosition < 0 || this.SelectedItemPosition >= this.Count)
				this.SelectedItemPosition = 0;
			AddView(this.adapter.GetView(this.SelectedItemPosition, null, this));
			UiLoop.Main.Post(() =>
			{
				if (this.SelectedItemPosition >= 0 && this.SelectedItemPosition != this.notified)
				{
					this.notified = this.SelectedItemPosition;
					RaiseItemSelected(this.notified);
				}
			});
		}
	}
}
