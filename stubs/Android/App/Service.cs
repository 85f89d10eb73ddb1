// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.App services
// and notifications. AndroidStandIn.Host starts services and keeps the posted notifications.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidStandIn;

namespace Android.App
{
	public enum StartCommandResult
	{
		Sticky = 1,
	}

	[Flags]
	public enum StartCommandFlags
	{
	}

	public abstract class Service : Context
	{
		public virtual void OnCreate() { }

		[return: GeneratedEnum]
		public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }
	}

	public enum NotificationImportance
	{
		Default = 3,
	}

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance)
		{
			this.Id = id;
			this.Name = name;
			this.Importance = importance;
		}

		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public bool ShouldVibrate { get; private set; }
		public void EnableVibration(bool vibration) => this.ShouldVibrate = vibration;
	}

	/// <summary>Уведомление (строится NotificationCompat.Builder)</summary>
	public class Notification : Java.Lang.Object
	{
		internal Notification() { }
		public int Id { get; internal set; }
		public string ChannelId { get; internal set; }
		public string Title { get; internal set; }
		public string Text { get; internal set; }
		public int SmallIcon { get; internal set; }
		public int Color { get; internal set; }
		public bool AutoCancel { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
	}

	/// <summary>Показанные уведомления - в Host.Notifications; с Android 8 канал обязателен</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<string, NotificationChannel> _Channels = new Dictionary<string, NotificationChannel>();
		internal NotificationManager() { }
		public void CreateNotificationChannel(NotificationChannel channel) => this._Channels[channel.Id] = channel;

		public void Notify(int id, Notification notification)
		{
			if (notification.ChannelId == null || !this._Channels.ContainsKey(notification.ChannelId))
			{
				Android.Util.Log.Error("NotificationService", "No Channel found for notification " + id + " channel=" + notification.ChannelId);
				return;
			}
			this.Cancel(id);
			notification.Id = id;
			Host.Notifications.Add(notification);
		}

		public void Cancel(int id) => Host.Notifications.RemoveAll(n => n.Id == id);
	}

	[Flags]
	public enum PendingIntentFlags
	{
		UpdateCurrent = 134217728,
	}

	public class PendingIntent : Java.Lang.Object
	{
		readonly Context _Context;
		readonly Intent _Intent;

		PendingIntent(Context context, Intent intent)
		{
			this._Context = context;
			this._Intent = new Intent(intent);
		}

		/// <summary>
		/// The request code and flags are ignored, and each call copies the intent into a new
		/// PendingIntent. Android returns an existing matching PendingIntent instead and, with
		/// UpdateCurrent, replaces its extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

		/// <summary>Запустить сохранённый intent (тап по уведомлению)</summary>
		public void Send() => Host.StartActivity(this._Context, this._Intent, -1);
	}
}
