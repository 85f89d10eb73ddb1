/*
 * Lets the user pick a location from a spinner filled with the names in Info.Infos. It then shows
 * up to two blocks, each with a caption, an address and up to three phone numbers, taken from that
 * location's first two entries. Tapping a phone opens the dialer with the number's punctuation
 * stripped, and the send button opens a web page. Handlers are attached in OnResume and removed in
 * OnPause, and each resume refreshes the blocks. OnDestroy calls Info.Release, then disposes every
 * view wrapper.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Text;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;

using FenreLio;

namespace FenreLio.Droid
{
    [Activity(Label = "@string/gro_single_window_caption", WindowSoftInputMode = Android.Views.SoftInput.StateHidden)]
    public class GroSingleWindowActivity : AppCompatActivity
    {
        /// <summary>
        /// The activity's content root, passed to UiHelper.OpenBrowser.
        /// </summary>
        View parentLayout;
        FieldInputSpinner fieldInputLocation;

        /// <summary>
        /// These are the containers for the first and second entry of the selected location, shown
        /// or hidden as a whole.
        /// </summary>
        View addInfo1;
        View addInfo2;

        TextView textViewCaption1;
        TextView textViewCaption2;

        /// <summary>
        /// fieldAddress and fieldPhone1..3 show entry 0. The block below shows entry 1.
        /// </summary>
        FieldInfo fieldAddress;
        FieldInfo fieldPhone1;
        FieldInfo fieldPhone2;
        FieldInfo fieldPhone3;

        FieldInfo fieldAddress2;
        FieldInfo fieldPhone4;
        FieldInfo fieldPhone5;
        FieldInfo fieldPhone6;

        Button buttonSendRequest;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.GroSingleWindow);
            using (var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar))
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }
            
            using (var textViewEmergency = FindViewById<TextView>(Resource.Id.textViewEmergency))
            {
                textViewEmergency.TextFormatted = Html.FromHtml(Resources.GetString(Resource.String.gro_single_window_header));
            }

            // Fills the spinner before the first OnResume reads its SelectedIndex.
            InitInputLocation();

            parentLayout = FindViewById(Android.Resource.Id.Content);
            fieldAddress = FindViewById<FieldInfo>(Resource.Id.fieldInfoLocation);
            fieldPhone1 = FindViewById<FieldInfo>(Resource.Id.fieldInfoPhone1);
            fieldPhone2 = FindViewById<FieldInfo>(Resource.Id.fieldInfoPhone2);
            fieldPhone3 = FindViewById<FieldInfo>(Resource.Id.fieldInfoPhone3);
            fieldAddress2 = FindViewById<FieldInfo>(Resource.Id.fieldInfoLocation2);
            fieldPhone4 = FindViewById<FieldInfo>(Resource.Id.fieldInfoPhone4);
            fieldPhone5 = FindViewById<FieldInfo>(Resource.Id.fieldInfoPhone5);
            fieldPhone6 = FindViewById<FieldInfo>(Resource.Id.fieldInfoPhone6);
            addInfo1 = FindViewById<View>(Resource.Id.addInfo1);
            addInfo2 = FindViewById<View>(Resource.Id.addInfo2);
            textViewCaption1 = FindViewById<TextView>(Resource.Id.textViewCaption1);
            textViewCaption2 = FindViewById<TextView>(Resource.Id.textViewCaption2);
            buttonSendRequest = FindViewById<Button>(Resource.Id.buttonSendRequest);

            // The underline marks the phone fields as tappable; their taps are wired in OnResume.
            fieldPhone1.TextUnderline = true;
            fieldPhone2.TextUnderline = true;
            fieldPhone3.TextUnderline = true;
            fieldPhone4.TextUnderline = true;
            fieldPhone5.TextUnderline = true;
            fieldPhone6.TextUnderline = true;
        }
        void InitInputLocation()
        {
            fieldInputLocation = FindViewById<FieldInputSpinner>(Resource.Id.fieldInputLocation);

            // Names are taken in the order of Info.Infos, so a spinner index is also an index into
            // Info.Infos. UpdateAddInfoState relies on this, and reordering or filtering here
            // would show another location's data.
            var items = Info.Infos.Select(info => info.Name);
            fieldInputLocation.SetItems(items.ToList());
            fieldInputLocation.HideImage = true;
            fieldInputLocation.SetTextGravity(GravityFlags.Center);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Each subscription here has a matching removal in OnPause, so every handler is
            // attached once while the activity is in the foreground. Adding one without its
            // removal would make a single tap fire twice after the next resume.
            fieldInputLocation.OnSelectedIndexChange += FieldInputLocation_OnSelectedIndexChange; ;
            fieldPhone1.Click += FieldPhone_Click;
            fieldPhone2.Click += FieldPhone_Click;
            fieldPhone3.Click += FieldPhone_Click;
            fieldPhone4.Click += FieldPhone_Click;
            fieldPhone5.Click += FieldPhone_Click;
            fieldPhone6.Click += FieldPhone_Click;
            buttonSendRequest.Click += ButtonSendRequest_Click;

            // Brings the blocks in line with the current selection on the first display and after
            // each return.
            UpdateAddInfoState();
        }

        private void ButtonSendRequest_Click(object sender, EventArgs e)
        {
            UiHelper.OpenBrowser(this, parentLayout, "https://regional-gas.example/services/zayavki/index.php");
        }

        private void FieldPhone_Click(object sender, EventArgs e)
        {
            // Only the six phone fields subscribe to this handler, so the cast yields a FieldInfo.
            var sendrer = sender as FieldInfo;
            // Parentheses and hyphens are removed but spaces are kept, so "(123) 45-67" is passed
            // on as "123 4567".
            UiHelper.OpenDialer(this, sendrer.Text.Replace("(", "").Replace(")", "").Replace("-", ""));
        }

        private void FieldInputLocation_OnSelectedIndexChange(FieldInputSpinner sender, int newIndex)
        {
            UpdateAddInfoState();
        }

        void UpdateAddInfoState()
        {
            var index = fieldInputLocation.SelectedIndex;
            // A negative index means nothing is selected; the blocks are then left exactly as they
            // were.
            if (index < 0)
                return;

            // info.Infos may hold any number of entries. Only indexes 0 and 1 are shown; later
            // ones are ignored.
            var info = Info.Infos[index];

            if (info.Infos.Length > 0)
            {
                addInfo1.Visibility = ViewStates.Visible;
                // The caption appears only when the name is non-empty and the location has at
                // least two entries. For example, a location with one entry named "A" shows
                // addInfo1 without a title and hides addInfo2.
                if (info.Infos[0].Name != "" && info.Infos.Length > 1)
                {
                    textViewCaption1.Text = info.Infos[0].Name;
                    textViewCaption1.Visibility = ViewStates.Visible;
                }
                else
                    textViewCaption1.Visibility = ViewStates.Gone;

                // The address is set even when it is empty. Only the phone rows are hidden by an
                // empty string.
                fieldAddress.Text = info.Infos[0].Address;

                // Each phone row is shown only for a non-empty number. With Phone1 "" and Phone2
                // set, the first row is gone and the second is visible.
                if (info.Infos[0].Phone1 != "")
                {
                    fieldPhone1.Visibility = ViewStates.Visible;
                    fieldPhone1.Text = info.Infos[0].Phone1;
                }
                else
                    fieldPhone1.Visibility = ViewStates.Gone;

                if (info.Infos[0].Phone2 != "")
                {
                    fieldPhone2.Visibility = ViewStates.Visible;
                    fieldPhone2.Text = info.Infos[0].Phone2;
                }
                else
                    fieldPhone2.Visibility = ViewStates.Gone;

                if (info.Infos[0].Phone3 != "")
                {
                    fieldPhone3.Visibility = ViewStates.Visible;
                    fieldPhone3.Text = info.Infos[0].Phone3;
                }
                else
                    fieldPhone3.Visibility = ViewStates.Gone;
            }
            else
                addInfo1.Visibility = ViewStates.Gone;

            // Repeats the first block for entry 1, using fieldAddress2 and fieldPhone4..6.
            if (info.Infos.Length > 1)
            {
                addInfo2.Visibility = ViewStates.Visible;
                if (info.Infos[1].Name != "" && info.Infos.Length > 1)
                {
                    textViewCaption2.Text = info.Infos[1].Name;
                    textViewCaption2.Visibility = ViewStates.Visible;
                }
                else
                    textViewCaption2.Visibility = ViewStates.Gone;

                fieldAddress2.Text = info.Infos[1].Address;

                if (info.Infos[1].Phone1 != "")
                {
                    fieldPhone4.Visibility = ViewStates.Visible;
                    fieldPhone4.Text = info.Infos[1].Phone1;
                }
                else
                    fieldPhone4.Visibility = ViewStates.Gone;

                if (info.Infos[1].Phone2 != "")
                {
                    fieldPhone5.Visibility = ViewStates.Visible;
                    fieldPhone5.Text = info.Infos[1].Phone2;
                }
                else
                    fieldPhone5.Visibility = ViewStates.Gone;

                if (info.Infos[1].Phone3 != "")
                {
                    fieldPhone6.Visibility = ViewStates.Visible;
                    fieldPhone6.Text = info.Infos[1].Phone3;
                }
                else
                    fieldPhone6.Visibility = ViewStates.Gone;
            }
            else
                addInfo2.Visibility = ViewStates.Gone;
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Mirrors the subscriptions made in OnResume, one for one.
            fieldInputLocation.OnSelectedIndexChange -= FieldInputLocation_OnSelectedIndexChange;
            fieldPhone1.Click -= FieldPhone_Click;
            fieldPhone2.Click -= FieldPhone_Click;
            fieldPhone3.Click -= FieldPhone_Click;
            fieldPhone4.Click -= FieldPhone_Click;
            fieldPhone5.Click -= FieldPhone_Click;
            fieldPhone6.Click -= FieldPhone_Click;
            buttonSendRequest.Click -= ButtonSendRequest_Click;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            if (id == Android.Resource.Id.Home)
            {
                Finish();
            }
            return true;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Info.Release runs first, before any of the view wrappers are disposed.
            Info.Release();

            // Each wrapper is disposed and its field nulled. The null checks let this run even if
            // OnCreate stopped before assigning every field.
            if (fieldInputLocation != null)
            {
                fieldInputLocation.Dispose();
                fieldInputLocation = null;
            }

            if (parentLayout != null)
            {
                parentLayout.Dispose();
                parentLayout = null;
            }

            if (addInfo1 != null)
            {
                addInfo1.Dispose();
                addInfo1 = null;
            }

            if (addInfo2 != null)
            {
                addInfo2.Dispose();
                addInfo2 = null;
            }

            if (textViewCaption1 != null)
            {
                textViewCaption1.Dispose();
                textViewCaption1 = null;
            }

            if (textViewCaption2 != null)
            {
                textViewCaption2.Dispose();
                textViewCaption2 = null;
            }

            if (fieldAddress != null)
            {
                fieldAddress.Dispose();
                fieldAddress = null;
            }

            if (fieldPhone1 != null)
            {
                fieldPhone1.Dispose();
                fieldPhone1 = null;
            }

            if (fieldPhone2 != null)
            {
                fieldPhone2.Dispose();
                fieldPhone2 = null;
            }

            if (fieldPhone3 != null)
            {
                fieldPhone3.Dispose();
                fieldPhone3 = null;
            }

            if (fieldAddress2 != null)
            {
                fieldAddress2.Dispose();
                fieldAddress2 = null;
            }

            if (fieldPhone4 != null)
            {
                fieldPhone4.Dispose();
                fieldPhone4 = null;
            }

            if (fieldPhone5 != null)
            {
                fieldPhone5.Dispose();
                fieldPhone5 = null;
            }

            if (fieldPhone6 != null)
            {
                fieldPhone6.Dispose();
                fieldPhone6 = null;
            }

            if (buttonSendRequest != null)
            {
                buttonSendRequest.Dispose();
                buttonSendRequest = null;
            }

            // Finally the activity's own managed peer is disposed and a garbage collection is
            // forced.
            Dispose();
            GC.Collect();
        }
    }
}
