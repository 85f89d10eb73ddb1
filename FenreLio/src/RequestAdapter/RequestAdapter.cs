/*
 * Base class for server requests. Refresh keeps one request running at a time, the subclass's
 * SendRequest fetches the text, and Fill parses the JSON on a thread-pool task. ApplyParseData
 * then commits the result back in the Refresh flow. The outcome updates the status, error and time
 * fields and raises OnRefresh or OnError, while cancellation ends in ParseCancelled with no
 * callback. Save and Load persist those fields as one row keyed by the account Guid and AdapterId,
 * so the id must be set before either.
 */
using FenreLio.Store;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio.RequestAdapter
{
	/// <summary>
	/// Базовый запрос к серверу: отправка, разбор ответа в фоне, применение данных в потоке вызова
	/// </summary>
	public abstract class RequestAdapter : IRequestAdapter
	{
		public enum ERequestType { get, post, postJson }

		const string LOG_TAG = "RequestAdapter";
		/// <summary>
		/// Replaced on each Refresh, so Cancel acts on the source of the latest request.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		Task refreshTask;
		/// <summary>
		/// Written by Fill on the background task and copied to ErrorCode and ErrorMessage only
		/// after Fill returns.
		/// </summary>
		int fillErrorCode;
		string fillErrorMessage;

		protected RequestAdapter(Account account, ERequestType type)
		{
			this.Account = account;
			this.Type = type;
			Status = EDataStatus.notLoad;
		}

		protected Account Account { get; private set; }
		protected ERequestType Type { get; private set; }

		public int ErrorCode { get; private set; }
		public string ErrorMessage { get; private set; }
		public bool IsDataLoaded { get; private set; }
		public bool IsSuccessful { get; private set; }
		public DateTime LastRefreshTime { get; private set; }
		public DateTime LastTryTime { get; private set; }
		public EDataStatus Status { get; private set; }

		public int AdapterId { get; private set; }
		public void SetAdapterId(int id)
		{
			AdapterId = id;
		}

		public event OnErrorDelegate OnError;
		public event OnRefreshDelegate OnRefresh;

		public async Task Refresh(CancellationTokenSource cts = null)
		{
			// A second caller waits for the running refresh. If that run was active, its result is
			// reused and no new request is sent. If it had already been cancelled, it is awaited
			// and then a new request starts.
			if (refreshTask != null && !refreshTask.IsCompleted)
			{
				// идущий запрос не повторяем, отменённый дожидаемся
				bool wasRefreshing = Status == EDataStatus.refreshing;
				await refreshTask;
				if (wasRefreshing)
					return;
			}

			if (!BeforeRefreshStart())
				return;

			// A source passed in by the caller lets outside code cancel this request too.
			// Otherwise a new source is made, because a cancelled source cannot be reset.
			cancellationTokenSource = cts ?? new CancellationTokenSource();
			refreshTask = GetRefreshTask(cancellationTokenSource.Token);
			await refreshTask;
		}

		private async Task GetRefreshTask(CancellationToken token)
		{
			Status = EDataStatus.refreshing;
			LastTryTime = DateTime.Now;

			string error;
			try
			{
				string answer = await SendRequest(token);
				token.ThrowIfCancellationRequested();

				error = await Task.Run(() => Fill(JObject.Parse(answer), token), token);
				token.ThrowIfCancellationRequested();
				ErrorCode = fillErrorCode;
				ErrorMessage = fillErrorMessage;

				if (error == null)
					ApplyParseData();
			}
			catch (OperationCanceledException) when (token.IsCancellationRequested)
			{
				// Only cancellations of this request's own token reach this branch. Parsed data is
				// discarded, and RefreshError skips the OnError callback.
				ParseCancelled();
				RefreshError("Задача отменена", false);
				return;
			}
			catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
			{
				Log.Error(LOG_TAG, ex);
				// An OperationCanceledException whose token was not cancelled, such as an
				// HttpClient timeout, is reported as a network failure with code -1.
				ErrorCode = -1;
				error = "Сервер недоступен. Проверьте подключение к интернету и попробуйте позже.";
			}
			catch (Exception ex)
			{
				Log.Error(LOG_TAG, ex);
				// Any other exception, for example JObject.Parse rejecting a non-JSON body, is
				// reported as a bad response format with code 0.
				ErrorCode = 0;
				error = "Неправильный формат ответа сервера!";
			}

			if (error != null)
			{
				ParseCancelled();
				RefreshError(error);
				return;
			}

			IsDataLoaded = true;
			IsSuccessful = true;
			LastRefreshTime = DateTime.Now;
			ErrorCode = 0;
			ErrorMessage = null;
			RefreshComplete();
		}

		void RefreshError(string error, bool callbackInvoke = true)
		{
			IsSuccessful = false;
			ErrorMessage = error;
			// Data loaded earlier stays usable after a failure: Status goes back to ready if
			// anything was ever loaded, and to loadingError otherwise.
			if (IsDataLoaded)
				Status = EDataStatus.ready;
			else
				Status = EDataStatus.loadingError;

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

		protected abstract Task<string> SendRequest(CancellationToken token);

		/// <summary>
		/// разбор общего ответа сервера: ErrorCode (0 - успех) и ErrorMessage в корне; возвращает текст ошибки или null
		/// </summary>
		protected virtual string Fill(JObject root, CancellationToken cancellationToken)
		{
			// Example: code 5 with an empty message returns the generic text containing 5, while
			// code 0 returns null whatever the message says.
			fillErrorCode = root["ErrorCode"].ToObjectOrDefault<int>();
			fillErrorMessage = root["ErrorMessage"].ToObjectOrDefault<string>();

			if (fillErrorCode == 0)
				return null;
			if (string.IsNullOrEmpty(fillErrorMessage))
				return string.Format("Ошибка сервера (код {0})", fillErrorCode);
			return fillErrorMessage;
		}

		/// <summary>
		/// перенос разобранных данных в рабочие (в потоке вызова Refresh)
		/// </summary>
		protected virtual void ApplyParseData()
		{
		}

		/// <summary>
		/// разобранные данные не применяются (отмена или ошибка)
		/// </summary>
		protected virtual void ParseCancelled()
		{
		}

		protected virtual bool BeforeRefreshStart()
		{
			return true;
		}

		protected virtual void RefreshComplete()
		{
			Status = EDataStatus.ready;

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

		public virtual void Cancel()
		{
			// Status becomes canceled before the token fires, which lets Refresh tell a cancelled
			// run apart from an active one.
			if (Status == EDataStatus.refreshing)
			{
				Status = EDataStatus.canceled;
				cancellationTokenSource.Cancel();
			}
		}

		public virtual void Reset()
		{
			IsDataLoaded = false;
			IsSuccessful = false;
			LastRefreshTime = default(DateTime);
			LastTryTime = default(DateTime);
			ErrorCode = 0;
			ErrorMessage = null;
			Status = EDataStatus.notLoad;
		}

		public void Dispose()
		{
			Cancel();
			OnError = null;
			OnRefresh = null;
		}

		public void Save()
		{
			AppLk.Storage.SaveAllAsync(GetSaveOperations());
		}

		public virtual void Load()
		{
			if (Account == null)
				return;

			string key = Account.Guid + " " + AdapterId;
			var result = AppLk.Storage.Load<RequestAdapterSave>(r => r.IdAccountAdapter == key);

			if (result != null)
			{
				this.IsDataLoaded = result.IsDataLoaded;
				this.Status = result.Status;
				this.LastRefreshTime = result.LastRefreshTime;
				this.LastTryTime = result.LastTryTime;
				this.IsSuccessful = result.IsSuccessful != 0;
				this.ErrorMessage = result.ErrorMessage;
				this.ErrorCode = result.ErrorCode;
			}
		}

		public virtual List<SaveOperation> GetSaveOperations()
		{
			var operations = new List<SaveOperation>();
			if (Account == null)
				return operations;

			RequestAdapterSave save = new RequestAdapterSave();
			save.IdAccountAdapter = Account.Guid + " " + AdapterId;
			save.IsDataLoaded = IsDataLoaded;
			// Only ready or notLoad is saved, so states such as refreshing or canceled are never
			// restored by Load.
			if (IsDataLoaded)
				save.Status = EDataStatus.ready;
			else
				save.Status = EDataStatus.notLoad;
			save.LastRefreshTime = LastRefreshTime;
			save.LastTryTime = LastTryTime;
			save.IsSuccessful = IsSuccessful ? 1 : 0;
			save.ErrorMessage = ErrorMessage;
			save.ErrorCode = ErrorCode;

			operations.Add(new SaveElementOperation(save, typeof(RequestAdapterSave)));
			return operations;
		}
	}
}
