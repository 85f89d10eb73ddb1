using FenreLio.Store;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FenreLio.RequestAdapter
{
	/// <summary>
	/// состояние данных запроса
	/// </summary>
	public enum EDataStatus { notLoad, refreshing, ready, loadingError, canceled }

	/// <summary>
	/// обновить с начала (Top, Refresh, up - прежние имена того же) или загрузить следующую страницу
	/// </summary>
	public enum ERefreshType { refreshBegin, loadNext, Top = refreshBegin, Refresh = refreshBegin, up = refreshBegin }

	/// <summary>
	/// Raised after a failed refresh with the adapter and the error text. A refresh cancelled
	/// through its token does not raise it.
	/// </summary>
	public delegate void OnErrorDelegate(IRequestAdapter requestAdapter, string error);
	public delegate void OnRefreshDelegate(IRequestAdapter requestAdapter);

	/// <summary>
	/// запрос к серверу с состоянием и сохранением
	/// </summary>
	public interface IRequestAdapter : IStored, IDisposable
	{
		int ErrorCode { get; }
		string ErrorMessage { get; }
		bool IsDataLoaded { get; }
		bool IsSuccessful { get; }
		DateTime LastRefreshTime { get; }
		DateTime LastTryTime { get; }
		EDataStatus Status { get; }
		int AdapterId { get; }
		void SetAdapterId(int id);
		event OnErrorDelegate OnError;
		event OnRefreshDelegate OnRefresh;
		/// <summary>
		/// While a refresh runs, a second call waits for it instead of sending another request. A
		/// given cts lets the caller cancel it.
		/// </summary>
		Task Refresh(CancellationTokenSource cts = null);
		void Cancel();
	}
}
