/*
 * Shows emergency contacts for a location picked in a spinner. InitInputLocation fills the spinner
 * with the names from Info.EmergencyInfos, and UpdateAddInfoState uses the selected index to fill
 * up to two contact blocks, each with an optional caption, an address and a tappable phone. Event
 * handlers are attached in OnResume and detached in OnPause, so they respond only while the
 * activity is in the foreground, and OnDestroy disposes every cached view. Tapping a phone opens
 * the dialer, and tapping the underlined user-order text opens GroEmergencyUserInfoActivity.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;


namespace FenreLio.Droid {

    /// <summary>
    /// AdjustNothing keeps the window from resizing or panning when the soft keyboard appears.
    /// </summary>
    [Activity(
		Label = "@string/gro_emergency_caption",
		WindowSoftInputMode = SoftInput.AdjustNothing
	)]
    public class GroEmergencyActivity: AppCompatActivity {

        /// <summary>
        /// Views looked up once in OnCreate and cached for the handlers; OnDestroy disposes and
        /// nulls each one. addInfo1 and textViewCaption1 belong to the first contact block,
        /// addInfo2 and textViewCaption2 to the second.
        /// </summary>
        TextView textViewUserOrder = null;
        FieldInputSpinner fieldInputLocation = null;
        TextView textViewPhone = null;
        View addInfo1 = null;
        View addInfo2 = null;
        TextView textViewCaption1 = null;
        TextView textViewCaption2 = null;

        /// <summary>
        /// Address and phone fields of the first and second contact blocks, filled from Infos[0]
        /// and Infos[1] of the selected location.
        /// </summary>
        FieldInfo fieldAddress = null;
        FieldInfo fieldPhone = null;
        FieldInfo fieldAddress2 = null;
        FieldInfo fieldPhone2 = null;

        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_gro_emergency);

            // Only the C# wrapper is released at the end of the using block; the toolbar itself
            // stays installed as the action bar.
            using (var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar)) {
                SetSupportActionBar(toolbar);
                // The up arrow arrives in OnOptionsItemSelected as Android.Resource.Id.Home.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            // The spinner is filled here, before OnResume, because UpdateAddInfoState reads its
            // SelectedIndex.
            InitInputLocation();

            textViewPhone = FindViewById<TextView>(Resource.Id.textViewPhone);
            // The underline marks the text as tappable; the click handler is attached in OnResume.
            textViewPhone.PaintFlags |= PaintFlags.UnderlineText;
            fieldAddress = FindViewById<FieldInfo>(Resource.Id.fieldAddress);
            fieldPhone = FindViewById<FieldInfo>(Resource.Id.fieldPhone);
            fieldAddress2 = FindViewById<FieldInfo>(Resource.Id.fieldAddress2);
            fieldPhone2 = FindViewById<FieldInfo>(Resource.Id.fieldPhone2);
            addInfo1 = FindViewById<View>(Resource.Id.layoutAddInfo1);
            addInfo2 = FindViewById<View>(Resource.Id.layoutAddInfo2);
            textViewCaption1 = FindViewById<TextView>(Resource.Id.textViewPhoneInfo1);
            textViewCaption2 = FindViewById<TextView>(Resource.Id.textViewPhoneInfo2);
            fieldPhone.TextUnderline = true;
            fieldPhone2.TextUnderline = true;

            textViewUserOrder = FindViewById<TextView>(Resource.Id.textViewUserOrder);
            textViewUserOrder.PaintFlags |= PaintFlags.UnderlineText;
        }

        /// <summary>
        /// Dials the text exactly as shown, without the parenthesis stripping done in
        /// FieldPhone_Click.
        /// </summary>
        void TextViewPhone_Click(object sender, EventArgs e) {
            UiHelper.OpenDialer(this, textViewPhone.Text);
        }

        void InitInputLocation() {

            fieldInputLocation = FindViewById<FieldInputSpinner>(Resource.Id.fieldInputLocation);

            var emergencyInfos = Info.EmergencyInfos;
            // Names keep the order of EmergencyInfos, so a spinner index maps straight back to the
            // same entry in UpdateAddInfoState.
            var locationNames = (from info in emergencyInfos select info.Name);
            fieldInputLocation.SetItems(locationNames.ToList());
            fieldInputLocation.HideImage = true;
            fieldInputLocation.SetTextGravity(GravityFlags.Center);
        }

        protected override void OnResume() {
            base.OnResume();
            // Every += here has a matching -= in OnPause; without that pairing each resume would
            // add another copy of a handler and one tap would run it several times.
            fieldInputLocation.OnSelectedIndexChange += FieldInputLocation_OnSelectedIndexChange;
            fieldPhone.Click += FieldPhone_Click;
            // Both phone fields share one handler, which tells them apart through the sender.
            fieldPhone2.Click += FieldPhone_Click;
            textViewUserOrder.Click += TextViewUserOrder_Click;
            textViewPhone.Click += TextViewPhone_Click;
            // Refreshing on every resume keeps the blocks in step with the current spinner
            // selection after returning from another screen.
            UpdateAddInfoState();
        }

        void TextViewUserOrder_Click(object sender, EventArgs e) {
            StartActivity(typeof(GroEmergencyUserInfoActivity));
        }

        void FieldPhone_Click(object sender, EventArgs e) {
            // Parentheses are removed before dialing: a text such as "(123) 45" becomes "123 45";
            // spaces and other characters are kept.
            var field = sender as FieldInfo;
            UiHelper.OpenDialer(this, field.Text.Replace("(", "").Replace(")", ""));
        }

        void FieldInputLocation_OnSelectedIndexChange(FieldInputSpinner sender, int newIndex) {
            UpdateAddInfoState();
        }

        void UpdateAddInfoState() {

            // A negative index means no selection, and the blocks are left as the layout defines
            // them.
            var index = fieldInputLocation.SelectedIndex;
            if (index < 0)
                return;

            var info = Info.EmergencyInfos[index];
            if (info == null) return;

            // First block: visible only when the location has at least one entry.
            if (info.Infos.Length > 0) {
                addInfo1.Visibility = ViewStates.Visible;
                // An empty name hides the caption with Gone, so it takes no space, while address
                // and phone still show.
                if (info.Infos[0].Name != "") {
                    textViewCaption1.Text = info.Infos[0].Name;
                    textViewCaption1.Visibility = ViewStates.Visible;
                } else {
                    textViewCaption1.Visibility = ViewStates.Gone;
                }
                fieldAddress.Text = info.Infos[0].Address;
                fieldPhone.Text = info.Infos[0].Phone1;
            } else {
                addInfo1.Visibility = ViewStates.Gone;
            }

            // Second block: visible only with two or more entries; entries past the second are
            // never displayed.
            if (info.Infos.Length > 1) {
                addInfo2.Visibility = ViewStates.Visible;
                if (info.Infos[1].Name != "") {
                    textViewCaption2.Text = info.Infos[1].Name;
                    textViewCaption2.Visibility = ViewStates.Visible;
                } else {
                    textViewCaption2.Visibility = ViewStates.Gone;
                }
                fieldAddress2.Text = info.Infos[1].Address;
                fieldPhone2.Text = info.Infos[1].Phone1;
            } else {
                addInfo2.Visibility = ViewStates.Gone;
            }
        }

        protected override void OnPause() {
            base.OnPause();
            fieldInputLocation.OnSelectedIndexChange -= FieldInputLocation_OnSelectedIndexChange;
            textViewUserOrder.Click -= TextViewUserOrder_Click;
            fieldPhone.Click -= FieldPhone_Click;
            fieldPhone2.Click -= FieldPhone_Click;
            textViewPhone.Click -= TextViewPhone_Click;

        }

        /// <summary>
        /// Home closes the activity; true is returned for every item, so all items count as handled
        /// here.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item) {
            switch (item.ItemId) {
                case Android.Resource.Id.Home:
                    Finish();
                    break;
            }
            return true;
        }

        protected override void OnDestroy() {
            base.OnDestroy();

            // The null checks let each view be disposed once and then cleared.
            if (textViewUserOrder != null) {
                textViewUserOrder.Dispose();
                textViewUserOrder = null;
            }

            if (fieldInputLocation != null) {
                fieldInputLocation.Dispose();
                fieldInputLocation = null;
            }
            if (textViewPhone != null) {
                textViewPhone.Dispose();
                textViewPhone = null;
            }
            if (addInfo1 != null) {
                addInfo1.Dispose();
                addInfo1 = null;
            }
            if (addInfo2 != null) {
                addInfo2.Dispose();
                addInfo2 = null;
            }
            if (textViewCaption1 != null) {
                textViewCaption1.Dispose();
                textViewCaption1 = null;
            }
            if (textViewCaption2 != null) {
                textViewCaption2.Dispose();
                textViewCaption2 = null;
            }

            if (fieldAddress != null) {
                fieldAddress.Dispose();
                fieldAddress = null;
            }
            if (fieldPhone != null) {
                fieldPhone.Dispose();
                fieldPhone = null;
            }
            if (fieldAddress2 != null) {
                fieldAddress2.Dispose();
                fieldAddress2 = null;
            }
            if (fieldPhone2 != null) {
                fieldPhone2.Dispose();
                fieldPhone2 = null;
            }

            base.Dispose();

            GC.Collect();
        }
    }
}
