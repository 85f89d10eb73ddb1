/*
 * Represents one account, identified by a number and a Guid, by combining a set of request
 * adapters. Each adapter performs one kind of server request and keeps that request's data. Every
 * adapter except the login one is wrapped in SessionRefreshRequestAdapter together with the shared
 * loginRequestAdapter, and all of them are kept in listAdapters so that id assignment, Load and
 * Dispose can treat them as a group. Callers subscribe to an outcome event pair, start a Refresh
 * or update method, and then read the matching properties, which read through to the adapters'
 * Inner objects. Save and Load persist the account-level settings (miniature path and color
 * scheme) through AppLk.Storage. Dispose clears subscribers and disposes every adapter and both
 * managers.
 */
namespace FenreLio {
	using FenreLio.RequestAdapter;
	using System;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	/// <summary>
	/// Besides IDisposable, the class implements IStored; its GetSaveOperations member returns an
	/// empty list here.
	/// </summary>
	public class Account : FenreLio.Store.IStored, IDisposable {
		public enum EColorScheme { color, blue }
		public delegate void OnErrorDelegate(string error);
		/// <summary>
		/// Holds every adapter created in the constructor, in creation order. An adapter's position
		/// in this list becomes its id, and Load and Dispose walk the list. The per-call adapters
		/// that SendQuestion creates are never added to it.
		/// </summary>
		private List<IRequestAdapter> listAdapters;
		/// <summary>
		/// Used only by NeedRelogin, which passes the relogin request up to the owning manager.
		/// </summary>
		private AccountManager parentManager;
		/// <summary>
		/// Set only by StartLogout, and nothing in this class clears it. Once logout has started,
		/// IsLogin stays false for the rest of this object's life, even while loginRequestAdapter
		/// still reports a login.
		/// </summary>
		private bool startLogout;

		private LoginRequestAdapter loginRequestAdapter;
		/// <summary>
		/// Each of these typed fields wraps an inner adapter with the login adapter. The typed
		/// wrapper is kept so that the class can reach .Inner for the per-request setters and
		/// getters, while the wrapper itself supplies Refresh, Status, Save and the events.
		/// </summary>
		private SessionRefreshRequestAdapter<AccountRequestAdapter> accountRequestAdapter;
		private SessionRefreshRequestAdapter<AccountOneCRequestAdapter> accountOneCRequestAdapter;
		private SessionRefreshRequestAdapter<VDGODataManager> vdgoRequestAdapter;
		private SessionRefreshRequestAdapter<CalculationStateRequestAdapter> calcStateRequestAdapter;
		private SessionRefreshRequestAdapter<EmailChangeRequestAdapter> emailChangeRequestAdapter;
		private SessionRefreshRequestAdapter<PasswordChangeRequestAdapter> passwordChangeRequestAdapter;
		private SessionRefreshRequestAdapter<GasMetersInfoRequestAdapter> gasMetersRequestAdapter;
		private SessionRefreshRequestAdapter<RegisterMeterDataRequestAdapter> registerMeterDataRequestAdapter;
		private SessionRefreshRequestAdapter<PaymentsInfoRequestAdapter> paymentInfoRequestAdapter;
		private SessionRefreshRequestAdapter<BalanceHistoryRequestAdapter> balanceHistoryRequestAdapter;
		/// <summary>
		/// Two layers wrap the feedback adapter: the auto-refresh wrapper encloses a session
		/// wrapper, which encloses the FeedbackRequestAdapter. Reaching the inner feedback adapter
		/// therefore takes Inner.Inner, as ResetCallbacks does.
		/// </summary>
		private AutoRefreshRequestAdapter<SessionRefreshRequestAdapter<FeedbackRequestAdapter>> feedbackRequestAdapter;
		/// <summary>
		/// Loading the next page uses a second, independent FeedbackRequestAdapter. Its status and
		/// events are therefore separate from the periodic refresh, and the two can run at the same
		/// time.
		/// </summary>
		private SessionRefreshRequestAdapter<FeedbackRequestAdapter> feedbackLoadNextRequestAdapter;
		private SessionRefreshRequestAdapter<DeliverySettingsRequestAdapter> deliverySettingsRequestAdapter;
		/// <summary>
		/// The soft and hard updates are two instances of the same adapter type. This gives each
		/// its own status, events and in-progress flag, so one update running does not mark the
		/// other as busy.
		/// </summary>
		private SessionRefreshRequestAdapter<UpdateDeliverySettingsRequestAdapter> updateDeliverySettingsSoftRequestAdapter;
		private SessionRefreshRequestAdapter<UpdateDeliverySettingsRequestAdapter> updateDeliverySettingsHardRequestAdapter;

		/// <summary>
		/// Persisted by Save and restored by Load, together with the color scheme.
		/// </summary>
		private string miniaturePath;
		public event Action OnMiniatureChanged;
		/// <summary>
		/// Storage is written only when the path actually changes. OnMiniatureChanged, however, is
		/// raised on every call, including when the same path is passed again.
		/// </summary>
		public void SetMiniature(string path) {
			if (miniaturePath != path) {
				miniaturePath = path;
				Save();
			}
			OnMiniatureChanged?.Invoke();
		}

		public string GetMiniature() {
			return miniaturePath;
		}

		/// <summary>
		/// Load assigns this backing field directly, so restoring a stored value neither saves
		/// again nor raises OnColorSchemeChange.
		/// </summary>
		private EColorScheme _ColorScheme;
		public EColorScheme ColorScheme {
			get {
				return _ColorScheme;
			}
			// Assigning the current value does nothing. On a change, Save runs before the event,
			// so handlers see a value that has already been handed to storage.
			set {
				if (_ColorScheme != value) {
					_ColorScheme = value;
					Save();
					OnColorSchemeChange?.Invoke();
				}
			}
		}
		public event Action OnColorSchemeChange;

		/// <summary>
		/// Accepts an existing Guid so that Load can find the stored record keyed by it. Creation
		/// order matters. The login adapter must exist first, because every wrapper receives it.
		/// The email change adapter takes accountRequestAdapter, meter data registration takes
		/// gasMetersRequestAdapter, and both delivery update adapters take
		/// deliverySettingsRequestAdapter.Inner, so each must be created after the adapter it
		/// depends on.
		/// </summary>
		internal Account(AccountManager parentManager, uint number, Guid guid) {
			Guid = guid;
			this.parentManager = parentManager;
			listAdapters = new List<IRequestAdapter>();

			// The login adapter is first in the list, so its id is 0.
			listAdapters.Add(loginRequestAdapter = new LoginRequestAdapter(this, number));
			listAdapters.Add(accountRequestAdapter = new SessionRefreshRequestAdapter<AccountRequestAdapter>(this, loginRequestAdapter, new AccountRequestAdapter(this)));
			listAdapters.Add(accountOneCRequestAdapter = new SessionRefreshRequestAdapter<AccountOneCRequestAdapter>(this, loginRequestAdapter, new AccountOneCRequestAdapter(this)));
			listAdapters.Add(vdgoRequestAdapter = new SessionRefreshRequestAdapter<VDGODataManager>(this, loginRequestAdapter, new VDGODataManager(this)));
			listAdapters.Add(calcStateRequestAdapter = new SessionRefreshRequestAdapter<CalculationStateRequestAdapter>(this, loginRequestAdapter, new CalculationStateRequestAdapter(this)));
			listAdapters.Add(emailChangeRequestAdapter = new SessionRefreshRequestAdapter<EmailChangeRequestAdapter>(this, loginRequestAdapter, new EmailChangeRequestAdapter(this, accountRequestAdapter)));
			listAdapters.Add(passwordChangeRequestAdapter = new SessionRefreshRequestAdapter<PasswordChangeRequestAdapter>(this, loginRequestAdapter, new PasswordChangeRequestAdapter(this)));
			listAdapters.Add(gasMetersRequestAdapter = new SessionRefreshRequestAdapter<GasMetersInfoRequestAdapter>(this, loginRequestAdapter, new GasMetersInfoRequestAdapter(this)));
			listAdapters.Add(registerMeterDataRequestAdapter = new SessionRefreshRequestAdapter<RegisterMeterDataRequestAdapter>(this, loginRequestAdapter, new RegisterMeterDataRequestAdapter(this, gasMetersRequestAdapter)));
			listAdapters.Add(paymentInfoRequestAdapter = new SessionRefreshRequestAdapter<PaymentsInfoRequestAdapter>(this, loginRequestAdapter, new PaymentsInfoRequestAdapter(this)));
			listAdapters.Add(balanceHistoryRequestAdapter = new SessionRefreshRequestAdapter<BalanceHistoryRequestAdapter>(this, loginRequestAdapter, new BalanceHistoryRequestAdapter(this)));
			listAdapters.Add(feedbackRequestAdapter = new AutoRefreshRequestAdapter<SessionRefreshRequestAdapter<FeedbackRequestAdapter>>(new SessionRefreshRequestAdapter<FeedbackRequestAdapter>(this, loginRequestAdapter, new FeedbackRequestAdapter(this, ERefreshType.refreshBegin))));
			// The interval is set on the auto-refresh wrapper immediately after it is built,
			// before any handler is attached or Load runs.
			feedbackRequestAdapter.TimeInterval = 300000d;
			listAdapters.Add(feedbackLoadNextRequestAdapter = new SessionRefreshRequestAdapter<FeedbackRequestAdapter>(this, loginRequestAdapter, new FeedbackRequestAdapter(this, ERefreshType.loadNext)));
			listAdapters.Add(deliverySettingsRequestAdapter = new SessionRefreshRequestAdapter<DeliverySettingsRequestAdapter>(this, loginRequestAdapter, new DeliverySettingsRequestAdapter(this)));
			listAdapters.Add(updateDeliverySettingsSoftRequestAdapter = new SessionRefreshRequestAdapter<UpdateDeliverySettingsRequestAdapter>(this, loginRequestAdapter, new UpdateDeliverySettingsRequestAdapter(this, deliverySettingsRequestAdapter.Inner)));
			listAdapters.Add(updateDeliverySettingsHardRequestAdapter = new SessionRefreshRequestAdapter<UpdateDeliverySettingsRequestAdapter>(this, loginRequestAdapter, new UpdateDeliverySettingsRequestAdapter(this, deliverySettingsRequestAdapter.Inner)));

			// Ids are list positions. With the current order, login is 0, account info is 1, and
			// so on up to the hard delivery update at 15, for 16 adapters in all. Inserting an
			// adapter in the middle shifts the ids of every adapter after it.
			for (var i = 0; i < listAdapters.Count; i++)
				listAdapters[i].SetAdapterId(i);

			// Both managers are created after the adapters. PaymentManager receives the login
			// adapter directly rather than a wrapped adapter.
			FeedbackManager = new FeedbackManager(this);
			PaymentManager = new PaymentManager(this, loginRequestAdapter);

			// Handlers are attached only after ids are assigned. Each private handler below only
			// turns one adapter outcome into the matching public event.
			loginRequestAdapter.OnError += LoginRequestAdapter_OnError;
			loginRequestAdapter.OnRefresh += LoginRequestAdapter_OnRefresh;

			accountRequestAdapter.OnRefresh += AccountRequestAdapter_OnRefresh;
			accountRequestAdapter.OnError += AccountRequestAdapter_OnError;

			accountOneCRequestAdapter.OnRefresh += AccountOneCDataManager_OnRefresh;
			accountOneCRequestAdapter.OnError += AccountOneCDataManager_OnError;

			vdgoRequestAdapter.OnRefresh += VdgoDataManager_OnRefresh;
			vdgoRequestAdapter.OnError += VdgoDataManager_OnError;

			calcStateRequestAdapter.OnRefresh += CalcStateDataManager_OnRefresh;
			calcStateRequestAdapter.OnError += CalcStateDataManager_OnError;

			emailChangeRequestAdapter.OnRefresh += EmailChangeRequestAdapter_OnRefresh;
			emailChangeRequestAdapter.OnError += EmailChangeRequestAdapter_OnError;

			passwordChangeRequestAdapter.OnRefresh += PasswordChangeRequestAdapter_OnRefresh;
			passwordChangeRequestAdapter.OnError += PasswordChangeRequestAdapter_OnError;

			gasMetersRequestAdapter.OnRefresh += GasMetersRequestAdapter_OnRefresh;
			gasMetersRequestAdapter.OnError += GasMetersRequestAdapter_OnError;

			registerMeterDataRequestAdapter.OnRefresh += RegisterMeterDataRequestAdapter_OnRefresh;
			registerMeterDataRequestAdapter.OnError += RegisterMeterDataRequestAdapter_OnError;

			paymentInfoRequestAdapter.OnRefresh += PaymentInfoRequestAdapter_OnRefresh;
			paymentInfoRequestAdapter.OnError += PaymentInfoRequestAdapter_OnError;

			balanceHistoryRequestAdapter.OnRefresh += BalanceHistoryRequestAdapter_OnRefresh;
			balanceHistoryRequestAdapter.OnError += BalanceHistoryRequestAdapter_OnError;

			feedbackRequestAdapter.OnRefresh += FeedbackRequestAdapter_OnRefresh;
			feedbackRequestAdapter.OnError += FeedbackRequestAdapter_OnError;
			feedbackLoadNextRequestAdapter.OnRefresh += FeedbackLoadNextRequestAdapter_OnRefresh;
			feedbackLoadNextRequestAdapter.OnError += FeedbackLoadNextRequestAdapter_OnError;

			deliverySettingsRequestAdapter.OnRefresh += DeliverySettingsRequestAdapter_OnRefresh;
			deliverySettingsRequestAdapter.OnError += DeliverySettingsRequestAdapter_OnError;
			updateDeliverySettingsSoftRequestAdapter.OnRefresh += UpdateDeliverySettingsSoftRequestAdapter_OnRefresh;
			updateDeliverySettingsSoftRequestAdapter.OnError += UpdateDeliverySettingsSoftRequestAdapter_OnError;
			updateDeliverySettingsHardRequestAdapter.OnRefresh += UpdateDeliverySettingsHardRequestAdapter_OnRefresh;
			updateDeliverySettingsHardRequestAdapter.OnError += UpdateDeliverySettingsHardRequestAdapter_OnError;
		}

		/// <summary>
		/// Creates the account with a fresh Guid, so no stored record matches it until Save has
		/// run.
		/// </summary>
		public Account(AccountManager parentManager, uint number) : this(parentManager, number, Guid.NewGuid()) {
			;
		}

		public Guid Guid { get; private set; }

		/// <summary>
		/// Read straight from the login adapter on every access; nothing is cached here.
		/// </summary>
		internal string SessionId {
			get {
				return loginRequestAdapter.SessionId;
			}
		}

		/// <summary>
		/// With save set to false, the hash changes only in memory and the login adapter's stored
		/// data is not written.
		/// </summary>
		internal void PasswordUpdated(string md5, bool save = true) {
			loginRequestAdapter.SetMd5Pass(md5);
			if (save) {
				loginRequestAdapter.Save();
			}
		}

		/// <summary>
		/// The address is set on the inner account adapter, but Save is called on the wrapper, the
		/// same path SaveAccountInfo uses.
		/// </summary>
		internal void EmailUpdated(string email) {
			accountRequestAdapter.Inner.SetEmail(email);
			accountRequestAdapter.Save();
		}
		/// <summary>
		/// Request ids come from the login adapter, so every adapter that asks through this method
		/// draws from one shared sequence.
		/// </summary>
		internal int GenerateRequestId() {
			return loginRequestAdapter.GenerateRequestId();
		}

		/// <summary>
		/// Returns null on success, the error text from the login adapter's OnError on failure, or
		/// a fixed message if the object is disposed either before the call or while the refresh is
		/// awaited. The hash is set before Refresh so the request carries it.
		/// </summary>
		public async Task<string> Login(string md5pass) {
			if (IsDisposed)
				return "Ошибка! Объект был удалён!";
			loginRequestAdapter.SetMd5Pass(md5pass);
			string error = null;
			// The temporary handler captures only the errors raised during this one refresh and is
			// removed after the await. If OnError fires more than once, the last text wins. The
			// class-level OnLoginError event is raised as well, through the handler attached in
			// the constructor.
			FenreLio.RequestAdapter.OnErrorDelegate deleg = delegate (IRequestAdapter dm, string err) { error = err; };
			loginRequestAdapter.OnError += deleg;
			await loginRequestAdapter.Refresh();
			loginRequestAdapter.OnError -= deleg;
			if (IsDisposed)
				return "Ошибка! Объект был удалён!";
			return error;
		}

		public bool IsLoginProgress {
			get {
				// True only while the login adapter's status is refreshing. A finished or failed
				// login both read as false.
				return loginRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public bool IsLogin {
			get {
				return loginRequestAdapter.IsLogin && !startLogout;
			}
		}

		/// <summary>
		/// The flag is set before Logout is called, so IsLogin already reads false while the logout
		/// request is in flight.
		/// </summary>
		public void StartLogout() {
			startLogout = true;
			loginRequestAdapter.Logout();
		}

		private void LoginRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnLogin?.Invoke();
		}

		private void LoginRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnLoginError?.Invoke(error);
		}

		public event OnErrorDelegate OnLoginError;
		public event Action OnLogin;

		/// <summary>
		/// The new password is stored on the inner adapter before Refresh, so the request sends it.
		/// The returned task completes with the refresh, and the result itself arrives through
		/// OnPasswordChange or OnPasswordChangeError.
		/// </summary>
		public Task ChangePassword(string newPassword) {
			passwordChangeRequestAdapter.Inner.SetNewPassword(newPassword);
			return passwordChangeRequestAdapter.Refresh();
		}

		public event Action OnPasswordChange;
		public event OnErrorDelegate OnPasswordChangeError;

		private void PasswordChangeRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnPasswordChangeError?.Invoke(error);
		}

		private void PasswordChangeRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnPasswordChange?.Invoke();
		}

		public bool PasswordChangeInProgress {
			get {
				return passwordChangeRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public void SaveDeliverySettings() {
			deliverySettingsRequestAdapter.Save();
		}

		public event Action OnDeliverySettingsRefresh;
		public event OnErrorDelegate OnDeliverySettingsRefreshError;
		public event Action OnUpdateDeliverySettingsSoftRefresh;
		public event OnErrorDelegate OnUpdateDeliverySettingsSoftRefreshError;
		public event Action OnUpdateDeliverySettingsHardRefresh;
		public event OnErrorDelegate OnUpdateDeliverySettingsHardRefreshError;

		/// <summary>
		/// When the adapter reports ErrorCode 251, subscribers receive a fixed user-facing message
		/// instead of the adapter's text. Any other error text passes through unchanged.
		/// </summary>
		private void DeliverySettingsRequestAdapter_OnError(IRequestAdapter dm, string error) {
			if (dm.ErrorCode == 251) {
				OnDeliverySettingsRefreshError?.Invoke("Информация сейчас недоступна. Попробуйте позже.");
			} else {
				OnDeliverySettingsRefreshError?.Invoke(error);
			}
		}

		private void DeliverySettingsRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnDeliverySettingsRefresh?.Invoke();
		}

		private void UpdateDeliverySettingsSoftRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnUpdateDeliverySettingsSoftRefreshError?.Invoke(error);
		}

		private void UpdateDeliverySettingsSoftRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnUpdateDeliverySettingsSoftRefresh?.Invoke();
		}

		private void UpdateDeliverySettingsHardRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnUpdateDeliverySettingsHardRefreshError?.Invoke(error);
		}

		private void UpdateDeliverySettingsHardRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnUpdateDeliverySettingsHardRefresh?.Invoke();
		}

		public bool IsDeliverySettingsRefreshing {
			get {
				return deliverySettingsRequestAdapter.Status == EDataStatus.refreshing;
			}
		}
		public bool IsDeliverySettingsSoftUpdating {
			get {
				return updateDeliverySettingsSoftRequestAdapter.Status == EDataStatus.refreshing;
			}
		}
		public bool IsDeliverySettingsHardUpdating {
			get {
				return updateDeliverySettingsHardRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public Task RefreshDeliverySettings() {
			return deliverySettingsRequestAdapter.Refresh();
		}

		/// <summary>
		/// Passes null for the hard-copy value, so this adapter carries only the soft-copy choice.
		/// UpdateDeliverySettingsHard mirrors it, passing null for soft. Both adapters were given
		/// the same deliverySettingsRequestAdapter.Inner at construction.
		/// </summary>
		public Task UpdateDeliverySettingsSoft(bool? sendSoft) {
			updateDeliverySettingsSoftRequestAdapter.Inner.SetDeliverySettings(sendSoft, null);
			return updateDeliverySettingsSoftRequestAdapter.Refresh();
		}

		public Task UpdateDeliverySettingsHard(bool? sendHard) {
			updateDeliverySettingsHardRequestAdapter.Inner.SetDeliverySettings(null, sendHard);
			return updateDeliverySettingsHardRequestAdapter.Refresh();
		}

		public DateTime LastDeliverySettingsRefreshTime {
			get {
				return deliverySettingsRequestAdapter.LastRefreshTime;
			}
		}

		/// <summary>
		/// The soft-copy flag is nullable, while SendHardCopy below is a plain bool. Callers must
		/// handle null only for the soft copy.
		/// </summary>
		public bool? SendSoftCopy {
			get {
				return deliverySettingsRequestAdapter.Inner.SendSoftCopy;
			}
		}

		public bool SendHardCopy {
			get {
				return deliverySettingsRequestAdapter.Inner.SendHardCopy;
			}
		}

		/// <summary>
		/// Same pattern as ChangePassword: the value is set on the inner adapter, then Refresh
		/// sends it. The outcome comes through OnEmailChange or OnEmailChangeError.
		/// </summary>
		public Task ChangeEmail(string newEmail) {
			emailChangeRequestAdapter.Inner.SetNewEmail(newEmail);
			return emailChangeRequestAdapter.Refresh();
		}

		public event Action OnEmailChange;
		public event OnErrorDelegate OnEmailChangeError;

		private void EmailChangeRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnEmailChangeError?.Invoke(error);
		}

		private void EmailChangeRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnEmailChange?.Invoke();
		}

		public bool EmailChangeInProgress {
			get {
				return emailChangeRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		/// <summary>
		/// Persists the account info adapter's cached data. This is separate from Save, which
		/// stores only the account-level settings.
		/// </summary>
		public void SaveAccountInfo() {
			accountRequestAdapter.Save();
		}

		private void AccountRequestAdapter_OnError(IRequestAdapter rm, string error) {
			OnAccountInfoRefreshError?.Invoke(error);
		}

		private void AccountRequestAdapter_OnRefresh(IRequestAdapter rm) {
			OnAccountInfoRefresh?.Invoke();
		}

		public Task RefreshAccountInfo() {
			return accountRequestAdapter.Refresh();
		}

		public bool IsAccountInfoRefreshing {
			get {
				return accountRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public DateTime LastAccountInfoRefreshTime {
			get {
				return accountRequestAdapter.LastRefreshTime;
			}
		}
		public event Action OnAccountInfoRefresh;
		public event OnErrorDelegate OnAccountInfoRefreshError;

		/// <summary>
		/// Comes from the login adapter, which received the number in the constructor.
		/// </summary>
		public uint Number {
			get {
				return loginRequestAdapter.Number;
			}
		}
		public string Name {
			get {
				return accountRequestAdapter.Inner.Name;
			}
		}
		public string Phone {
			get {
				return accountRequestAdapter.Inner.Phone;
			}
		}
		public string Address {
			get {
				return accountRequestAdapter.Inner.Address;
			}
		}
		public string Email {
			get {
				return accountRequestAdapter.Inner.Email;
			}
		}
		public string AccountingType {
			get {
				return accountRequestAdapter.Inner.AccountingType;
			}
		}
		public int TenantCount {
			get {
				return accountRequestAdapter.Inner.TenantCount;
			}
		}
		public float HeatedSquare {
			get {
				return accountRequestAdapter.Inner.HeatedSquare;
			}
		}
		public int MainGasMeterId {
			get {
				return accountRequestAdapter.Inner.MainGasMeterId;
			}
		}
		public string MainGasMeterName {
			get {
				return accountRequestAdapter.Inner.MainGasMeterName;
			}
		}
		/// <summary>
		/// Returns the array held by the inner adapter as is, without copying it here.
		/// </summary>
		public uint[] AnotherAccountNumbers {
			get {
				return accountRequestAdapter.Inner.AnotherAccountNumbers;
			}
		}

		/// <summary>
		/// Each Save* method persists one adapter's cached data and leaves the others untouched.
		/// </summary>
		public void SaveAccountOneCInfo() {
			accountOneCRequestAdapter.Save();
		}

		private void AccountOneCDataManager_OnError(IRequestAdapter dm, string error) {
			OnAccountInfoOneCRefreshError?.Invoke(error);
		}

		private void AccountOneCDataManager_OnRefresh(IRequestAdapter dm) {
			OnAccountOneCInfoRefresh?.Invoke();
		}

		public DateTime? MainGasMeterLastInspectionDate { // Последняя проверка ВКГО:
			get {
				return accountOneCRequestAdapter.Inner.MainGasMeterLastInspectionDate;
			}
		}

		public DateTime? MainGasMeterNextInspectionDate { // Следующая проверка ВКГО:
			get {
				return accountOneCRequestAdapter.Inner.MainGasMeterNextInspectionDate;
			}
		}

		public decimal? MainGasMeterLastIndicationValue { // Последние показания по ВКГО:

			get {
				return accountOneCRequestAdapter.Inner.MainGasMeterLastIndicationValue;
			}
		}

		public DateTime? MainGasMeterLastIndicationDate {
			get {
				return accountOneCRequestAdapter.Inner.MainGasMeterLastIndicationDate;
			}
		}

		public DateTime? LastInventoryDate { // Дата последней инвентаризации
			get {
				return accountOneCRequestAdapter.Inner.LastInventoryDate;
			}
		}

		public Task RefreshAccountOneCInfo() {
			return accountOneCRequestAdapter.Refresh();
		}

		/// <summary>
		/// Like the other Is*Refreshing properties, this is true only while the wrapper's status
		/// equals refreshing.
		/// </summary>
		public bool IsAccountOneCRefreshing {
			get {
				return accountOneCRequestAdapter.Status == EDataStatus.refreshing;
			}
		}
		public DateTime LastAccountOneCInfoRefreshTime {
			get {
				return accountOneCRequestAdapter.LastRefreshTime;
			}
		}
		public event Action OnAccountOneCInfoRefresh;
		public event OnErrorDelegate OnAccountInfoOneCRefreshError;

		public void SaveVDGOInfo() {
			vdgoRequestAdapter.Save();
		}
		public string LastVDGODateStr {
			get {
				return vdgoRequestAdapter.Inner.LastVDGODateStr;
			}
		}
		public string NextVDGODateStr {
			get {
				return vdgoRequestAdapter.Inner.NextVDGODateStr;
			}
		}
		public string VDGOInfoText {
			get {
				return vdgoRequestAdapter.Inner.VDGOInfoText;
			}
		}
		private void VdgoDataManager_OnError(IRequestAdapter dm, string error) {
			OnVDGOInfRefreshError?.Invoke(error);

		}
		private void VdgoDataManager_OnRefresh(IRequestAdapter dm) {
			OnVDGOInfoRefresh?.Invoke();
		}
		public Task RefreshVDGOInfo() {
			return vdgoRequestAdapter.Refresh();
		}
		public bool IsVDGORefreshing {
			get {
				return vdgoRequestAdapter.Status == EDataStatus.refreshing;
			}
		}
		public DateTime LastVDGOInfoRefreshTime {
			get {
				return vdgoRequestAdapter.LastRefreshTime;
			}
		}
		public event Action OnVDGOInfoRefresh;
		public event OnErrorDelegate OnVDGOInfRefreshError;

		public void SaveCalculationState() {
			calcStateRequestAdapter.Save();
		}
		public DateTime? CalculationMonth {
			get {
				return calcStateRequestAdapter.Inner.CalculationMonth;
			}
		}
		public decimal InitialBalance {
			get {
				return calcStateRequestAdapter.Inner.InitialBalance;
			}
		}
		public decimal? Charged {
			get {
				return calcStateRequestAdapter.Inner.Charged;
			}
		}
		public decimal? Paid {
			get {
				return calcStateRequestAdapter.Inner.Paid;
			}
		}
		public decimal? Recalculated {
			get {
				return calcStateRequestAdapter.Inner.Recalculated;
			}
		}
		public decimal FinalBalance {
			get {
				return calcStateRequestAdapter.Inner.FinalBalance;
			}
		}
		private void CalcStateDataManager_OnError(IRequestAdapter dm, string error) {
			OnCalcStateRefreshError?.Invoke(error);
		}
		private void CalcStateDataManager_OnRefresh(IRequestAdapter dm) {
			OnCalcStateRefresh?.Invoke();
		}
		public Task RefreshCalcState() {
			return calcStateRequestAdapter.Refresh();
		}
		public DateTime LastCalcStateRefreshTime {
			get {
				return calcStateRequestAdapter.LastRefreshTime;
			}
		}
		public bool IsCalcStateRefreshing {
			get {
				return calcStateRequestAdapter.Status == EDataStatus.refreshing;
			}
		}
		/// <summary>
		/// True only when the status is exactly ready. Refreshing, canceled or any other status
		/// reads as false.
		/// </summary>
		public bool IsCalcStateDataReady {
			get {
				return calcStateRequestAdapter.Status == EDataStatus.ready;
			}
		}
		public event Action OnCalcStateRefresh;
		public event OnErrorDelegate OnCalcStateRefreshError;

		private void BalanceHistoryRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnBalanceHistoryRefresh?.Invoke();
		}

		private void BalanceHistoryRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnBalanceHistoryRefreshError?.Invoke(error);
		}

		public IReadOnlyList<ServiceInfo> GetListServiceInfo() {
			return balanceHistoryRequestAdapter.Inner.GetListServiceInfo();
		}
		public event Action OnBalanceHistoryRefresh;
		public event OnErrorDelegate OnBalanceHistoryRefreshError;

		/// <summary>
		/// Any in-progress load-next is cancelled first, because this call restarts the list from
		/// the beginning. An in-progress refresh from the beginning is not cancelled, and Refresh
		/// is called again. The refresh type and the date filter are set before Refresh. With both
		/// dates omitted, null is passed for each.
		/// </summary>
		public Task RefreshBalanceHistory(DateTime? startDate = null, DateTime? endDate = null) {
			if (balanceHistoryRequestAdapter.Status == EDataStatus.refreshing && balanceHistoryRequestAdapter.Inner.RefreshType == ERefreshType.loadNext) {
				balanceHistoryRequestAdapter.Cancel();
			}
			balanceHistoryRequestAdapter.Inner.SetRefreshType(ERefreshType.refreshBegin);
			balanceHistoryRequestAdapter.Inner.SetFilterDate(startDate, endDate);
			return balanceHistoryRequestAdapter.Refresh();
		}

		/// <summary>
		/// If a refresh from the beginning is running, the call returns a completed task and sends
		/// no request. The page is dropped rather than queued, so the caller must ask again later.
		/// The date filter is not touched, so the values last given to RefreshBalanceHistory still
		/// apply.
		/// </summary>
		public Task LoadNextBalanceHistory() {
			if (balanceHistoryRequestAdapter.Status == EDataStatus.refreshing && balanceHistoryRequestAdapter.Inner.RefreshType == ERefreshType.refreshBegin) {
				return Task.CompletedTask;
			}
			balanceHistoryRequestAdapter.Inner.SetRefreshType(ERefreshType.loadNext);
			return balanceHistoryRequestAdapter.Refresh();
		}

		public DateTime LastBlanceHistoryRefreshTime {
			get {
				return balanceHistoryRequestAdapter.LastRefreshTime;
			}
		}
		public bool IsBalanceHistoryRefreshing {
			get {
				// A canceled status also counts as refreshing here, so the history keeps reporting
				// busy after a cancel until the adapter's status moves on.
				// IsPaymentsInfoRefreshing does not count canceled.
				return balanceHistoryRequestAdapter.Status == EDataStatus.refreshing || balanceHistoryRequestAdapter.Status == EDataStatus.canceled;
			}
		}

		public ServiceInfo GetServiceInfo(Guid id) {
			return balanceHistoryRequestAdapter.Inner.GetServiceInfo(id);
		}

		/// <summary>
		/// A running request is cancelled before the inner data is reset.
		/// </summary>
		public void ResetBalanceHistory() {
			if (balanceHistoryRequestAdapter.Status == EDataStatus.refreshing) {
				balanceHistoryRequestAdapter.Cancel();
			}
			balanceHistoryRequestAdapter.Inner.Reset();
		}

		public IReadOnlyList<PaymentInfo> GetListPaymentInfo() {
			return paymentInfoRequestAdapter.Inner.GetListPaymentInfo();
		}

		/// <summary>
		/// Follows the same rules as RefreshBalanceHistory, without a date filter: a pending
		/// load-next is cancelled, and the type is reset to a refresh from the beginning.
		/// </summary>
		public Task RefreshPaymentsInfo() {
			if (paymentInfoRequestAdapter.Status == EDataStatus.refreshing && paymentInfoRequestAdapter.Inner.RefreshType == ERefreshType.loadNext) {
				paymentInfoRequestAdapter.Cancel();
			}
			paymentInfoRequestAdapter.Inner.SetRefreshType(ERefreshType.refreshBegin);
			return paymentInfoRequestAdapter.Refresh();
		}
		/// <summary>
		/// Dropped without a request while a refresh from the beginning is running, as in
		/// LoadNextBalanceHistory.
		/// </summary>
		public Task LoadNextPaymentsInfo() {
			if (paymentInfoRequestAdapter.Status == EDataStatus.refreshing && paymentInfoRequestAdapter.Inner.RefreshType == ERefreshType.refreshBegin) {
				return Task.CompletedTask;
			}
			paymentInfoRequestAdapter.Inner.SetRefreshType(ERefreshType.loadNext);
			return paymentInfoRequestAdapter.Refresh();
		}

		/// <summary>
		/// A running request is cancelled before the inner list is reset.
		/// </summary>
		public void ResetPaymentsInfo() {
			if (paymentInfoRequestAdapter.Status == EDataStatus.refreshing) {
				paymentInfoRequestAdapter.Cancel();
			}
			paymentInfoRequestAdapter.Inner.Reset();
		}

		public bool IsPaymentsInfoRefreshing {
			get {
				return paymentInfoRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public DateTime LastPaymentsInfoRefreshTime {
			get {
				return paymentInfoRequestAdapter.LastRefreshTime;
			}
		}

		private void PaymentInfoRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnPaymentsInfoRefreshError?.Invoke(error);
		}

		private void PaymentInfoRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnPaymentsInfoRefresh?.Invoke();
		}

		public event Action OnPaymentsInfoRefresh;
		public event OnErrorDelegate OnPaymentsInfoRefreshError;

		private void RegisterMeterDataRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnRegisterMeterDataError?.Invoke(error);
		}

		private void RegisterMeterDataRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnRegisterMeterData?.Invoke();
		}

		/// <summary>
		/// The meter id and value are stored on the inner adapter before Refresh sends them. That
		/// adapter was constructed with gasMetersRequestAdapter.
		/// </summary>
		public Task RegisterMeterData(int meterId, decimal value) {
			registerMeterDataRequestAdapter.Inner.SetNewData(meterId, value);
			return registerMeterDataRequestAdapter.Refresh();
		}

		public event Action OnRegisterMeterData;
		public event OnErrorDelegate OnRegisterMeterDataError;

		public bool IsRegisterMeterDataInProgress {
			get {
				return registerMeterDataRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public void SaveGasMeters() {
			gasMetersRequestAdapter.Save();
		}

		private void GasMetersRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnGasMeterRefreshError?.Invoke(error);
		}

		private void GasMetersRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnGasMeterRefresh?.Invoke();
		}

		public Task RefreshGasMeters() {
			return gasMetersRequestAdapter.Refresh();
		}

		public bool IsGasMetersRefreshing {
			get {
				return gasMetersRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public DateTime LastGasMetersRefreshTime {
			get {
				return gasMetersRequestAdapter.LastRefreshTime;
			}
		}

		public event Action OnGasMeterRefresh;
		public event OnErrorDelegate OnGasMeterRefreshError;

		public IReadOnlyList<MeterInfo> GetListMeterInfo() {
			return gasMetersRequestAdapter.Inner.GetListMeterInfo();
		}
		public MeterInfo GetMeterInfo(int id) {
			return gasMetersRequestAdapter.Inner.GetMeterInfo(id);
		}

		/// <summary>
		/// Enables or disables only the periodic feedback refresh. No other adapter in this class
		/// is wrapped for auto refresh.
		/// </summary>
		public bool EnableAutoUpdateCallbacks {
			get {
				return feedbackRequestAdapter.Enabled;
			}
			set {
				feedbackRequestAdapter.Enabled = value;
			}
		}

		internal FeedbackManager FeedbackManager { get; private set; }

		/// <summary>
		/// The first page goes through the auto-refresh wrapper, and further pages go through the
		/// separate load-next adapter. Their statuses are reported by IsCallbacksRefreshing and
		/// IsCallbacksLoadingNext respectively.
		/// </summary>
		public Task RefreshCallbacks() {
			return feedbackRequestAdapter.Refresh();
		}

		public Task LoadNextCallbacks() {
			return feedbackLoadNextRequestAdapter.Refresh();
		}

		public void SaveCallbacks() {
			FeedbackManager.Save();
		}

		/// <summary>
		/// Running requests on both feedback adapters are cancelled before anything is reset. Then
		/// both inner feedback adapters and the FeedbackManager are reset, leaving none of them
		/// holding old pages.
		/// </summary>
		public void ResetCallbacks() {
			if (feedbackLoadNextRequestAdapter.Status == EDataStatus.refreshing) {
				feedbackLoadNextRequestAdapter.Cancel();
			}
			if (feedbackRequestAdapter.Status == EDataStatus.refreshing) {
				feedbackRequestAdapter.Cancel();
			}
			feedbackLoadNextRequestAdapter.Inner.Reset();
			feedbackRequestAdapter.Inner.Inner.Reset();
			FeedbackManager.Reset();
		}

		public bool IsCallbacksRefreshing {
			get {
				return feedbackRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public bool IsCallbacksDataLoaded {
			get {
				return feedbackRequestAdapter.IsDataLoaded;
			}
		}

		public bool IsCallbacksLoadingNext {
			get {
				return feedbackLoadNextRequestAdapter.Status == EDataStatus.refreshing;
			}
		}

		public DateTime LastCallbacksRefreshTime {
			get {
				return feedbackRequestAdapter.LastRefreshTime;
			}
		}

		/// <summary>
		/// The callback queries below are answered by FeedbackManager, not by the request adapters.
		/// </summary>
		public CallbackPair GetPairForAnswer(MessageInfo answer) {
			return FeedbackManager.GetPairForAnswer(answer);
		}

		public IReadOnlyList<CallbackPair> GetCallbacksList() {
			return FeedbackManager.GetCallbacksList();
		}

		public IReadOnlyList<CallbackPair> GetClientCallbacksList() {
			return FeedbackManager.GetClientCallbacksList();
		}

		/// <summary>
		/// These accessors store the subscription on FeedbackManager itself. RemoveEvents and
		/// Dispose therefore do not clear these four events; they go away only through
		/// FeedbackManager.Dispose.
		/// </summary>
		public event Action<CallbackPair> OnCallbackAdd {
			add { FeedbackManager.OnCallbackAdd += value; }
			remove { FeedbackManager.OnCallbackAdd -= value; }
		}
		public event Action<CallbackPair> OnAnswerAdd {
			add { FeedbackManager.OnAnswerAdd += value; }
			remove { FeedbackManager.OnAnswerAdd -= value; }
		}
		public event Action<CallbackPair> OnQuestionAdd {
			add { FeedbackManager.OnQuestionAdd += value; }
			remove { FeedbackManager.OnQuestionAdd -= value; }
		}
		public event Action<CallbackPair> OnCallbackUpdate {
			add { FeedbackManager.OnCallbackUpdate += value; }
			remove { FeedbackManager.OnCallbackUpdate -= value; }
		}

		private void FeedbackRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnCallbacksRefreshError?.Invoke(error);
		}

		private void FeedbackRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnCallbacksRefresh?.Invoke();
		}

		private void FeedbackLoadNextRequestAdapter_OnError(IRequestAdapter dm, string error) {
			OnCallbacksLoadNextError?.Invoke(error);
		}

		private void FeedbackLoadNextRequestAdapter_OnRefresh(IRequestAdapter dm) {
			OnCallbacksLoadNext?.Invoke();
		}

		public event Action OnCallbacksRefresh;
		public event OnErrorDelegate OnCallbacksRefreshError;
		public event Action OnCallbacksLoadNext;
		public event OnErrorDelegate OnCallbacksLoadNextError;
		public event Action<CallbackPair> OnCallbackSend;
		public event OnErrorDelegate OnCallbackSendError;

		/// <summary>
		/// The question is added to FeedbackManager first, and the pair is returned at once, before
		/// the server answers. Each call creates its own adapter. It is not put in listAdapters and
		/// gets no adapter id, and whichever handler runs disposes it. On success, OnCallbackSend
		/// subscribers run before cb.Id and the Send flags are assigned, and
		/// FeedbackManager.CallbackSend runs after them. On error, OnCallbackSendError runs first,
		/// then the flags are set, then FeedbackManager is told.
		/// </summary>
		public CallbackPair SendQuestion(string text) {
			CallbackPair cb = FeedbackManager.AddQuestion(text);
			var request = new SessionRefreshRequestAdapter<ReqisterNewFeedbackRequestAdapter>(this, loginRequestAdapter, new ReqisterNewFeedbackRequestAdapter(this, text));
			request.OnError += delegate (IRequestAdapter r, string error) {
				OnCallbackSendError?.Invoke(error);
				cb.Question.Send = false;
				cb.Question.IsSentError = true;
				FeedbackManager.CallbackSentError(cb, error);
				request.Dispose();
			};
			request.OnRefresh += delegate (IRequestAdapter r) {
				OnCallbackSend?.Invoke(cb);
				cb.Id = request.Inner.FeedbackId;
				cb.Question.Send = true;
				cb.Question.IsSentError = false;
				FeedbackManager.CallbackSend(cb);
				request.Dispose();
			};
			// The refresh task is not awaited, so SendQuestion returns immediately. Its outcome
			// reaches callers only through the two handlers above.
			request.Refresh().ConfigureAwait(false);
			return cb;
		}

		/// <summary>
		/// The list keeps arrival order for GetListRequests, and the dictionary finds the same
		/// objects by Guid. AddRequest is the only method that fills them, so the two always hold
		/// the same entries.
		/// </summary>
		private List<RequestInfo> listRequests = new List<RequestInfo>();
		private Dictionary<Guid, RequestInfo> dictRequests = new Dictionary<Guid, RequestInfo>();
		/// <summary>
		/// A request whose Guid is already known is ignored, and no OnRequestAdd event is raised.
		/// </summary>
		public void AddRequest(RequestInfo ri) {
			if (!dictRequests.ContainsKey(ri.Guid)) {
				listRequests.Add(ri);
				dictRequests.Add(ri.Guid, ri);
				OnRequestAdd?.Invoke(ri);
			}
		}
		/// <summary>
		/// An unknown Guid is ignored, and no event is raised.
		/// </summary>
		public void RequestChangeStatus(Guid guid, ERequestStatus newStatus) {
			RequestInfo ri = null;
			if (dictRequests.TryGetValue(guid, out ri)) {
				ri.SetStatus(newStatus);
				OnRequestChange?.Invoke(ri);
			}
		}
		public event Action<RequestInfo> OnRequestAdd;
		public event Action<RequestInfo> OnRequestChange;

		/// <summary>
		/// Returns the live list behind a read-only interface, so requests added later show up
		/// through the same reference.
		/// </summary>
		public IReadOnlyList<RequestInfo> GetListRequests() {
			return listRequests;
		}

		/// <summary>
		/// Mirrors the request collections: the list keeps arrival order, the dictionary finds by
		/// Guid, and duplicates are skipped without raising an event.
		/// </summary>
		private List<DeclarationInfo> listDeclarations = new List<DeclarationInfo>();
		private Dictionary<Guid, DeclarationInfo> dictDeclarations = new Dictionary<Guid, DeclarationInfo>();
		public void AddDeclaration(DeclarationInfo di) {
			if (!dictDeclarations.ContainsKey(di.Guid)) {
				listDeclarations.Add(di);
				dictDeclarations.Add(di.Guid, di);
				OnDeclarationAdd?.Invoke(di);
			}
		}
		/// <summary>
		/// As with requests, an unknown Guid leaves everything unchanged and raises nothing.
		/// </summary>
		public void DeclarationChangeStatus(Guid guid, EDeclarationStatus newStatus) {
			DeclarationInfo di = null;
			if (dictDeclarations.TryGetValue(guid, out di)) {
				di.SetStatus(newStatus);
				OnDeclarationChange?.Invoke(di);
			}
		}

		public event Action<DeclarationInfo> OnDeclarationAdd;
		public event Action<DeclarationInfo> OnDeclarationChange;

		public IReadOnlyList<DeclarationInfo> GetListDeclarations() {
			return listDeclarations;
		}
		/// <summary>
		/// Lets adapters ask the owning AccountManager to log this account in again.
		/// </summary>
		internal void NeedRelogin() {
			parentManager.NeedRelogin(this);
		}

		public PaymentManager PaymentManager { get; private set; }

		public bool IsDisposed { get; private set; }
		/// <summary>
		/// Clears only part of the public events. The hard delivery update, VDGO, gas meter,
		/// payments and balance-history events stay attached until Dispose clears them. The
		/// feedback events forwarded to FeedbackManager are not touched here.
		/// </summary>
		internal void RemoveEvents() {
			OnLogin = null;
			OnLoginError = null;
			OnRequestAdd = null;
			OnRequestChange = null;
			OnDeclarationAdd = null;
			OnDeclarationChange = null;
			OnAccountInfoRefresh = null;
			OnAccountInfoRefreshError = null;
			OnAccountOneCInfoRefresh = null;
			OnAccountInfoOneCRefreshError = null;
			OnCalcStateRefresh = null;
			OnCalcStateRefreshError = null;
			OnEmailChange = null;
			OnEmailChangeError = null;
			OnPasswordChange = null;
			OnPasswordChangeError = null;
			OnRegisterMeterData = null;
			OnRegisterMeterDataError = null;
			OnCallbacksRefresh = null;
			OnCallbacksRefreshError = null;
			OnCallbacksLoadNext = null;
			OnCallbacksLoadNextError = null;
			OnCallbackSend = null;
			OnCallbackSendError = null;
			OnDeliverySettingsRefresh = null;
			OnDeliverySettingsRefreshError = null;
			OnUpdateDeliverySettingsSoftRefresh = null;
			OnUpdateDeliverySettingsSoftRefreshError = null;
			OnColorSchemeChange = null;
			OnMiniatureChanged = null;
		}
		/// <summary>
		/// Calling Dispose again returns at once. IsDisposed is set first, and Login checks it.
		/// Subscribers are cleared before the adapters in listAdapters are disposed in list order,
		/// followed by FeedbackManager and PaymentManager. The handlers attached in the constructor
		/// stay on the adapters, but the public events they raise are empty by then.
		/// </summary>
		public void Dispose() {
			if (IsDisposed) {
				return;
			}
			IsDisposed = true;
			RemoveEvents();
			OnUpdateDeliverySettingsHardRefresh = null;
			OnUpdateDeliverySettingsHardRefreshError = null;
			OnVDGOInfoRefresh = null;
			OnVDGOInfRefreshError = null;
			OnGasMeterRefresh = null;
			OnGasMeterRefreshError = null;
			OnPaymentsInfoRefresh = null;
			OnPaymentsInfoRefreshError = null;
			OnBalanceHistoryRefresh = null;
			OnBalanceHistoryRefreshError = null;
			foreach (var ra in listAdapters) {
				ra.Dispose();
			}
			FeedbackManager.Dispose();
			PaymentManager.Dispose();
		}

		const string LOG_TAG = "Account";

		/// <summary>
		/// Stores only the Guid, number, miniature path and color scheme, with the scheme as an
		/// int. Adapter data is persisted through the separate Save* methods. SaveAsync is not
		/// awaited, so Save returns before the write finishes.
		/// </summary>
		public void Save() {
			var accountSave = new AccountSave();
			accountSave.Guid = Guid;
			accountSave.Number = Number;
			accountSave.MiniaturePath = miniaturePath;
			accountSave.ColorScheme = (int)ColorScheme;
			AppLk.Storage.SaveAsync(accountSave);
		}
		/// <summary>
		/// Finds the stored record by Guid. If none matches, the current miniature and color scheme
		/// are kept. The stored int is cast back to EColorScheme with no range check.
		/// </summary>
		public void Load() {
			AccountSave accountSave = AppLk.Storage.Load<AccountSave>(acc => acc.Guid == Guid);
			if (accountSave != null) {
				miniaturePath = accountSave.MiniaturePath;
				_ColorScheme = (EColorScheme)accountSave.ColorScheme;
			}
			// Every adapter loads its own stored data, then FeedbackManager loads. The calc-state
			// age check below runs only after this.
			foreach (var ra in listAdapters) {
				ra.Load();
			}
			FeedbackManager.Load();
			// TimeSpan(1,0,0,0) is one day, measured against local time. A last refresh 30 hours
			// ago is more than 24 hours, so a refresh starts; one 20 hours ago starts nothing. The
			// task is not awaited, so the result arrives through OnCalcStateRefresh or
			// OnCalcStateRefreshError.
			if ((DateTime.Now - LastCalcStateRefreshTime) > new TimeSpan(1, 0, 0, 0)) {
				RefreshCalcState();
			}
		}

		/// <summary>
		/// Builds a new, empty list on every call.
		/// </summary>
		public List<FenreLio.Store.SaveOperation> GetSaveOperations() {
			return new List<FenreLio.Store.SaveOperation>();
		}
	}
}
