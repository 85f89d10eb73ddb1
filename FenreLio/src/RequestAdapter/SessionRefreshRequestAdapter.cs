/*
 * Wraps another request adapter so that, when the inner request fails with error code 101, the
 * session is renewed through the login adapter and the inner request is retried once. Refresh
 * keeps one running task in refreshTask, so overlapping callers await the same work. Cancel marks
 * the wrapper canceled and swaps in a fresh token source. Status and error fields belong to the
 * wrapper and are copied from the inner or login adapter when a run ends. Saving combines the
 * inner adapter's operations with a record of the wrapper's status and error.
 */
using FenreLio.Store;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio.RequestAdapter
{
	class SessionRefreshRequestAdapter<T> : IRequestAdapter
		where T : IRequestAdapter
	{
		const string LOG_TAG = "SessionRefreshRequestAdapter";
		/// <summary>
		/// The source is replaced rather than reset after a cancel, because a canceled
		/// CancellationTokenSource cannot be reused. Refresh may also substitute a caller's source
		/// and disposes the old one.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		Account accaunt;
		LoginRequestAdapter loginRequestAdapter;
		/// <summary>
		/// Holds the run in progress; GetRefreshTask clears it on every exit, and Refresh clears it
		/// again after awaiting.
		/// </summary>
		Task refreshTask;

		public SessionRefreshRequestAdapter(Account accaunt, LoginRequestAdapter loginRequestAdapter, T innerRequestAdapter)
		{
			this.accaunt = accaunt;
			this.Inner = innerRequestAdapter;
			this.loginRequestAdapter = loginRequestAdapter;
			Status = EDataStatus.notLoad;
		}

		public T Inner
		{
			get; private set;
		}
		public int ErrorCode { get; private set; }
		public string ErrorMessage { get; private set; }
		public bool IsDataLoaded
		{
			get { return Inner.IsDataLoaded; }
		}
		public bool IsSuccessful
		{
			get { return Inner.IsSuccessful; }
		}
		public DateTime LastRefreshTime
		{
			get { return Inner.LastRefreshTime; }
		}
		public DateTime LastTryTime
		{
			get { return Inner.LastTryTime; }
		}
		public EDataStatus Status { get; private set; }

		public int AdapterId
		{
			get { return Inner.AdapterId; }
		}
		public void SetAdapterId(int id)
		{
			Inner.SetAdapterId(id);
		}

		public event OnErrorDelegate OnError;
		public event OnRefreshDelegate OnRefresh;
		public void Dispose()
		{
			OnError = null;
			OnRefresh = null;
			Inner.Dispose();
		}

		public async Task Refresh(CancellationTokenSource cts = null)
		{
			// A canceled run that is still in flight is awaited first, so a new run does not
			// overlap it.
			if (refreshTask != null && Status == EDataStatus.canceled)
				await refreshTask;

			if (cts != null)
			{
				if (cancellationTokenSource != null)
				{
					cancellationTokenSource.Dispose();
					cancellationTokenSource = null;
				}

				cancellationTokenSource = cts;
			}

			// Callers that arrive during an active run await that same task instead of starting
			// another.
			if (refreshTask == null)
				refreshTask = GetRefreshTask(cancellationTokenSource);
			await refreshTask;
			refreshTask = null;
		}

		private async Task GetRefreshTask(CancellationTokenSource cts)
		{
			// Re-entry guard: a second call while refreshing returns at once without doing any
			// work.
			if (Status == EDataStatus.refreshing)
				return;
			Status = EDataStatus.refreshing;

			// If a login is already in flight, waiting for it lets the inner request use the new
			// session.
			if (loginRequestAdapter.Status == EDataStatus.refreshing)
				await loginRequestAdapter.Refresh();

			// Cancellation is checked after every await. It passes callbackInvoke false, so a
			// canceled run updates status and error fields but raises no OnError.
			if (cts.IsCancellationRequested)
			{
				RefreshError("Задача отменена", false, false);

				refreshTask = null;
				return;
			}

			string error = null;
			// A temporary handler captures the inner error message; it is detached after each call
			// so handlers do not pile up on the inner adapter.
			OnErrorDelegate errorDelegate = (dm, e) => { error = e; };

			Inner.OnError += errorDelegate;
			await Inner.Refresh();
			Inner.OnError -= errorDelegate;

			if (cts.IsCancellationRequested)
			{
				RefreshError("Задача отменена", false, false);

				refreshTask = null;
				return;
			}

			if (error != null)
			{
				// Only code 101 triggers a re-login and retry; any other error is reported as it
				// is.
				if (Inner.ErrorCode == 101)
				{
					string loginError = null;
					OnErrorDelegate loginErrorDelegate = (dm, e) => { loginError = e; };
					loginRequestAdapter.OnError += loginErrorDelegate;
					await loginRequestAdapter.Refresh(cts);
					loginRequestAdapter.OnError -= loginErrorDelegate;

					if (cts.IsCancellationRequested)
					{
						RefreshError("Задача отменена", false, false);

						refreshTask = null;
						return;
					}

					// A failed login is reported with the login adapter's code. If that code is 0
					// or 301, the account is also flagged for relogin.
					if (loginError != null)
					{
						RefreshError(loginError, true);

						if (!loginRequestAdapter.IsSuccessful)
						{
							if (loginRequestAdapter.ErrorCode == 0 || loginRequestAdapter.ErrorCode == 301)
							{
								accaunt.NeedRelogin();
							}
						}

						refreshTask = null;
						return;
					}

					// The first attempt's message is cleared so it cannot make the retry look
					// failed.
					error = null;
					Inner.OnError += errorDelegate;
					await Inner.Refresh(cts);
					Inner.OnError -= errorDelegate;
					if (error != null)
						RefreshError(error, false);
					else
						RefreshComplete();
				}
				else
					RefreshError(error, false);
			}
			else
				RefreshComplete();

			refreshTask = null;
		}

		public virtual void Cancel()
		{
			if (refreshTask != null)
			{
				// Cancel acts only while a run is active; otherwise it does nothing.
				Status = EDataStatus.canceled;
				cancellationTokenSource.Cancel();
				cancellationTokenSource = new CancellationTokenSource();
				if (Inner.Status == EDataStatus.refreshing)
					Inner.Cancel();
			}
		}

		void RefreshComplete()
		{
			Status = EDataStatus.ready;
			// The inner adapter's error fields are copied even on success, so they reflect its
			// last attempt.
			ErrorCode = Inner.ErrorCode;
			ErrorMessage = Inner.ErrorMessage;

			try
			{
				if (OnRefresh != null)
					OnRefresh(this);
			}
			catch (Exception ex)
			{
				Log.Error(LOG_TAG, ex);
			}
		}

		void RefreshError(string error, bool loginError, bool callbackInvoke = true)
		{
			// An error keeps the status ready if data was loaded earlier, so old data stays
			// usable; otherwise the status becomes loadingError.
			if (IsDataLoaded)
				Status = EDataStatus.ready;
			else
				Status = EDataStatus.loadingError;

			if (loginError)
			{
				ErrorCode = loginRequestAdapter.ErrorCode;
				ErrorMessage = loginRequestAdapter.ErrorMessage;
			}
			else
			{
				ErrorCode = Inner.ErrorCode;
				ErrorMessage = Inner.ErrorMessage;
			}

			if (callbackInvoke)
			{
				try
				{
					if (OnError != null)
						OnError(this, error);
				}
				catch (Exception ex)
				{
					Log.Error(LOG_TAG, ex);
				}
			}
		}

		public void Save()
		{
			List<SaveOperation> operations = new List<SaveOperation>();
			List<SaveOperation> innerOp = Inner.GetSaveOperations();
			if (innerOp != null)
				operations.AddRange(innerOp);

			// The inner adapter's operations go first, then the wrapper's record. SaveAllAsync is
			// not awaited, so Save returns before storage finishes.
			operations.AddRange(GetSaveOperations());

			AppLk.Storage.SaveAllAsync(operations);
		}

		public void Load()
		{
			Inner.Load();

			// This builds the same key format as GetSaveOperations, so a saved record can be found
			// again.
			string key = accaunt.Guid + " " + AdapterId;
			var result = AppLk.Storage.Load<SessionRefreshRequestAdapterSave>(r => r.IdAccountAdapter == key);

			if (result != null)
			{
				this.ErrorCode = result.ErrorCode;
				this.ErrorMessage = result.ErrorMessage;
				this.Status = result.Status;
			}
		}

		public List<SaveOperation> GetSaveOperations()
		{
			SessionRefreshRequestAdapterSave save = new SessionRefreshRequestAdapterSave();
			save.IdAccountAdapter = accaunt.Guid + " " + AdapterId;
			save.ErrorCode = ErrorCode;
			save.ErrorMessage = ErrorMessage;
			// The saved status is reduced to ready or notLoad, so an in-progress or error state is
			// never restored by Load.
			if (IsDataLoaded)
				save.Status = EDataStatus.ready;
			else
				save.Status = EDataStatus.notLoad;

			return new List<SaveOperation> { new SaveElementOperation(save, typeof(SessionRefreshRequestAdapterSave)) };
		}
	}
}
