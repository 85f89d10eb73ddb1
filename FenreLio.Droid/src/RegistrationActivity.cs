/*
 * Collects a registration request (account, contacts, address and passport data) and sends it
 * through the shared registration manager. It is sent either as a new request or, when the
 * manager's status is needSpecify, as a corrected one prefilled from the stored info. City and
 * street are picked from server lookups: CitiesAdapter and StreetsAdapter build on a loading
 * adapter that makes a request for the typed filter and turns its results into AddressItem rows,
 * and street lookups read the city last selected in cityView. Sending checks required fields in a
 * fixed order and reports only the first failure.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using FenreLio.Registration;
using FenreLio.RequestAdapter;

namespace FenreLio.Droid
{
    /// <summary>
    /// Заявка на регистрацию (новая или уточнённая): абонент, адрес из справочников сервера, паспорт
    /// </summary>
    [Activity(Label = "@string/registration_caption", MainLauncher = false, Theme = "@style/Theme.AppTheme.Login", WindowSoftInputMode = SoftInput.StateHidden)]
    public class RegistrationActivity : AppCompatActivity
    {
        /// <summary>
        /// Set in OnResume and cleared in OnPause, so it is non-null only while this screen is in
        /// the foreground.
        /// </summary>
        public static RegistrationActivity CurrentInstance { get; private set; }

        FieldInput fieldAccount;
        FieldInput fieldName;
        FieldInput fieldEmail;
        FieldInput fieldPhone;
        FieldInput fieldHouse;
        FieldInput fieldBuilding;
        FieldInput fieldApartment;
        FieldInput fieldPassSeries;
        FieldInput fieldPassNumber;
        FieldInput fieldPassDate;
        FieldInput fieldPassOffice;
        FieldInput fieldComment;
        /// <summary>
        /// City and street are read with GetLastSelectedItem, not from the typed text, so typing a
        /// name without picking an item counts as not chosen when sending.
        /// </summary>
        ProgressAutoCompleteTextView cityView;
        ProgressAutoCompleteTextView streetView;
        Button btSend;
        View parentLayout;
        ProgressDialog progressDialog;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.RegistrationActivityLayout);

            this.fieldAccount = this.FindViewById<FieldInput>(Resource.Id.fieldAccount);
            this.fieldName = this.FindViewById<FieldInput>(Resource.Id.fieldName);
            this.fieldEmail = this.FindViewById<FieldInput>(Resource.Id.fieldEmail);
            this.fieldPhone = this.FindViewById<FieldInput>(Resource.Id.fieldPhone);
            this.fieldHouse = this.FindViewById<FieldInput>(Resource.Id.fieldHouse);
            this.fieldBuilding = this.FindViewById<FieldInput>(Resource.Id.fieldBuilding);
            this.fieldApartment = this.FindViewById<FieldInput>(Resource.Id.fieldApartment);
            this.fieldPassSeries = this.FindViewById<FieldInput>(Resource.Id.fieldPassSeries);
            this.fieldPassNumber = this.FindViewById<FieldInput>(Resource.Id.fieldPassNumber);
            this.fieldPassDate = this.FindViewById<FieldInput>(Resource.Id.fieldPassDate);
            this.fieldPassOffice = this.FindViewById<FieldInput>(Resource.Id.fieldPassOffice);
            this.fieldComment = this.FindViewById<FieldInput>(Resource.Id.fieldComment);
            this.cityView = this.FindViewById<ProgressAutoCompleteTextView>(Resource.Id.cityView);
            this.streetView = this.FindViewById<ProgressAutoCompleteTextView>(Resource.Id.streetView);
            this.btSend = this.FindViewById<Button>(Resource.Id.btSend);
            this.parentLayout = this.FindViewById(Android.Resource.Id.Content);

            // заявку нужно уточнить - в форме её данные (до адаптеров, чтобы не искать по ним)
            if (AppLk.RegistrationManager.Status == ERegistrationStatus.needSpecify)
                FillForm(AppLk.RegistrationManager.GetRegistrationInfo());

            // StreetsAdapter keeps a reference to cityView so it can read the selected city on
            // each street lookup.
            cityView.Adapter = new CitiesAdapter(this);
            streetView.Adapter = new StreetsAdapter(this, cityView);
        }

        void FillForm(IRegistrationInfo info)
        {
            fieldAccount.Text = info.AccountNumber;
            fieldName.Text = info.Name;
            fieldEmail.Text = info.Email;
            fieldPhone.Text = info.Phone;
            cityView.Text = info.CityName;
            // Restoring the selected item, not just the text, lets SendClick accept the prefilled
            // city and street without the user picking them again.
            cityView.SetLastSelectedItem(new AddressItem(info.CityId, info.CityName));
            streetView.Text = info.StreetName;
            streetView.SetLastSelectedItem(new AddressItem(info.StreetId, info.StreetName));
            fieldHouse.Text = info.House;
            fieldBuilding.Text = info.Building;
            fieldApartment.Text = info.Apartment;
            fieldPassSeries.Text = info.PassSeries;
            fieldPassNumber.Text = info.PassNumber;
            // A null issue date leaves the field empty; otherwise it is written as day.month.year,
            // for example 05.03.2010.
            fieldPassDate.Text = info.PassIssueDate?.ToString("dd.MM.yyyy");
            fieldPassOffice.Text = info.PassIssueManagment;
            fieldComment.Text = info.AbonentComment;
        }

        protected override void OnResume()
        {
            base.OnResume();
            CurrentInstance = this;
            btSend.Click += SendClick;
            // Item clicks come from the inner DelayAutoCompleteTextView, so this subscription is
            // what notices a newly picked city.
            cityView.DelayAutoCompleteTextView.ItemClick += City_ItemClick;
            AppLk.RegistrationManager.OnRequestComplete += RegistrationManager_OnRequestComplete;
            AppLk.RegistrationManager.OnError += RegistrationManager_OnError;
        }

        protected override void OnPause()
        {
            base.OnPause();
            CurrentInstance = null;
            btSend.Click -= SendClick;
            cityView.DelayAutoCompleteTextView.ItemClick -= City_ItemClick;
            AppLk.RegistrationManager.OnRequestComplete -= RegistrationManager_OnRequestComplete;
            AppLk.RegistrationManager.OnError -= RegistrationManager_OnError;
        }

        // другой населённый пункт - улицу выбрать заново
        void City_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            streetView.Text = "";
        }

        void SendClick(object sender, EventArgs e)
        {
            UiHelper.HideKeyboard(this);
            // Runs before LastSetDate is read by the required-field checks below.
            fieldPassDate.Validate();
            // The as cast yields null for a missing or non-address selection, and the city and
            // street checks treat that as not chosen.
            var city = cityView.GetLastSelectedItem() as AddressItem;
            var street = streetView.GetLastSelectedItem() as AddressItem;

            // обязательные поля
            if (Refused(Empty(fieldAccount), Resource.String.LOGIN_EMPTY) ||
                Refused(Empty(fieldName), Resource.String.registration_empty_name) ||
                Refused(Empty(fieldEmail), Resource.String.registration_empty_email) ||
                Refused(city == null, Resource.String.registration_empty_city) ||
                Refused(street == null, Resource.String.registration_empty_street) ||
                Refused(Empty(fieldHouse), Resource.String.registration_empty_house) ||
                Refused(Empty(fieldPassSeries), Resource.String.registration_empty_pass_series) ||
                Refused(Empty(fieldPassNumber), Resource.String.registration_empty_pass_number) ||
                Refused(fieldPassDate.LastSetDate == null, Resource.String.registration_empty_pass_date) ||
                Refused(Empty(fieldPassOffice), Resource.String.registration_empty_pass_office))
                return;

            // Short-circuit evaluation above stops at the first refused field, so each tap shows a
            // single snackbar. For example, with both name and e-mail empty, only the name message
            // appears.
            btSend.Enabled = false;
            progressDialog = UiHelper.ShowProgressDialog(this);
            // Phone, building, apartment and comment are optional and may be empty strings.
            // Passport series and number are passed untrimmed, unlike the other text fields. Value
            // cannot throw here because a null date was refused above.
            AppLk.RegistrationManager.NewOrSpecifyRegistrationRequest(fieldAccount.Text.Trim(), fieldName.Text.Trim(), fieldEmail.Text.Trim(),
                fieldPhone.Text.Trim(), city.Id, city.Name, street.Id, street.Name, fieldHouse.Text.Trim(), fieldBuilding.Text.Trim(),
                fieldApartment.Text.Trim(), fieldPassSeries.Text, fieldPassNumber.Text, fieldPassDate.LastSetDate.Value,
                fieldPassOffice.Text.Trim(), fieldComment.Text.Trim());
        }

        static bool Empty(FieldInput field)
        {
            // Whitespace-only text counts as empty; for example, "  " trims to "".
            return field.Text.Trim() == "";
        }

        /// <summary>
        /// Shows the message only for a refused check and returns the flag unchanged, so the checks
        /// can be chained with ||.
        /// </summary>
        bool Refused(bool refused, int message)
        {
            if (refused)
                UiHelper.ShowOkSnackbar(parentLayout, message);
            return refused;
        }

        void RegistrationManager_OnRequestComplete(IRequestAdapter ra)
        {
            // Only a RegistrationRequestAdapter result ends this screen; results of other request
            // types are ignored here.
            if (!(ra is RegistrationRequestAdapter))
                return;
            HideProgressBar();

            // заявка принята - экран входа покажет её статус
            var data = new Intent();
            data.PutExtra(LoginActivity.sNeedShowRegistration, true);
            this.SetResult(Result.Ok, data);
            this.Finish();
        }

        void RegistrationManager_OnError(IRequestAdapter ra, string error)
        {
            // Unlike completion, errors are handled whatever the request type.
            HideProgressBar();
            UiHelper.ShowOkSnackbar(parentLayout, error);
        }

        void HideProgressBar()
        {
            btSend.Enabled = true;
            progressDialog = UiHelper.HideProgressDialog(progressDialog);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            HideProgressBar();
        }
    }

    /// <summary>
    /// Населённый пункт или улица из справочника сервера в списке автодополнения
    /// </summary>
    public class AddressItem : Java.Lang.Object, IFilterableItem
    {
        /// <summary>
        /// Id is the directory key sent with the registration request. Name is both the filter
        /// string and the display text.
        /// </summary>
        public AddressItem(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }

        public string GetFilterableString()
        {
            return Name;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Автодополнение по справочнику сервера: строка списка - название
    /// </summary>
    public abstract class AddressAdapter<R> : LoadingRequestAdapter<R, AddressItem> where R : IRequestAdapter
    {
        protected AddressAdapter(Activity activity, R request) : base(activity, request)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // Reuses a recycled TextView when one is passed in, otherwise creates a plain one.
            // Each row shows only the name.
            var view = convertView as TextView ?? new TextView(Activity);
            view.Text = this[position].Name;
            return view;
        }
    }

    public class CitiesAdapter : AddressAdapter<GetCitiesRequestAdapter>
    {
        public CitiesAdapter(Activity activity) : base(activity, new GetCitiesRequestAdapter())
        {
        }

        public override Task GetLoadingTask(string filter)
        {
            // The typed filter becomes the request's search text before the base class builds the
            // loading task.
            RequestAdapter.SearchText = filter;
            return base.GetLoadingTask(filter);
        }

        /// <summary>
        /// Turns the finished request's cities into rows, one per city, in the order returned.
        /// </summary>
        protected override void FillResults(List<AddressItem> list, GetCitiesRequestAdapter adapter)
        {
            foreach (var city in adapter.GetCities())
                list.Add(new AddressItem(city.Id, city.Name));
        }
    }

    public class StreetsAdapter : AddressAdapter<GetStreetsRequestAdapter>
    {
        /// <summary>
        /// Kept so the city selection is read at lookup time, not when the adapter is built.
        /// </summary>
        ProgressAutoCompleteTextView cityView;

        public StreetsAdapter(Activity activity, ProgressAutoCompleteTextView cityView) : base(activity, new GetStreetsRequestAdapter())
        {
            this.cityView = cityView;
        }

        public override Task GetLoadingTask(string filter)
        {
            // улицы ищем только в выбранном населённом пункте
            var city = cityView.GetLastSelectedItem() as AddressItem;
            // With no selected city, no task is returned, so this adapter makes no street request
            // for the filter.
            if (city == null)
                return null;
            // Both values are written into the single request object this adapter owns, so each
            // lookup overwrites the previous city and filter.
            RequestAdapter.CityId = city.Id;
            RequestAdapter.SearchText = filter;
            return base.GetLoadingTask(filter);
        }

        protected override void FillResults(List<AddressItem> list, GetStreetsRequestAdapter adapter)
        {
            foreach (var street in adapter.GetStreets())
                list.Add(new AddressItem(street.Id, street.Name));
        }
    }
}
