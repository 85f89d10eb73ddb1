/*
 * Hosts the navigation drawer and swaps the fragment in the content frame according to the
 * selected menu item id, with a stack of earlier ids for back navigation. The drawer header shows
 * the account numbers, the owner's name and an avatar, refreshed from AppLk.AccountManager whose
 * events are subscribed in OnResume and dropped in OnPause. The avatar flow runs through the
 * gallery (after a storage permission request) or the camera, then SelectPhotoActivity. The
 * current id, the back stack, the open dialogs and a pending camera Uri are saved in
 * OnSaveInstanceState and restored in OnCreate. Logout finishes the activity, and the account
 * manager's logout runs later in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Webkit;

using Java.IO;
using Java.Net;
using Java.Text;
using Java.Util;

using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using Android.Text;

namespace FenreLio.Droid
{
	[Activity
	(
		Label = "@string/app_name",
        MainLauncher = false,
		Name = "ru.calrerix.app.lk.MainActivity"
	)]
	public class MainActivity : AppCompatActivity
	{
		NavigationView navigationView;
		ArrayAdapter<string> accauntNumberAdapter;
		View parentLayout;
		AppCompatSpinner accNumbersSpinner;
		TextView nameView;
		TextView nameInitialsView;
		ImageView photoViewNav;
		ImageView photoEditView;
		Android.Support.V7.Widget.Toolbar _Toolbar;
		DrawerLayout drawerLayout;
		Android.Support.V7.App.ActionBarDrawerToggle drawerToggle;
		Android.App.AlertDialog dialogGetPhoto;
		/// <summary>
		/// Uri of the file the camera app is asked to write to. CreateImageFile sets it, it
		/// survives recreation through the saved state, and it is cleared once handed on or when
		/// creating the file fails.
		/// </summary>
		Uri currentPhotoPath;
		const string sCurrentMenuRes = "currentManuRes";
		const string sStackCurrentMenuRes = "stackCurrentManuRes";
		/// <summary>
		/// Menu item id of the screen now shown. It is 0 until the first LoadFragment, so the first
		/// call with any real id is never skipped as a repeat.
		/// </summary>
		int currentMenuRes;
		/// <summary>
		/// Miniature path last drawn in the header, so UpdateMiniature can skip reloading the same
		/// bitmap.
		/// </summary>
		string lastMiniature;
		Android.Support.V7.App.AlertDialog exitDialog;
		/// <summary>
		/// Set by Logout so that OnDestroy, reached after Finish, completes the logout in the
		/// account manager.
		/// </summary>
		bool needLogout;
		Android.Support.V7.App.AlertDialog aboutDialog;
		readonly string LOG_TAG = nameof(MainActivity);

		/// <summary>
		/// Ids of earlier screens, most recent on top. Back pops one and loads it without pushing
		/// again.
		/// </summary>
		Stack<int> stackCurrMenuRes = new Stack<int>();
		Dictionary<int, Bundle> fragmentStates = new Dictionary<int, Bundle>();

		/// <summary>
		/// Codes passed to StartActivityForResult and RequestPermissions and matched again in the
		/// result callbacks.
		/// </summary>
		enum RequestCode : int
		{
			unknown = 0,

			takePhoto = 5000,
			loadFromGallery = 5001,
			getMiniature = 5002,
			requestReadAccess = 5003,
			payment = 132,
		}

		#region Toolbar
		public Android.Support.V7.Widget.Toolbar Toolbar => _Toolbar;

		#endregion

		protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

			// The toolbar must be installed as the support action bar before the drawer toggle is
			// built around it, or the toggle icon would not appear in the bar.
			SetContentView(Resource.Layout.MainActivity);
            drawerLayout = FindViewById<DrawerLayout>(Resource.Id.main_DrawerLayout);

            _Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.main_Toolbar);

            SetSupportActionBar(_Toolbar);

			navigationView = FindViewById<NavigationView>(Resource.Id.main_NavigationView);
            navigationView.NavigationItemSelected += DrawerMenuSelectedItem;

            View headView = navigationView.GetHeaderView(0);

            nameView = headView.FindViewById<TextView>(Resource.Id.txtNameNav);
            nameInitialsView = headView.FindViewById<TextView>(Resource.Id.txtNavHeaderInitials);
            accNumbersSpinner = headView.FindViewById<AppCompatSpinner>(Resource.Id.spinnerAccNumbers);
            accNumbersSpinner.ItemSelected += AccNumbersSpinner_ItemSelected;

			// The adapter starts empty; UpdateAccauntNumbers fills it from OnResume through
			// UpdateGui.
			accauntNumberAdapter = new ArrayAdapter<string>(this, Resource.Layout.SpinnerItemMain);
			accauntNumberAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			accNumbersSpinner.Adapter = accauntNumberAdapter;

			View photoContainer = headView.FindViewById<View>(Resource.Id.layImageNav);
            photoContainer.Click += PhotoContainer_Click;
            photoViewNav = photoContainer.FindViewById<ImageView>(Resource.Id.imgNav);
            photoEditView = headView.FindViewById<ImageView>(Resource.Id.imgNavEdit);

            drawerToggle = new Android.Support.V7.App.ActionBarDrawerToggle(this, drawerLayout, _Toolbar, Resource.String.navigationDrawerOpen, Resource.String.navigationDrawerClose);
            drawerLayout.AddDrawerListener(drawerToggle);
            drawerToggle.SyncState();

			parentLayout = FindViewById(Android.Resource.Id.Content);

			// Dropped only in OnDestroy, not in OnPause, so a relogin request also logs out while
			// the activity is in the background.
			AppLk.AccountManager.OnNeedRelogin += OnNeedRelogin;

			if (bundle != null)
			{
				currentMenuRes = bundle.GetInt(sCurrentMenuRes);

				// Stack.ToArray lists the top first, so pushing from the last element back
				// rebuilds the same order. For example, pushes of 1, 2, 3 were saved as [3, 2, 1],
				// and pushing 1, 2, 3 again leaves 3 on top.
				int[] stack = bundle.GetIntArray(sStackCurrentMenuRes);
				for (int i = stack.Length - 1; i >= 0; --i)
					stackCurrMenuRes.Push(stack[i]);

				// Reopens the dialogs that were showing when the state was saved. Their flags are
				// true only while the matching fields were non-null.
				if (bundle.GetBoolean(BundleFields.Dialog))
					ShowAboutDialog();
				if (bundle.GetBoolean(BundleFields.DialogConfirm))
					ShowExitDialog();

				string photoPath = bundle.GetString(BundleFields.Uri);
				if (photoPath != null)
					currentPhotoPath = Uri.Parse(photoPath);
			}
			else
				LoadFragment(Resource.Id.nav_main_home, false, true);

			// After layout, the handler records where the toolbar title and navigation button sit
			// (TitleLeft, TitleButtonLeft).
			OnGlobalLayoutListener listener = new OnGlobalLayoutListener(parentLayout);
			listener.OnLoadLayout += GlobalLayoutListener_OnLoadLayout;

            // Syncs the checked drawer item and the title with currentMenuRes, whether it was just
            // loaded or restored.
            UpdateActionBarAndMenu();			
        }

		/// <summary>
		/// Offers gallery (index 0), camera (index 1) and, only when a miniature exists, the
		/// default avatar (index 2). The else branch is therefore reachable only with three items.
		/// </summary>
		private void PhotoContainer_Click(object sender, EventArgs e)
		{
			// A non-null field means a dialog is already open. Both the choice and the dismiss
			// callbacks reset it, so a later tap can open it again.
			if (dialogGetPhoto != null)
				return;

			string title = Resources.GetString(Resource.String.AddAvatar);
			List<string> items = new List<string>();
			items.Add(Resources.GetString(Resource.String.LoadImageFromGallery));
			items.Add(Resources.GetString(Resource.String.TakePhoto));
			if (AppLk.AccountManager.MainAccount.GetMiniature() != null)
				items.Add(Resources.GetString(Resource.String.DefaultAvatar));

			dialogGetPhoto = UiHelper.ShowListDialog(this, items, title, (int idx) => 
			{
				if (idx == 0)
					TryLoadPhotoFromGallery();
				else if (idx == 1)
					TakePhoto();
				else
					SetStandartPhoto();

				dialogGetPhoto = null;
				drawerLayout.CloseDrawers();
			}, 
			() => 
			{
				dialogGetPhoto = null;
			});
		}

		/// <summary>
		/// Deletes the stored miniature file. A failure is only logged, and the account's miniature
		/// is cleared either way.
		/// </summary>
		private void SetStandartPhoto()
		{
			string miniature = AppLk.AccountManager.MainAccount.GetMiniature();

			try
			{
				if (miniature != null)
					System.IO.File.Delete(miniature);
			}
			catch (Exception ex)
			{
				Log.Error(LOG_TAG, ex);
			}

			AppLk.AccountManager.MainAccount.SetMiniature(null);
		}

		private void TryLoadPhotoFromGallery()
		{
			try
			{
				// Without the read permission it only asks; OnRequestPermissionsResult continues
				// to LoadPhotoFromGallery once it is granted.
				if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Permission.Granted)
				{
					RequestPermissions(new String[] { Android.Manifest.Permission.ReadExternalStorage }, (int)RequestCode.requestReadAccess);
				}
				else
					LoadPhotoFromGallery();
			}
			catch (Exception ex)
			{
				Log.Error(LOG_TAG, ex);
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			if (requestCode == (int)RequestCode.requestReadAccess)
			{
				// An empty result array, as when the request is interrupted, is handled like a
				// denial and shows the no-permission message.
				if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
				{
					LoadPhotoFromGallery();
					return;
				}

				string title = Resources.GetString(Resource.String.NoPermition);
				string msg = Resources.GetString(Resource.String.NoPermitionMessage);
				UiHelper.ShowMessageDialog(this, title, msg);
			}
			else
				base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		private void LoadPhotoFromGallery()
		{
			try
			{
				Intent photoPickerIntent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
				StartActivityForResult(photoPickerIntent, (int)RequestCode.loadFromGallery);
			}
			catch (Exception ex)
			{
				Log.Error(LOG_TAG, ex);
			}
		}

		/// <summary>
		/// The name prefix is "jpeg_" plus a yyyyMMdd_HHmmss timestamp and "_". CreateTempFile adds
		/// a unique part and ".jpg" in the app's own external Pictures folder. The path is reset
		/// first, so if creation throws it stays null.
		/// </summary>
		private File CreateImageFile()
		{
			currentPhotoPath = null;

			string timeStamp = new SimpleDateFormat("yyyyMMdd_HHmmss").Format(new Date());
			string imageFileName = "jpeg_" + timeStamp + "_";
			File storageDir = GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
			File image = File.CreateTempFile(imageFileName, ".jpg", storageDir);
			currentPhotoPath = Uri.FromFile(image);
			return image;
		}

		void TakePhoto()
		{
			Intent intent = new Intent(MediaStore.ActionImageCapture);
			try
			{
				// When no app can take the capture intent, nothing happens and no result comes
				// back.
				if (intent.ResolveActivity(PackageManager) != null)
				{
					File outputMediaFile = null;
					try
					{
						outputMediaFile = CreateImageFile();
					}
					catch (IOException ex)
					{
						// Error occurred while creating the File
						Log.Error(LOG_TAG, ex);
						currentPhotoPath = null;
					}

					if (outputMediaFile != null)
					{
						// Continue only if the File was successfully created				
						Uri fileUri;
						// Below API 23 a plain file Uri is passed. From 23 on, a content Uri from
						// FileProvider is used, whose authority must match a provider declared for
						// the package; otherwise GetUriForFile throws and the outer catch clears
						// the path.
						if ((int)Android.OS.Build.VERSION.SdkInt < 23)
							fileUri = Uri.FromFile(outputMediaFile);
						else
						{
							fileUri = FileProvider.GetUriForFile(this,
								ApplicationContext.PackageName + ".fileprovider", outputMediaFile);
						}
						intent.PutExtra(MediaStore.ExtraOutput, fileUri);
						StartActivityForResult(intent, (int)RequestCode.takePhoto);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(LOG_TAG, ex);
				currentPhotoPath = null;
			}
		}

		void AccNumbersSpinner_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
		{
			// Items are account numbers as text. The comparison with the current account keeps a
			// programmatic SetSelection to the current number from selecting it again.
			if (uint.TryParse(accNumbersSpinner.SelectedItem.ToString(), out uint newNum))
			{
				if (AppLk.AccountManager.CurrentAccount.Number != newNum)
				{
					AppLk.AccountManager.SelectAccount(newNum);
					drawerLayout.CloseDrawers();
				}
			}
		}

		void OnAccountInfoRefresh()
		{
			UpdateAccauntNumbers();
		}

		private void OnNeedRelogin()
		{
			Logout();
		}

		/// <summary>
		/// The main account comes first, then the other numbers in their given order. Initials are
		/// taken from the untrimmed name, which may be null, and the full name falls back to a
		/// fixed text when it is missing.
		/// </summary>
		void UpdateAccauntNumbers()
		{
			accauntNumberAdapter.Clear();

			List<string> numbersString = new List<string>();
			numbersString.Add(AppLk.AccountManager.MainAccount.Number.ToString());
			if (AppLk.AccountManager.MainAccount.AnotherAccountNumbers != null)
			{
				foreach (var item in AppLk.AccountManager.MainAccount.AnotherAccountNumbers)
					numbersString.Add(item.ToString());
			}

			accauntNumberAdapter.AddAll(numbersString);
			accauntNumberAdapter.NotifyDataSetChanged();

			var name = AppLk.AccountManager.MainAccount.Name;
			nameInitialsView.Text = Locale.GetInitialsFromName(name);
			if (name != null)
			{
				name = name.Trim();
				nameView.Text = name;
			}
			else
				nameView.Text = "Нет данных";
		}

		private void UpdateSelectedNumber(Account newAcc)
		{
			string findString = newAcc.Number.ToString();

			// Matches by string equality on the number. If the number is not in the list, the
			// selection stays as it was.
			for (int i = 0; i < accauntNumberAdapter.Count; ++i)
			{
				if (accauntNumberAdapter.GetItem(i) == findString)
				{
					accNumbersSpinner.SetSelection(i, false);
					break;
				}
			}
		}

		/// <summary>
		/// Left edges in pixels of the toolbar title and navigation button, 0 until the first
		/// layout pass. When there are several TextViews, the last one scanned wins.
		/// </summary>
		public int TitleLeft { get; private set; }
		public int TitleButtonLeft { get; private set; }

		void GlobalLayoutListener_OnLoadLayout()
		{
			for (int i = 0; i < Toolbar.ChildCount; i++)
			{
				var child = Toolbar.GetChildAt(i);

				if (child is TextView)
					TitleLeft = child.Left;

				if (child is ImageButton)
					TitleButtonLeft = child.Left;
			}
		}

		public View GetActionBarView()
		{
			var window = Window;
			var decorView = window.DecorView;
			// Looks up the platform's action bar container by resource name in the "android"
			// package rather than by a compile-time id.
			var resId = Resources.GetIdentifier("action_bar_container", "id", "android");
			return decorView.FindViewById(resId);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			outState.PutInt(sCurrentMenuRes, currentMenuRes);
			outState.PutIntArray(sStackCurrentMenuRes, stackCurrMenuRes.ToArray());
			outState.PutBoolean(BundleFields.Dialog, aboutDialog != null);
			outState.PutBoolean(BundleFields.DialogConfirm, exitDialog != null);
			// Stored as a string, or null when no camera capture is pending. OnCreate parses it
			// back only when it is present.
			outState.PutString(BundleFields.Uri, currentPhotoPath?.ToString());

			base.OnSaveInstanceState(outState);
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void OnResume()
		{
			base.OnResume();

			// Re-checks the current drawer item, since the checked state can drift, for example
			// after tapping Exit.
			navigationView.Menu.FindItem(currentMenuRes).SetChecked(true);
			UpdateDataIfNeed();

			UpdateGui();

			// These three subscriptions are paired with the removals in OnPause, so handlers run
			// only while the activity is in the foreground.
			AppLk.AccountManager.MainAccount.OnAccountInfoRefresh += OnAccountInfoRefresh;
			AppLk.AccountManager.MainAccount.OnMiniatureChanged += MainAccount_OnMiniatureChanged;
			AppLk.AccountManager.OnAccountChange += AccountManager_OnAccountChange;
		}

		private void UpdateMiniature(bool force = false)
		{
			string miniature = AppLk.AccountManager.MainAccount.GetMiniature();

			// The non-short-circuit | gives the same result as || here. A redraw happens only when
			// the path changes or force is set, so a file rewritten under the same path is not
			// reloaded without force.
			if (miniature != lastMiniature | force)
			{
				if (miniature != null)
				{
					Bitmap bitmap = FileUtils.LoadBitmap(miniature);
					photoViewNav.SetImageBitmap(bitmap);
					photoEditView.Visibility = ViewStates.Gone;
				}
				else
				{
					// Clears the avatar and shows the edit hint icon instead.
					photoViewNav.SetImageResource(0);
					photoEditView.Visibility = ViewStates.Visible;
				}

				lastMiniature = miniature;
			}
		}

		private void MainAccount_OnMiniatureChanged()
		{
			UpdateMiniature();
		}

		void UpdateGui()
		{
			UpdateAccauntNumbers();
			UpdateMiniature();
			UpdateSelectedNumber(AppLk.AccountManager.CurrentAccount);
		}

		void UpdateDataIfNeed()
		{
			// Refreshes only when the last refresh is more than one hour old by local time. At 59
			// minutes nothing happens; at 61 minutes RefreshAccountInfo runs.
			if (DateTime.Now - AppLk.AccountManager.CurrentAccount.LastAccountInfoRefreshTime > new TimeSpan(1, 0, 0))
			{
				AppLk.AccountManager.CurrentAccount.RefreshAccountInfo();
			}
		}

		protected override void OnPause()
		{
			base.OnPause();

			AppLk.AccountManager.MainAccount.OnAccountInfoRefresh -= OnAccountInfoRefresh;
			AppLk.AccountManager.MainAccount.OnMiniatureChanged -= MainAccount_OnMiniatureChanged;
			AppLk.AccountManager.OnAccountChange -= AccountManager_OnAccountChange;
		}

		private void AccountManager_OnAccountChange(Account oldAcc, Account newAcc)
		{
			UpdateSelectedNumber(newAcc);
		}

		protected override void OnStop()
		{
			base.OnStop();
		}

		protected override void OnRestart()
		{
			base.OnRestart();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			AppLk.AccountManager.OnNeedRelogin -= OnNeedRelogin;

			// Runs only when Logout started the finish; other destroys, such as rotation, keep the
			// session.
			if (needLogout)
				AppLk.AccountManager.Logout();
		}

		/// <summary>
		/// Removes whatever fragment is in the content frame and adds the new one in one
		/// transaction; a null fragment just empties the frame. Forward moves slide in from the
		/// right and back moves from the left.
		/// </summary>
		void LoadFragment(int menuRes, Android.Support.V4.App.Fragment fragment, bool backStack, bool animDirRight)
		{
			Android.Support.V4.App.Fragment oldFragment = SupportFragmentManager.FindFragmentById(Resource.Id.main_FragmentContent);

			var transaction = SupportFragmentManager.BeginTransaction();

			if (!animDirRight)
				transaction.SetCustomAnimations(Resource.Animation.enter_from_left, Resource.Animation.exit_to_right);
			else
				transaction.SetCustomAnimations(Resource.Animation.enter_from_right, Resource.Animation.exit_to_left);

			if (oldFragment != null)
				transaction.Remove(oldFragment);
			if (fragment != null)
				transaction.Add(Resource.Id.main_FragmentContent, fragment);
			transaction.Commit();
		}

		protected override void OnResumeFragments()
		{
			base.OnResumeFragments();
		}

		void DrawerMenuSelectedItem(object sender, NavigationView.NavigationItemSelectedEventArgs e)
		{
			// Picking from the drawer starts a new history. The call passes backStack false, so
			// drawer navigation never pushes, and Back from there goes straight home.
			ClearBackStack();
			LoadFragment(e.MenuItem.ItemId, false, true);
			// For Exit, LoadFragment already closes the drawer itself.
			if(e.MenuItem.ItemId != Resource.Id.nav_main_exit)
				drawerLayout.CloseDrawers();
		}

		public void ClearBackStack()
		{
			stackCurrMenuRes.Clear();
		}

		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A returning activity can ask to go home through the GoMain extra. This is honoured
			// before the result code is checked and resets the history.
			if (data != null && data.GetBooleanExtra(BundleFields.GoMain, false))
			{// переход после пополнения
				ClearBackStack();
				LoadFragment(Resource.Id.nav_main_home, false, true);
				return;
			}

			if (resultCode == Result.Ok)
			{
				if (requestCode == (int)RequestCode.takePhoto)
				{
					// The camera result carries no Uri here, so the path stored before launch is
					// used and then cleared so it is not reused.
					if (currentPhotoPath != null)
					{
						Intent intent = new Intent(this, typeof(SelectPhotoActivity));
						intent.PutExtra(BundleFields.Uri, currentPhotoPath);
						StartActivityForResult(intent, (int)RequestCode.getMiniature);
						currentPhotoPath = null;
					}
				}
				else if (requestCode == (int)RequestCode.loadFromGallery)
				{
					if (data != null)
					{
						Uri selectedImage = data.Data;
						if (selectedImage != null)
						{
							Intent intent = new Intent(this, typeof(SelectPhotoActivity));
							intent.PutExtra(BundleFields.Uri, selectedImage);
							StartActivityForResult(intent, (int)RequestCode.getMiniature);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns at once when the id is already shown. With backStack set, the id being left is
		/// pushed before switching, so Back can return to it.
		/// </summary>
		public void LoadFragment(int menuResource, bool backStack = true, bool animDirRight = true)
		{
			if (currentMenuRes == menuResource)
				return;

			if (backStack)
				stackCurrMenuRes.Push(currentMenuRes);

			switch (menuResource)
			{
				case Resource.Id.nav_main_home:
					LoadFragment(menuResource, new FragmentStart(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_account:
					LoadFragment(menuResource, new FragmentAccount(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_balance:
					LoadFragment(menuResource, new FragmentBalance(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_meter:
					LoadFragment(menuResource, new FragmentMetersList(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_callback:
					LoadFragment(menuResource, new FragmentRequestAndCallback(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_message:
					LoadFragment(menuResource, new FragmentNews(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_settings:
					LoadFragment(menuResource, new FragmentSettings(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_VDGO:
					LoadFragment(menuResource, new FragmentVDGO(), backStack, animDirRight);
					break;

				case Resource.Id.nav_main_about:
					ShowAboutDialog();
					return;

				// Payment opens a separate activity. Like About and Exit, it returns before
				// currentMenuRes changes, so the screen and its title stay as they were.
				case Resource.Id.nav_main_pay:
					Intent intent = new Intent(this, typeof(ActivityPayment));
					intent.PutExtra(BundleFields.Sum, 275.59);
					StartActivityForResult(intent, (int)RequestCode.payment);
					return;

				case Resource.Id.nav_main_exit:
					AskLogout();
					drawerLayout.CloseDrawers();
					// Posted so that it runs after the drawer's selection handling, restoring the
					// check and title to the current screen instead of the Exit item.
					parentLayout.Post(() => 
					{
						UpdateActionBarAndMenu();
					});
					return;

				// An unknown id empties the content frame but is still recorded as current.
				default:
					LoadFragment(menuResource, null, backStack, animDirRight);
					break;
			}
			currentMenuRes = menuResource;

			UpdateActionBarAndMenu();
		}

		void AskLogout()
		{
			ShowExitDialog();
		}

		private void ShowExitDialog()
		{
			// Only one exit dialog at a time. The No button and the cancel event both null the
			// field, so the saved state and later calls see it as closed.
			if (exitDialog != null)
				return;

			Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this, LkColors.DialogStyle);
			builder.SetTitle(Resource.String.Exit);

			TextView messageView = new TextView(this);
			messageView.Gravity = GravityFlags.Center;
			messageView.SetTextColor(Resources.GetColor(Resource.Color.dialogText));
			messageView.SetTextSize(ComplexUnitType.Sp, 16f);
			ScrollView scrollView = new ScrollView(this);
			scrollView.AddView(messageView);
			messageView.SetText(Resource.String.ExitDialogMessage);
			// 15 dp of padding is converted to pixels for the current screen density.
			int padding = (int)Convert.DpToPx(15f);
			scrollView.SetPadding(padding, padding, padding, padding);
			builder.SetView(scrollView);

			builder.SetPositiveButton(Resource.String.yes, (object s, DialogClickEventArgs e) =>
			{
				Logout();
			});
			builder.SetNegativeButton(Resource.String.no, (object s, DialogClickEventArgs e) =>
			{
				exitDialog.Cancel();
				exitDialog = null;
			});

			exitDialog = builder.Show();
			exitDialog.CancelEvent += (object s, EventArgs e) =>
			{
				exitDialog = null;
			};
		}

		void UpdateActionBarAndMenu()
		{
			// FindItem looks up currentMenuRes in the drawer menu; its title is used as the action
			// bar title.
			var menuItem = navigationView.Menu.FindItem(currentMenuRes);
			menuItem.SetChecked(true);

			SupportActionBar.Title = menuItem.TitleFormatted.ToString();

			// Both branches rebuild the options menu, so OnCreateOptionsMenu runs again whichever
			// screen is shown.
			if (currentMenuRes == Resource.Id.nav_main_home)
			{
				InvalidateOptionsMenu();
			}
			else
			{
				InvalidateOptionsMenu();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.menu_main, menu);

			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;

			// The toolbar's back action goes through the same Back path as the hardware key.
			if (id == Resource.Id.action_back)
			{
				Back();
			}

			return base.OnOptionsItemSelected(item);
		}

		void Logout()
		{
			// The in-progress check keeps a second trigger, such as a relogin event during the
			// exit dialog, from starting logout twice.
			if(!AppLk.AccountManager.IsLogoutInProgress)
			{
				AppLk.AccountManager.StartLogout();
				needLogout = true;

				Finish();
			}
		}

		void ShowOkSnackbar(int resMessage)
		{
			// The OK action has an empty handler; tapping it only dismisses the bar.
			Snackbar.Make(parentLayout, resMessage, Snackbar.LengthLong)
				.SetAction(Resource.String.ok, (View view) =>
				{
				})
				.SetActionTextColor(Resources.GetColor(Resource.Color.colorPrimaryDark)).Show();
		}

		public void ShowOkSnackbar(string message)
		{
			Snackbar.Make(parentLayout, message, Snackbar.LengthLong)
				.SetAction(Resource.String.ok, (View view) =>
				{
				})
				.SetActionTextColor(Resources.GetColor(Resource.Color.colorPrimaryDark)).Show();
		}

		public override void OnBackPressed()
		{
			Back();
		}

        /// <summary>
        /// Steps in priority order: close the About dialog, close the drawer, pop the history, go
        /// home, and only on home with an empty history use the default handling. For example,
        /// after LoadFragment(Y) from screen X, the stack is [X], so Back loads X with a left-side
        /// animation.
        /// </summary>
        void Back()
        {
            if (aboutDialog != null)
            {
                aboutDialog.Cancel();
                return;
            }

            if (drawerLayout.IsDrawerOpen(GravityCompat.Start))
            {
                drawerLayout.CloseDrawers();
                return;
            }

            if (stackCurrMenuRes.Count > 0)
            {
                int top = stackCurrMenuRes.Pop();
                LoadFragment(top, false, false);
            }
            else
            {
                if (currentMenuRes != Resource.Id.nav_main_home)
                    LoadFragment(Resource.Id.nav_main_home, false, false);
                else
                    base.OnBackPressed();							
            }
        }


        /// <summary>
        /// Builds the About dialog from its layout, appends the package version name to the version
        /// label's existing text and shows the HTML about text with clickable links.
        /// </summary>
        private void ShowAboutDialog()
		{
			if (aboutDialog != null)
				return;

			using (Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this, LkColors.DialogStyle))
			{
				builder.SetTitle(Resource.String.actionAbout);

				using (View view = LayoutInflater.Inflate(Resource.Layout.AboutDialogLayout, null))
				{
					Color color = Resources.GetColor(Resource.Color.colorPrimaryDark);
					using (ImageView btnBack = view.FindViewById<ImageView>(Resource.Id.dia_about_btnFormTitle))
					{
						btnBack.SetColorFilter(color, PorterDuff.Mode.SrcAtop);
					}

					Assembly assembly = Assembly.GetExecutingAssembly();

					using (TextView version = view.FindViewById<TextView>(Resource.Id.dia_about_txtVersion))
					{
						PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
						string buildNumber = info.VersionName;

						version.Text = version.Text + " " + buildNumber ;
					}

					using (TextView txtInfo = view.FindViewById<TextView>(Resource.Id.dia_about_txtInfo))
					{
						txtInfo.MovementMethod = LinkMovementMethod.Instance;
						txtInfo.Clickable = true;
						txtInfo.LinksClickable = true;
						string aboutMessage = Resources.GetString(Resource.String.aboutMessage);
						txtInfo.TextFormatted = Html.FromHtml(aboutMessage);
					}

					builder.SetView(view);
					builder.SetTitle(Resource.String.actionAbout);
					// OK and cancel both dispose the dialog and null the field, so a new one can
					// be opened and OnSaveInstanceState records it as closed.
					builder.SetPositiveButton(Resource.String.ok, (object s, DialogClickEventArgs e) =>
					{
						if (aboutDialog != null)
						{
							aboutDialog.Cancel();
							aboutDialog.Dispose();
							aboutDialog = null;
						}
					});

					aboutDialog = builder.Create();
					aboutDialog.Show();

					aboutDialog.CancelEvent += (object s, EventArgs e) =>
					{
						if (aboutDialog != null)
						{
							aboutDialog.Dispose();
							aboutDialog = null;
						}

						// Re-syncs the drawer check and title after the dialog closes.
						UpdateActionBarAndMenu();
					};
				}
			}
		}

		/// <summary>
		/// Reads the package manager on every access; nothing is cached.
		/// </summary>
		public string AppVersionName
		{
			get
			{
				PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
				return info.VersionName;
			}
		}

		public int AppVersionCode
		{
			get
			{
				PackageInfo info = PackageManager.GetPackageInfo(PackageName, 0);
				return info.VersionCode;
			}
		}
	}
}
