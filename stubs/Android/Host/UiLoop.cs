// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the main (UI) thread.
// One message loop on its own thread with a SynchronizationContext, and a virtual clock for delays and animations:
// delayed messages run only when RunUntilIdle advances the clock to them.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AndroidStandIn
{
	public sealed class UiLoop
	{
		public static UiLoop Main { get; } = new UiLoop();

		/// <summary>Сколько ждать после затишья поздних ответов (сеть, таймеры), мс реального времени</summary>
		const int QuietMillis = 50;
		readonly object _Lock = new object();
		readonly Queue<Action> _Queue = new Queue<Action>();
		readonly SortedDictionary<(long Due, long Seq), Action> _Delayed = new SortedDictionary<(long, long), Action>();
		readonly Thread _Thread;
		long _Seq;
		long _Now;
		bool _Busy;
		int _Operations;
		int _HttpRequests;
		/// <summary>Наименьшее число занятых потоков пула: те, что заняты не приложением (вызывающий, тест-раннер)</summary>
		int _BusyFloor = int.MaxValue;
		ExceptionDispatchInfo _Error;

		UiLoop()
		{
			ActivitySource.AddActivityListener(new ActivityListener
			{
				ShouldListenTo = source => source.Name == "System.Net.Http",
				Sample = (ref ActivityCreationOptions<ActivityContext> options) => ActivitySamplingResult.PropagationData,
				ActivityStarted = a => Interlocked.Increment(ref this._HttpRequests),
				ActivityStopped = a => this.Pulse(() => --this._HttpRequests),
			});
			this._Thread = new Thread(this.Run) { IsBackground = true, Name = "main" };
			this._Thread.Start();
		}

		public bool IsUiThread => Thread.CurrentThread == this._Thread;

		/// <summary>Виртуальные часы (SystemClock.UptimeMillis): идут только в RunUntilIdle</summary>
		public long UptimeMillis
		{
			get { lock (this._Lock) return this._Now; }
		}

		public void Post(Action a) => this.PostDelayed(a, 0);

		public void PostDelayed(Action a, long ms) => this.Pulse(() =>
		{
			if (ms <= 0)
				this._Queue.Enqueue(a);
			else
				this._Delayed.Add((this._Now + ms, this._Seq++), a);
		});

		public void Invoke(Action a) => this.Invoke<object>(() => { a(); return null; });

		/// <summary>Выполнить на UI-потоке и дождаться; исключение - вызывающему</summary>
		public T Invoke<T>(Func<T> f)
		{
			if (this.IsUiThread)
				return f();
			T result = default;
			ExceptionDispatchInfo error = null;
			using (var done = new ManualResetEventSlim())
			{
				this.Post(() =>
				{
					try { result = f(); }
					catch (Exception ex) { error = ExceptionDispatchInfo.Capture(ex); }
					finally { done.Set(); }
				});
				done.Wait();
			}
			error?.Throw();
			return result;
		}

		/// <summary>
		/// Обработать всё: очередь; при простое - перевести часы к следующему отложенному сообщению;
		/// ждать незавершённые async void, HTTP-запросы и работу пула потоков (и короткое затишье после них) не дольше maxReal.
		/// Исключение, упавшее на UI-потоке ("падение приложения"), пробрасывается здесь.
		/// </summary>
		public void RunUntilIdle(TimeSpan maxReal)
		{
			if (this.IsUiThread)
				throw new InvalidOperationException("RunUntilIdle is called from the UI thread");
			var deadline = DateTime.UtcNow + maxReal;
			lock (this._Lock)
			{
				while (true)
				{
					this.ThrowError();
					var left = deadline - DateTime.UtcNow;
					if (this._Queue.Count > 0 || this._Busy)
					{
						if (left <= TimeSpan.Zero)
							break;
						Monitor.Wait(this._Lock, left);
					}
					else if (this._Delayed.Count > 0)
					{
						this._Now = Math.Max(this._Now, this._Delayed.First().Key.Due);
						while (this._Delayed.Count > 0 && this._Delayed.First().Key.Due <= this._Now)
						{
							var first = this._Delayed.First();
							this._Delayed.Remove(first.Key);
							this._Queue.Enqueue(first.Value);
						}
						Monitor.PulseAll(this._Lock);
					}
					else if (left <= TimeSpan.Zero)
						break;
					else if (this._Operations > 0 || this._HttpRequests > 0)
						Monitor.Wait(this._Lock, left);
					else
					{
						long completed = ThreadPool.CompletedWorkItemCount;
						Monitor.Wait(this._Lock, TimeSpan.FromMilliseconds(Math.Min(QuietMillis, left.TotalMilliseconds)));
						int busy = BusyWorkers();
						this._BusyFloor = Math.Min(this._BusyFloor, busy);
						if (this._Queue.Count == 0 && this._Delayed.Count == 0 && !this._Busy && this._Operations == 0 && this._HttpRequests == 0 &&
							ThreadPool.CompletedWorkItemCount == completed && ThreadPool.PendingWorkItemCount == 0 && busy <= this._BusyFloor)
							break;
					}
				}
				this.ThrowError();
			}
		}

		/// <summary>Потоки пула, занятые работой (долгий Task.Run ещё не завершён)</summary>
		static int BusyWorkers()
		{
			ThreadPool.GetMaxThreads(out int max, out _);
			ThreadPool.GetAvailableThreads(out int available, out _);
			return max - available;
		}

		void ThrowError()
		{
			var error = this._Error;
			this._Error = null;
			error?.Throw();
		}

		void Pulse(Action change)
		{
			lock (this._Lock)
			{
				change();
				Monitor.PulseAll(this._Lock);
			}
		}

		void Run()
		{
			SynchronizationContext.SetSynchronizationContext(new LoopContext(this));
			// язык телефона
			CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("ru-RU");
			while (true)
			{
				Action a;
				lock (this._Lock)
				{
					while (this._Queue.Count == 0)
						Monitor.Wait(this._Lock);
					a = this._Queue.Dequeue();
					this._Busy = true;
				}
				try
				{
					a();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main " + ex);
					lock (this._Lock)
						this._Error ??= ExceptionDispatchInfo.Capture(ex);
				}
				finally
				{
					this.Pulse(() => this._Busy = false);
				}
			}
		}

		/// <summary>await в обработчиках возвращается на UI-поток; async void считаются незавершёнными операциями</summary>
		sealed class LoopContext : SynchronizationContext
		{
			readonly UiLoop _Loop;
			public LoopContext(UiLoop loop) { this._Loop = loop; }
			public override void Post(SendOrPostCallback d, object state) => this._Loop.Post(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => this._Loop.Invoke(() => d(state));
			public override void OperationStarted() => this._Loop.Pulse(() => ++this._Loop._Operations);
			public override void OperationCompleted() => this._Loop.Pulse(() => --this._Loop._Operations);
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}
