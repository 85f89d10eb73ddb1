/*
 * Wraps another request adapter and refreshes it on a repeating timer, by default once a minute,
 * while forwarding the adapter members it exposes straight to the inner adapter. Each tick is
 * skipped while a refresh is running and counts the refreshes it starts. Once MaxRefreshCount is
 * reached, the tick turns the timer off. The timer is created switched off and starts only when
 * Enabled is set to true.
 */
#region
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FenreLio.Store;

#endregion

namespace FenreLio.RequestAdapter
{
    class AutoRefreshRequestAdapter<T> : IRequestAdapter where T : IRequestAdapter
    {
        ITimer timer;

        public AutoRefreshRequestAdapter(T innerRequestAdapter)
        {
            this.Inner = innerRequestAdapter;
            timer = Ioc.Curr.GetInstance<ITimer>();
            timer.Interval = 1000 * 60; // 1 минута
            timer.AutoReset = true;
            this.Enabled = false;
            timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Counts the refreshes started since the timer was last switched on. It is reset whenever
        /// Enabled actually changes or the limit is hit.
        /// </summary>
        int refreshCount = 0;
        void Timer_Elapsed()
        {
            // A tick that arrives during a running refresh is dropped and does not count toward
            // the limit.
            if (this.Status == EDataStatus.refreshing)
            {
                return;
            }

            // Zero means no limit. With MaxRefreshCount 3, ticks one to three each start a
            // refresh, and the fourth switches the timer off and clears the count instead.
            if (refreshCount >= MaxRefreshCount && MaxRefreshCount != 0)
            {
                Enabled = false;
                refreshCount = 0;
                return;
            }

            refreshCount++;
            // The refresh is started on the main thread and its Task is not awaited, so the tick
            // returns at once.
            Utils.Curr.RunInMainThread(() =>
            {
                this.Refresh();
            });
        }


        public int MaxRefreshCount { get; set; }

        public double TimeInterval
        {
            get { return timer.Interval; }
            set
            {
                timer.Interval = value;
            }
        }

        public bool Enabled
        {
            get { return timer.Enabled; }
            set
            {
                // Only a real change resets the counter, so setting true on a running timer keeps
                // the current count.
                if (timer.Enabled != value)
                {
                    timer.Enabled = value;
                    refreshCount = 0;
                }
                
            }
        }

        #region IRequestAdapter

       
        public int ErrorCode
        {
            get { return Inner.ErrorCode; }
        }

        public string ErrorMessage
        {
            get { return Inner.ErrorMessage; }
        }

        public T Inner
        {
            get; private set;
        }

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

        public EDataStatus Status
        {
            get { return Inner.Status;  }
        }

        public int AdapterId
        {
            get { return Inner.AdapterId; }
        }


        public void SetAdapterId(int id)
        {
            Inner.SetAdapterId(id);
        }

        public event OnErrorDelegate OnError
        {
            // Handlers are attached to the inner adapter itself, so they fire for refreshes
            // started by any caller, not just by the timer.
            add
            {
                Inner.OnError += value;
            }
            remove
            {
                Inner.OnError -= value;
            }
        }


        public event OnRefreshDelegate OnRefresh
        {
            add { Inner.OnRefresh += value; }
            remove { Inner.OnRefresh -= value ; }
        }

        public void Cancel()
        {
           Inner.Cancel();
        }

        public void Dispose()
        {
            // Stops the timer before disposing the inner adapter, so no tick can start a refresh
            // on a disposed adapter.
            this.Enabled = false;
            Inner.Dispose();
            timer.Dispose();
        }

        public Task Refresh(CancellationTokenSource cts = null)
        {
            return Inner.Refresh(cts);
        }

        #endregion

        

        #region IStored

        public void Save()
        {
            Inner.Save();
        }

        public void Load()
        {
            Inner.Load();
        }

        public List<SaveOperation> GetSaveOperations()
        {
            return Inner.GetSaveOperations();
        }

        #endregion
    }
}
