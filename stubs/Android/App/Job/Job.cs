// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.App.Job.
// JobScheduler keeps the scheduled jobs; AndroidStandIn.Host.RunJobs runs them.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using AndroidStandIn;

namespace Android.App.Job
{
	public enum NetworkType
	{
		Any = 1,
	}

	public abstract class JobService : Service
	{
		public abstract bool OnStartJob(JobParameters @params);
		public abstract bool OnStopJob(JobParameters @params);
		public void JobFinished(JobParameters @params, bool wantsReschedule) => Host.JobFinished(@params, wantsReschedule);
		public sealed override IBinder OnBind(Intent intent) => null;
	}

	public class JobParameters : Java.Lang.Object
	{
		internal JobParameters(int jobId) { this.JobId = jobId; }
		public int JobId { get; }
	}

	public class JobInfo : Java.Lang.Object
	{
		JobInfo() { }

		public int Id { get; private set; }
		public ComponentName Service { get; private set; }
		public NetworkType NetworkType { get; private set; }
		public bool IsRequireDeviceIdle { get; private set; }
		public long IntervalMillis { get; private set; }
		public bool IsPeriodic { get; private set; }
		public bool IsPersisted { get; private set; }

		public class Builder : Java.Lang.Object
		{
			readonly JobInfo _Job = new JobInfo();

			public Builder(int jobId, ComponentName jobService)
			{
				this._Job.Id = jobId;
				this._Job.Service = jobService;
			}

			public Builder SetRequiredNetworkType(NetworkType networkType) { this._Job.NetworkType = networkType; return this; }
			public Builder SetRequiresDeviceIdle(bool requiresDeviceIdle) { this._Job.IsRequireDeviceIdle = requiresDeviceIdle; return this; }
			/// <summary>
			/// The interval is stored as given in this stub. Android raises periodic intervals
			/// shorter than 15 minutes to 15 minutes.
			/// </summary>
			public Builder SetPeriodic(long intervalMillis) { this._Job.IsPeriodic = true; this._Job.IntervalMillis = intervalMillis; return this; }
			public Builder SetPersisted(bool isPersisted) { this._Job.IsPersisted = isPersisted; return this; }
			public JobInfo Build() => this._Job;
		}
	}

	public class JobScheduler : Java.Lang.Object
	{
		public const int ResultSuccess = 1;
		readonly List<JobInfo> _Jobs = new List<JobInfo>();
		internal JobScheduler() { }
		public IList<JobInfo> AllPendingJobs => this._Jobs.ToArray();

		public int Schedule(JobInfo job)
		{
			this._Jobs.RemoveAll(j => j.Id == job.Id);
			this._Jobs.Add(job);
			return ResultSuccess;
		}

		/// <summary>Разовая работа выполнена - снять с расписания</summary>
		internal void Finished(int jobId) => this._Jobs.RemoveAll(j => j.Id == jobId && !j.IsPeriodic);
	}
}
