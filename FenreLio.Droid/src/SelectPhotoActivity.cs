/*
 * Lets the user pick a miniature from a photo whose Uri arrives in the intent extras, rotate it in
 * 90-degree steps and save it as the main account's picture. OnCreate binds the views and passes
 * the Uri to the SelectMiniatureView. Button handlers live only between OnResume and OnPause.
 * Saving writes a PNG under a new timestamped name, points the account at it and then deletes the
 * previous file. The activity closes whether or not saving succeeded.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace FenreLio.Droid
{
	/// <summary>
	/// Фото профиля: выбор круглой миниатюры из снимка (поворот, сохранение)
	/// </summary>
	[Activity(Label = "@string/AddAvatar", MainLauncher = false)]
	public class SelectPhotoActivity : Android.Support.V7.App.AppCompatActivity
	{
		SelectMiniatureView selectMiniatureView;
		Button btRotate;
		Button btSave;
		readonly string LOG_TAG = nameof(SelectPhotoActivity);

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.select_photo_activity);
			var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
			SetSupportActionBar(toolbar);
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			selectMiniatureView = FindViewById<SelectMiniatureView>(Resource.Id.selectMiniatureView);
			btRotate = FindViewById<Button>(Resource.Id.btRotate);
			btSave = FindViewById<Button>(Resource.Id.btSave);

			// The activity must be started with extras holding the photo Uri under
			// BundleFields.Uri; Extras is read without a null check.
			var uri = Intent.Extras.GetParcelable(BundleFields.Uri) as Android.Net.Uri;
			selectMiniatureView.SetPhoto(uri);
		}

		protected override void OnResume()
		{
			base.OnResume();
			// Subscribing here and unsubscribing in OnPause keeps exactly one handler per button
			// across repeated pause/resume cycles.
			btRotate.Click += BtRotate_Click;
			btSave.Click += BtSave_Click;
		}

		protected override void OnPause()
		{
			base.OnPause();
			btRotate.Click -= BtRotate_Click;
			btSave.Click -= BtSave_Click;
		}

		private void BtRotate_Click(object sender, EventArgs e)
		{
			selectMiniatureView.Rotate(90);
		}

		/// <summary>
		/// Сохраняет миниатюру в личную папку приложения и ставит её счёту; прежний файл удаляется
		/// </summary>
		private void BtSave_Click(object sender, EventArgs e)
		{
			try
			{
				// The old path is read before the new one is set, so the old file can still be
				// found and deleted afterwards.
				string oldMiniature = AppLk.AccountManager.MainAccount.GetMiniature();
				// The tick count gives each save a distinct file name, so writing never overwrites
				// the file the account still points to.
				string path = System.IO.Path.Combine(Utils.GetPersonalFolder(), "miniature_" + DateTime.Now.Ticks + ".png");
				using (Bitmap miniature = selectMiniatureView.GetMiniature())
				using (var stream = System.IO.File.Create(path))
				{
					miniature.Compress(Bitmap.CompressFormat.Png, 100, stream);
				}
				// The account switches only after the PNG has been fully written and closed. An
				// exception before this line leaves the previous miniature in use.
				AppLk.AccountManager.MainAccount.SetMiniature(path);
				if (oldMiniature != null)
					System.IO.File.Delete(oldMiniature);
			}
			catch (Exception ex)
			{
				// Any failure is logged and swallowed; the screen closes anyway.
				Log.Error(LOG_TAG, ex);
			}
			Finish();
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			// Only the toolbar's up arrow closes the screen, but true is returned for every item.
			if (item.ItemId == Android.Resource.Id.Home)
				Finish();
			return true;
		}
	}
}
