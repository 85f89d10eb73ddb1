/*
 * Static helpers for progress, list and message dialogs, toasts, snackbars with an OK action,
 * hiding the soft keyboard, a tablet check, and opening the dialer or a browser. The only shared
 * state is lastToast, through which both ShowToast overloads cancel the previous toast before
 * showing a new one, so quick repeated calls replace the message rather than queue it. The dialog
 * helpers return the shown dialog so callers can keep it and close it later.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Content.Res;
using FenreLio;
using AlertDialog = Android.App.AlertDialog;
using Color = Android.Graphics.Color;
using Uri = Android.Net.Uri;

namespace FenreLio.Droid {

	static class UiHelper {

		/// <summary>
		/// Last toast shown by ShowToast, kept so the next call can cancel it.
		/// </summary>
		static Toast lastToast = null;

		/// <summary>
		/// The dialog cannot be closed by the back key or an outside tap, so callers must close it
		/// through HideProgressDialog. The spinning drawable is applied after Show.
		/// </summary>
		public static ProgressDialog ShowProgressDialog(Context context, string message = "Выполнение") {
			var progress = new ProgressDialog(context, Resource.Style.SimpleProgressDialog);
			progress.SetCancelable(false);
			progress.SetCanceledOnTouchOutside(false);
			progress.Indeterminate = true;
			progress.SetMessage(message);
			progress.Show();

			var drawable = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.Rotating_ProgressBar, null);
			progress.SetIndeterminateDrawable(drawable);

			return progress;
		}

		/// <summary>
		/// Resolves the string resource and delegates to the string overload.
		/// </summary>
		public static ProgressDialog ShowProgressDialog(Context context, int messageRes) {
			var message = context.Resources.GetString(messageRes);
			return ShowProgressDialog(context, message);
		}

		/// <summary>Закрывает окно ожидания; возвращает null для поля, где оно хранилось</summary>
		public static ProgressDialog HideProgressDialog(ProgressDialog progress) {
			// A null argument is allowed and only yields null.
			if (progress != null) {
				progress.Cancel();
				progress.Dispose();
			}
			return null;
		}

		public static AlertDialog ShowListDialog(Context context, List<string> list, string title,
												 Action<int> selectCb, Action cancelCb) {
			AlertDialog dialog = null;
			var style = 0;
			// Below API 21 a custom theme is used; otherwise style 0 lets the builder use the
			// default alert dialog theme of the context.
			if ((int)Build.VERSION.SdkInt < 21) {
				style = Resource.Style.SimpleAlertDialogTheme;
			}
			var alertDialogBuilder = new AlertDialog.Builder(context, style);
			alertDialogBuilder.SetTitle(title);
			var arrayAdapter = new ArrayAdapter<string>(context, Android.Resource.Layout.SimpleSelectableListItem);
			arrayAdapter.AddAll(list);
			alertDialogBuilder.SetNegativeButton(Resource.String.Cancel, (s, e) => {
				cancelCb();
				dialog = null;
			});
			// w.Which is the tapped row's position, which matches the index in the list argument.
			alertDialogBuilder.SetAdapter(arrayAdapter, (d, w) => {
				selectCb(w.Which);
				dialog = null;
			});

			// The buttons exist only after Show, so the color and title lookups below must come
			// after this call.
			dialog = alertDialogBuilder.Show();

			var color = context.Resources.GetColor(Resource.Color.colorAlertTextButton);
			var button = (TextView)dialog.GetButton((int)DialogButtonType.Negative);
			button?.SetTextColor(color);

			// The title view has no id in the app's Resource class, so its framework id is
			// resolved by name at runtime.
			var textViewId = context.Resources.GetIdentifier("alertTitle", "id", "android");
			var subject = dialog.FindViewById<TextView>(textViewId);
			subject.Gravity = GravityFlags.Center;
			subject?.SetTextColor(color);

			// Closing by the back key or an outside tap also reports cancelCb.
			dialog.CancelEvent += (s, e) => {
				cancelCb();
				dialog = null;
			};
			return dialog;
		}

		public static Android.Support.V7.App.AlertDialog ShowMessageDialog(Context context, string title, string message) {
			Android.Support.V7.App.AlertDialog aboutDialog = null;
			var aboutDialogBuilder = new Android.Support.V7.App.AlertDialog.Builder(context, Resource.Style.SimpleProgressDialog);
			aboutDialogBuilder.SetTitle(title);
			var view = LayoutInflater.From(context).Inflate(Resource.Layout.dialog_about, null);
			var contentTextView = view.FindViewById<TextView>(Resource.Id.textViewAbout);
			contentTextView.Text = message;
			aboutDialogBuilder.SetView(view);
			// The lambda reads aboutDialog only when OK is tapped, by which point Create has
			// assigned it.
			aboutDialogBuilder.SetPositiveButton(Resource.String.OK, (s, e) => {
				aboutDialog.Cancel();
			});
			aboutDialog = aboutDialogBuilder.Create();
			aboutDialog.Show();
			return aboutDialog;
		}

		public static void ShowToast(int resMessage, ToastLength lentgh =  ToastLength.Short) {
			if (lastToast != null) {
				lastToast.Cancel();
				lastToast = null;
			}
			// The application context lets the toast be shown without holding on to any activity.
			lastToast =  Toast.MakeText(App.Current.ApplicationContext, resMessage, lentgh);
			lastToast.Show();
		}

		public static void ShowToast(string message) {
			if (lastToast != null) {
				lastToast.Cancel();
				lastToast = null;
			}
			lastToast = Toast.MakeText(App.Current.ApplicationContext, message, ToastLength.Short);
			lastToast.Show();
		}

		public static void ShowOkSnackbar(View parentLayout, int resMessage) {
			// The OK action has an empty handler; tapping it only dismisses the snackbar.
			var snackbar = Snackbar.Make(parentLayout, resMessage ,Snackbar.LengthLong)
				.SetAction(Resource.String.ok, (view)=> {});
			snackbar.SetActionTextColor(parentLayout.Context.Resources.GetColor(Resource.Color.colorAlertTextButton));
			snackbar.Show();
		}

		public static void ShowOkSnackbar(View parentLayout, string message) {
			var snackbar = Snackbar.Make(parentLayout, message, Snackbar.LengthLong)
				.SetAction(Resource.String.ok, (view) => { });
			snackbar.SetActionTextColor(parentLayout.Context.Resources.GetColor(Resource.Color.colorAlertTextButton));
			snackbar.Show();
		}

		public static void HideKeyboard(Activity activity) {
			View view = activity.CurrentFocus;
			// With no focused view there is no window token to use, and nothing is done.
			if (view != null) {
				var imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(view.WindowToken, 0);
			}
		}

		public static bool IsTablet(Context context) {
			// The size bits are masked out of ScreenLayout; large and extra-large screens count as
			// tablets, normal and small do not.
			return (context.Resources.Configuration.ScreenLayout
					& ScreenLayout.SizeMask) >= ScreenLayout.SizeLarge;
		}

		public static void OpenDialer(Context context, string phone) {
			// ActionDial opens the dialer with the number filled in and does not place the call.
			Intent intent = new Intent(Intent.ActionDial);
			intent.SetData(Android.Net.Uri.Parse("tel:" + phone));
			context.StartActivity(intent);
		}

        public static void OpenBrowser(Context context, View parentLayout, string url) {
            try {
                Intent intent = new Intent(Intent.ActionView, Uri.Parse(url));
                context.StartActivity(intent);
            } catch (ActivityNotFoundException ex) {
                ShowOkSnackbar(parentLayout, Resource.String.Error_FailedToOpenInBrowser);
                Log.Error("UiHelper", ex);
            }
        }
	}
}
