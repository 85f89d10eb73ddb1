// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.App dialogs
// (Dialog, AlertDialog and its Builder, ProgressDialog, DatePickerDialog). A shown dialog is kept by
// AndroidStandIn.Host; its window holds real views (title, message or custom view, list, buttons) the device can tap.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidStandIn;

namespace Android.App
{
	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2,
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		bool _Cancelable = true;
		bool _Canceled;
		bool _Built;
		string _Title;
		string _Message;
		TextView _TitleView;
		TextView _MessageView;
		internal View ContentView;
		internal IListAdapter ListAdapter;
		internal EventHandler<DialogClickEventArgs> ListClick;
		/// <summary>Кнопки по DialogButtonType: текст и действие</summary>
		readonly SortedDictionary<int, (string Text, Action Click)> _Buttons = new SortedDictionary<int, (string, Action)>(Comparer<int>.Create((x, y) => y.CompareTo(x)));
		readonly Dictionary<int, Button> _ButtonViews = new Dictionary<int, Button>();
		public Dialog(Context context) : this(context, 0) { }

		/// <summary>
		/// The theme resource id is ignored in this stub. Android wraps the context in that theme
		/// for the dialog's views.
		/// </summary>
		public Dialog(Context context, int themeResId)
		{
			this.Context = context;
			this.Window = new Window(context);
		}

		public Context Context { get; }
		public Window Window { get; }
		public bool IsShowing { get; private set; }
		internal bool CanceledOnTouchOutside { get; private set; } = true;
		public event EventHandler CancelEvent;
		public event EventHandler DismissEvent;

		public void SetTitle(string title)
		{
			this._Title = title;
			if (this._TitleView != null)
			{
				this._TitleView.Text = title;
				this._TitleView.Visibility = title == null ? ViewStates.Gone : ViewStates.Visible;
			}
		}

		internal void SetAlertMessage(string message)
		{
			this._Message = message;
			if (this._MessageView != null)
				this._MessageView.Text = message;
		}

		internal void SetAlertButton(int which, string text, Action click) => this._Buttons[which] = (text, click);
		internal Button GetAlertButton(int which) => this._ButtonViews.TryGetValue(which, out var b) ? b : null;
		public void SetCancelable(bool flag) => this._Cancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel) => this.CanceledOnTouchOutside = cancel;
		public View FindViewById(int id) => this.Window.DecorView.FindViewById(id);
		public T FindViewById<T>(int id) where T : View => (T)this.FindViewById(id);
		/// <summary>
		/// In this stub, saving gives an empty Bundle and restoring does nothing. Android saves and
		/// restores whether the dialog was showing and its window's view hierarchy.
		/// </summary>
		public virtual Bundle OnSaveInstanceState() => new Bundle();
		public virtual void OnRestoreInstanceState(Bundle savedInstanceState) { }

		public void Show()
		{
			if (this.IsShowing)
				return;
			if (!this._Built)
				this.Build();
			this._Canceled = false;
			this.IsShowing = true;
			this.Window.Attach();
			Host.DialogShown(this);
		}

		/// <summary>Закрыть; DismissEvent - следующим сообщением цикла, как на Android</summary>
		public void Dismiss()
		{
			if (!this.IsShowing)
				return;
			this.IsShowing = false;
			this.Window.Detach();
			Host.DialogGone(this);
			UiLoop.Main.Post(() => this.DismissEvent?.Invoke(this, EventArgs.Empty));
		}

		/// <summary>Отменить: CancelEvent (сообщением цикла), затем Dismiss</summary>
		public void Cancel()
		{
			if (!this._Canceled)
			{
				this._Canceled = true;
				UiLoop.Main.Post(() => this.CancelEvent?.Invoke(this, EventArgs.Empty));
			}
			this.Dismiss();
		}

		/// <summary>Кнопка "назад" при открытом диалоге</summary>
		internal void OnBack()
		{
			if (this._Cancelable)
				this.Cancel();
		}

		/// <summary>Окно диалога: заголовок (android:id/alertTitle), текст, своё view, список, кнопки button1..3</summary>
		void Build()
		{
			this._Built = true;
			var panel = new LinearLayout(this.Context);
			this._TitleView = new TextView(this.Context) { Id = ResourceTable.IdOf("id", "android:alertTitle") };
			panel.AddView(this._TitleView);
			this.SetTitle(this._Title);
			if (this._Message != null)
			{
				this._MessageView = new TextView(this.Context) { Id = ResourceTable.IdOf("id", "android:message"), Text = this._Message };
				panel.AddView(this._MessageView);
			}
			if (this.ContentView != null)
				panel.AddView(this.ContentView);
			if (this.ListAdapter != null)
			{
				var list = new ListView(this.Context) { Id = ResourceTable.IdOf("id", "android:select_dialog_listview") };
				list.Adapter = this.ListAdapter;
				list.ItemClick += (s, e) =>
				{
					this.ListClick?.Invoke(this, new DialogClickEventArgs(e.Position));
					this.Dismiss();
				};
				panel.AddView(list);
			}
			foreach (var button in this._Buttons)
			{
				var b = new Button(this.Context) { Id = ResourceTable.IdOf("id", "android:button" + -button.Key), Text = button.Value.Text };
				var click = button.Value.Click;
				b.Click += (s, e) =>
				{
					click();
					this.Dismiss();
				};
				this._ButtonViews[button.Key] = b;
				panel.AddView(b);
			}
			this.Window.ContentParent.AddView(panel);
		}
	}

	public class AlertDialog : Dialog, IDialogInterface
	{
		protected AlertDialog(Context context, int themeResId) : base(context, themeResId) { }
		public void SetView(View view) => this.ContentView = view;
		public void SetMessage(string message) => this.SetAlertMessage(message);

		public void SetButton(int whichButton, string text, IDialogInterfaceOnClickListener listener) =>
			this.SetAlertButton(whichButton, text, () => listener.OnClick(this, whichButton));

		public Button GetButton(int whichButton) => this.GetAlertButton(whichButton);

		public class Builder : Java.Lang.Object
		{
			readonly AlertDialog _Dialog;
			public Builder(Context context, int themeResId) { this._Dialog = new AlertDialog(context, themeResId); }
			public Builder SetTitle(string title) { this._Dialog.SetTitle(title); return this; }

			public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler)
			{
				this._Dialog.SetAlertButton((int)DialogButtonType.Negative, this._Dialog.Context.GetString(textId),
					() => handler?.Invoke(this._Dialog, new DialogClickEventArgs((int)DialogButtonType.Negative)));
				return this;
			}

			public Builder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) { this._Dialog.ListAdapter = adapter; this._Dialog.ListClick = handler; return this; }
			public AlertDialog Create() => this._Dialog;

			public AlertDialog Show()
			{
				this._Dialog.Show();
				return this._Dialog;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context, int theme) : base(context, theme)
		{
			this.ContentView = new ProgressBar(context);
		}

		/// <summary>
		/// Indeterminate and the indeterminate drawable are only stored here and never reach the
		/// ProgressBar. Android applies both to the dialog's progress bar.
		/// </summary>
		public bool Indeterminate { get; set; }
		public void SetIndeterminateDrawable(Android.Graphics.Drawables.Drawable d) => this.IndeterminateDrawable = d;
		internal Android.Graphics.Drawables.Drawable IndeterminateDrawable { get; private set; }
	}

	/// <summary>Выбор даты: DatePicker в окне, "ОК" отдаёт выбранную дату обработчику</summary>
	public class DatePickerDialog : AlertDialog
	{
		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth) { this.Date = new DateTime(year, monthOfYear + 1, dayOfMonth); }
			public DateTime Date { get; }
		}

		readonly DatePicker _Picker;

		public DatePickerDialog(Context context, int theme, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
			: base(context, theme)
		{
			this._Picker = new DatePicker(context);
			this._Picker.UpdateDate(year, monthOfYear, dayOfMonth);
			this.SetView(this._Picker);
			this.SetAlertButton((int)DialogButtonType.Positive, context.GetString(Android.Resource.String.Ok),
				() => callBack?.Invoke(this, new DateSetEventArgs(this._Picker.Year, this._Picker.Month, this._Picker.DayOfMonth)));
			this.SetAlertButton((int)DialogButtonType.Negative, context.GetString(Android.Resource.String.Cancel), this.Cancel);
		}
	}
}
