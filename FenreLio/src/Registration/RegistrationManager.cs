/*
 * Drives one registration record through its lifecycle using four request adapters that share that
 * same RegistrationInfo instance: submit or specify, status query, full-data query and completion.
 * Adapter success and error callbacks update the record's status and error fields, save the record
 * and are re-raised as this class's own events. Load or LoadAsync must run first, because Init
 * creates the adapters and the record. Before that the adapter fields are null. Unless DisableSave
 * is set, every callback persists the record through AppLk.Storage.
 */
using FenreLio.RequestAdapter;
using FenreLio.Store;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenreLio.Registration
{
    public class RegistrationManager : IStored, IDisposable
    {
        /// <summary>
        /// Makes Dispose run once and turns CancelUpdate into a no-op afterwards.
        /// </summary>
        private bool disposed = false;

        private RegistrationInfo registrationData;
        private RegistrationRequestAdapter registrationAdapter;
        private CompleteRegistrationRequestAdapter completeRegistrationAdapter;
        private GetRegistrationStatusRequestAdapter getRegistrationStatusAdapter;
        private GetRegistrationRequestAdapter getRegistrationAdapter;

        public RegistrationManager()
        {
        }

        /// <summary>
        /// Every adapter is built around the same record instance, so results an adapter writes
        /// into it are what Status, ErrorCode and the other properties read back. A null argument
        /// (nothing stored yet) gives a fresh record whose status is unknown.
        /// </summary>
        private void Init(RegistrationInfo regInfo = null)
        {
            if (regInfo != null)
            {
                registrationData = regInfo;
            }
            else
            {
                registrationData = new RegistrationInfo();
            }
            // Status changes made directly on the record, for example by an adapter, are forwarded
            // through this manager's OnChangeStatus.
            registrationData.OnChangeStatus += RegistrationData_OnChangeStatus;

            registrationAdapter = new RegistrationRequestAdapter(registrationData);
            registrationAdapter.OnError += RegistrationAdapter_OnError;
            registrationAdapter.OnRefresh += RegistrationAdapter_OnRefresh;

            getRegistrationStatusAdapter = new GetRegistrationStatusRequestAdapter(registrationData);
            getRegistrationStatusAdapter.OnError += GetRegistrationStatusAdapter_OnError;
            getRegistrationStatusAdapter.OnRefresh += GetRegistrationStatusAdapter_OnRefresh;

            getRegistrationAdapter = new GetRegistrationRequestAdapter(registrationData);
            getRegistrationAdapter.OnError += GetRegistrationAdapter_OnError;
            getRegistrationAdapter.OnRefresh += GetRegistrationAdapter_OnRefresh;

            completeRegistrationAdapter = new CompleteRegistrationRequestAdapter(registrationData);
            completeRegistrationAdapter.OnError += CompleteRegistrationAdapter_OnError;
            completeRegistrationAdapter.OnRefresh += CompleteRegistrationAdapter_OnRefresh;
        }

        private void RegistrationData_OnChangeStatus(ERegistrationStatus status)
        {
            OnChangeStatus?.Invoke(status);
        }

        /// <summary>
        /// The old adapters are disposed and the old record is unhooked, so its later changes no
        /// longer reach this manager's subscribers. Init then creates an empty record, and that
        /// record is saved.
        /// </summary>
        public void ResetState()
        {
            registrationAdapter.Dispose();
            getRegistrationStatusAdapter.Dispose();
            getRegistrationAdapter.Dispose();
            completeRegistrationAdapter.Dispose();

            registrationData.OnChangeStatus -= RegistrationData_OnChangeStatus;
            Init(null);

            Save();
        }

        /// <summary>
        /// Writes through to the shared record. Nothing happens when the value is unchanged.
        /// </summary>
        public ERegistrationStatus Status
        {
            get { return registrationData.Status; }
            set
            {
                if (registrationData.Status != value)
                {
                    registrationData.Status = value;
                    OnChangeStatus?.Invoke(registrationData.Status);
                }
            }
        }

        /// <summary>
        /// True while any of the four adapters is refreshing. The public commands use it to ignore
        /// calls that would overlap a running request.
        /// </summary>
        public bool IsRequestInProgress
        {
            get 
            { 
                return 
                    registrationAdapter.Status == EDataStatus.refreshing || 
                    getRegistrationStatusAdapter.Status == EDataStatus.refreshing ||
                    getRegistrationAdapter.Status == EDataStatus.refreshing ||
                    completeRegistrationAdapter.Status == EDataStatus.refreshing; 
            }
        }

        public bool IsCompleteRegistrationInProgress
        {
            get
            {
                return completeRegistrationAdapter.Status == EDataStatus.refreshing;
            }
        }

        /// <summary>
        /// Covers both the status-only query and the full-data query that UpdateRegistrationStatus
        /// may chain after it.
        /// </summary>
        public bool IsUpdatingStatus
        {
            get
            {
                return getRegistrationStatusAdapter.Status == EDataStatus.refreshing || getRegistrationAdapter.Status == EDataStatus.refreshing;
            }
        }

        /// <summary>
        /// Copies every field onto the shared record and then sends it through the registration
        /// adapter. A call made while any request is running is silently dropped. The adapter's
        /// LastRequestWasCreate later tells whether this went out as a new request or as a
        /// specification.
        /// </summary>
        public async Task NewOrSpecifyRegistrationRequest(string accountNumber, string name, string email, string phone,
                                                                int cityId, string cityName, int streetId, string streetName, string house,
                                                                string building, string apartment,
                                                                string passSeries, string passNumber, DateTime passIssueDate, string passIssueManagment,
                                                                string abonentComment)
        {
            if (IsRequestInProgress)
            {
                return;
            }

            registrationData.AccountNumber = accountNumber;
            registrationData.Name = name;
            registrationData.Email = email;
            registrationData.Phone = phone;
            registrationData.CityId = cityId;
            registrationData.CityName = cityName;
            registrationData.StreetId = streetId;
            registrationData.StreetName = streetName;
            registrationData.House = house;
            registrationData.Building = building;
            registrationData.Apartment = apartment;
            registrationData.PassSeries = passSeries;
            registrationData.PassNumber = passNumber;
            registrationData.PassIssueDate = passIssueDate;
            registrationData.PassIssueManagment = passIssueManagment;
            registrationData.AbonentComment = abonentComment;

            await registrationAdapter.Refresh(null);
        }

        /// <summary>
        /// The in-progress check comes first, so a call during another request returns quietly even
        /// when the status is not approved. Outside approved, the call throws
        /// InvalidOperationException.
        /// </summary>
        public async Task CompleteRegistration(string password)
        {
            if (IsRequestInProgress)
            {
                return;
            }

            if (Status == ERegistrationStatus.approved)
            {
                completeRegistrationAdapter.Password = password;
                await completeRegistrationAdapter.Refresh(null);
            }
            else
            {
                throw new InvalidOperationException("Can't send complete request in this state!");
            }
        }

        /// <summary>
        /// Status is set only once the record holds a RequestGuid. Automatic approval gives
        /// approved. Otherwise a create gives newRequest and a specification gives specifiedSended.
        /// </summary>
        private void RegistrationAdapter_OnRefresh(IRequestAdapter ra)
        {
            ErrorCode = 0;
            ErrorMessage = null;

            if (registrationData.RequestGuid != null)
            {
                if (!registrationAdapter.IsAutomaticApproverd)
                {
                    if (registrationAdapter.LastRequestWasCreate)
                        Status = ERegistrationStatus.newRequest;
                    else
                        Status = ERegistrationStatus.specifiedSended;
                }
                else
                {
                    Status = ERegistrationStatus.approved;
                }
            }

            Save();

            OnRequestComplete?.Invoke(ra);
        }

        /// <summary>
        /// Same error pattern as the other adapters: the adapter's code and message are copied onto
        /// the record, saved, then passed on through OnError.
        /// </summary>
        private void RegistrationAdapter_OnError(IRequestAdapter ra, string error)
        {
            ErrorCode = ra.ErrorCode;
            ErrorMessage = ra.ErrorMessage;
            Save();
            OnError?.Invoke(ra, error);
        }

        /// <summary>
        /// Skipped when there is no RequestGuid or the status is complete or unknown. The cheap
        /// status query runs first. The full data is fetched only when the status changed or
        /// forceGetFullData is set, and the new status is needSpecify, rejected or invitedToOffice.
        /// For example, newRequest turning into rejected triggers the full fetch. A newRequest that
        /// stays newRequest, with no force, stops after the status query.
        /// </summary>
        public async Task UpdateRegistrationStatus(bool forceGetFullData = false)
        {
            if (IsRequestInProgress)
            {
                return;
            }

            if (registrationData.RequestGuid != null && Status != ERegistrationStatus.complete && Status != ERegistrationStatus.unknown)
            {
                var oldStatus = this.Status;
                // можно спросить только статус
                await getRegistrationStatusAdapter.Refresh(null);

                // но бывает что нужно спросить все данные
                if (this.Status != oldStatus || forceGetFullData)
                {
                    // такие статусы считаем, что нам нужно обновить и данные
                    if (this.Status == ERegistrationStatus.needSpecify || this.Status == ERegistrationStatus.rejected || this.Status == ERegistrationStatus.invitedToOffice)
                    {
                        // Checked again because the awaited status query works on the shared
                        // record.
                        if (registrationData.RequestGuid != null)
                        {
                            await getRegistrationAdapter.Refresh(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// No status is assigned here. UpdateRegistrationStatus reads the status from the shared
        /// record after this query returns.
        /// </summary>
        private void GetRegistrationStatusAdapter_OnRefresh(IRequestAdapter ra)
        {
            ErrorCode = 0;
            ErrorMessage = null;
            Save();
            OnRequestComplete?.Invoke(ra);
        }

        private void GetRegistrationStatusAdapter_OnError(IRequestAdapter ra, string error)
        {
            ErrorCode = ra.ErrorCode;
            ErrorMessage = ra.ErrorMessage;
            Save();
            OnError?.Invoke(ra, error);
        }

        private void GetRegistrationAdapter_OnRefresh(IRequestAdapter ra)
        {
            ErrorCode = 0;
            ErrorMessage = null;
            Save();
            OnRequestComplete?.Invoke(ra);
        }

        private void GetRegistrationAdapter_OnError(IRequestAdapter ra, string error)
        {
            ErrorCode = ra.ErrorCode;
            ErrorMessage = ra.ErrorMessage;
            Save();
            OnError?.Invoke(ra, error);
        }

        /// <summary>
        /// Setting complete also makes UpdateRegistrationStatus skip all later queries for this
        /// record.
        /// </summary>
        private void CompleteRegistrationAdapter_OnRefresh(IRequestAdapter ra)
        {
            ErrorCode = 0;
            ErrorMessage = null;
            Status = ERegistrationStatus.complete;
            Save();
            OnRequestComplete?.Invoke(ra);
        }

        private void CompleteRegistrationAdapter_OnError(IRequestAdapter ra, string error)
        {
            ErrorCode = ra.ErrorCode;
            ErrorMessage = ra.ErrorMessage;
            Save();
            OnError?.Invoke(ra, error);
        }

        /// <summary>
        /// Cancels the submit and both query adapters. The completion request is not cancelled
        /// here. The null checks let this be called before Load.
        /// </summary>
        public void CancelUpdate()
        {
            if (disposed)
            {
                return;
            }

            if (registrationAdapter != null)
            {
                registrationAdapter.Cancel();
            }
            if (getRegistrationStatusAdapter != null)
            {
                getRegistrationStatusAdapter.Cancel();
            }
            if (getRegistrationAdapter != null)
            {
                getRegistrationAdapter.Cancel();
            }
        }

        /// <summary>
        /// Clearing the three events drops every subscriber reference held by this manager.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            registrationAdapter.Dispose();
            getRegistrationStatusAdapter.Dispose();
            getRegistrationAdapter.Dispose();
            completeRegistrationAdapter.Dispose();

            OnError = null;
            OnChangeStatus = null;
            OnRequestComplete = null;
        }

        public delegate void OnErrorDelegate(IRequestAdapter ra, string error);
        public event OnErrorDelegate OnError;

        public delegate void OnRequestCompleteDelegate(IRequestAdapter ra);
        public event OnRequestCompleteDelegate OnRequestComplete;

        public event OnChangeStatusDelegate OnChangeStatus;

        /// <summary>
        /// When true, Save returns without writing, so callbacks still update the record in memory
        /// only.
        /// </summary>
        public bool DisableSave { get; set; }

        /// <summary>
        /// Declared async void, so callers continue before the write finishes and cannot await it
        /// or catch its exceptions.
        /// </summary>
        public async void Save()
        {
            if (DisableSave)
            {
                return;
            }

            await AppLk.Storage.SaveAllAsync(GetSaveOperations());
        }

        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Init runs before IsLoaded is set, so IsLoaded true means the adapters exist.
        /// </summary>
        public void Load()
        {
            RegistrationInfo newData = AppLk.Storage.Load<RegistrationInfo>();
            Init(newData);
            IsLoaded = true;
        }

        public async Task LoadAsync()
        {
            RegistrationInfo newData = await AppLk.Storage.LoadAsync<RegistrationInfo>();
            Init(newData);
            IsLoaded = true;
        }

        /// <summary>
        /// A single operation that saves the whole registration record.
        /// </summary>
        public List<SaveOperation> GetSaveOperations()
        {
            List<SaveOperation> result = new List<SaveOperation>();
            result.Add(new SaveSingleOperation<RegistrationInfo>(registrationData));

            return result;
        }

        /// <summary>
        /// Returns the live shared record rather than a copy, so it reflects later adapter results
        /// and status changes.
        /// </summary>
        public IRegistrationInfo GetRegistrationInfo()
        {
            return registrationData;
        }

        /// <summary>
        /// The error is kept on the record itself, so it is saved and reloaded with it.
        /// </summary>
        public string ErrorMessage
        {
            get { return registrationData.ErrorMessage; }
            private set { registrationData.ErrorMessage = value; }
        }

        public int ErrorCode
        {
            get { return registrationData.ErrorCode; }
            private set { registrationData.ErrorCode = value; }
        }
    }
}
