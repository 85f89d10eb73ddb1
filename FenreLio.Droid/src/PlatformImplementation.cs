/*
 * Android implementations of shared interfaces: posting work to the UI thread, opening sqlite-net
 * connections for a given database path, and a timer wrapper. The timer forwards
 * System.Timers.Timer ticks as a parameterless Elapsed event on a pool thread. Subscribers that
 * touch the UI must move to the main thread themselves, for example through RunInMainThread.
 */
using System;
using Android.OS;
using SQLite;

namespace FenreLio.Droid
{
	/// <summary>Выполнение в главном потоке</summary>
	public class UtilsImplementation : IUtils
	{
		private readonly Handler handler = new Handler(Looper.MainLooper);

		public void RunInMainThread(Action action)
		{
			// Queues the action on the main looper and returns at once. The action runs later even
			// when the caller is already on the main thread.
			this.handler.Post(action);
		}
	}

	/// <summary>Подключение к базе sqlite-net</summary>
	public class SQLiteImplementation : FenreLio.Store.ISQLite
	{
		public SQLiteConnection GetConnection(string dbPath)
		{
			return new SQLiteConnection(dbPath);
		}

		public SQLiteAsyncConnection GetAsyncConnection(string dbPath)
		{
			return new SQLiteAsyncConnection(dbPath);
		}
	}

	/// <summary>Таймер; Elapsed приходит в потоке пула</summary>
	public class TimerImplementation : ITimer
	{
		private System.Timers.Timer timer = new System.Timers.Timer();

		public TimerImplementation()
		{
			this.timer.Elapsed += this.Timer_Elapsed;
		}

		public event Action Elapsed;

		public double Interval
		{
			get { return this.timer.Interval; }
			set { this.timer.Interval = value; }
		}

		public bool AutoReset
		{
			get { return this.timer.AutoReset; }
			set { this.timer.AutoReset = value; }
		}

		public bool Enabled
		{
			get { return this.timer.Enabled; }
			set { this.timer.Enabled = value; }
		}

		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			this.Elapsed?.Invoke();
		}

		public void Dispose()
		{
			this.timer.Elapsed -= this.Timer_Elapsed;
			this.timer.Dispose();
			// Clearing subscribers after disposing the timer means the wrapper no longer holds
			// references to them.
			this.Elapsed = null;
		}
	}
}
