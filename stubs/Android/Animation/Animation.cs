// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Animation.
// Animators run on the UI loop's virtual clock: a frame every 16 ms of AndroidStandIn.UiLoop.UptimeMillis.
using System;
using System.Collections.Generic;
using Android.Runtime;
using AndroidStandIn;

namespace Android.Animation
{
	public interface ITimeInterpolator : IJavaObject
	{
		float GetInterpolation(float input);
	}

	public abstract class Animator : Java.Lang.Object
	{
		public interface IAnimatorListener : IJavaObject
		{
			void OnAnimationCancel(Animator animation);
			void OnAnimationEnd(Animator animation);
			void OnAnimationRepeat(Animator animation);
			void OnAnimationStart(Animator animation);
		}

		readonly List<IAnimatorListener> _Listeners = new List<IAnimatorListener>();
		public event EventHandler AnimationEnd;
		public void AddListener(IAnimatorListener listener) => this._Listeners.Add(listener);

		public void RemoveAllListeners()
		{
			this._Listeners.Clear();
			this.AnimationEnd = null;
		}

		public abstract long StartDelay { get; set; }
		public abstract long Duration { get; }
		public abstract bool IsStarted { get; }
		public abstract void Start();
		public abstract void Cancel();

		internal void NotifyStart()
		{
			foreach (var l in this._Listeners.ToArray())
				l.OnAnimationStart(this);
		}

		internal void NotifyEnd(bool canceled)
		{
			if (canceled)
				foreach (var l in this._Listeners.ToArray())
					l.OnAnimationCancel(this);
			foreach (var l in this._Listeners.ToArray())
				l.OnAnimationEnd(this);
			this.AnimationEnd?.Invoke(this, EventArgs.Empty);
		}
	}

	public class ValueAnimator : Animator
	{
		public class AnimatorUpdateEventArgs : EventArgs
		{
			public AnimatorUpdateEventArgs(ValueAnimator animation) { this.Animation = animation; }
			public ValueAnimator Animation { get; }
		}

		const long FrameMillis = 16;
		float[] _Values;
		long _Duration = 300;
		ITimeInterpolator _Interpolator;
		long _StartTime;
		int _Run;
		float _Value;
		bool _Started;
		protected ValueAnimator(float[] values) { this.SetFloatValues(values); }
		public static ValueAnimator OfFloat(params float[] values) => new ValueAnimator(values);
		public event EventHandler<AnimatorUpdateEventArgs> Update;
		public override long StartDelay { get; set; }
		public override long Duration => this._Duration;
		public override bool IsStarted => this._Started;
		public Java.Lang.Object AnimatedValue => new Java.Lang.Float(this._Value);

		public ValueAnimator SetDuration(long duration)
		{
			if (duration < 0)
				throw new Java.Lang.IllegalArgumentException("Animators cannot have negative duration: " + duration);
			this._Duration = duration;
			return this;
		}

		public void SetFloatValues(params float[] values)
		{
			this._Values = values;
			this._Value = values.Length > 0 ? values[0] : 0;
		}

		public void SetInterpolator(ITimeInterpolator value) => this._Interpolator = value;

		/// <summary>Старт: первый кадр сразу (если нет задержки), дальше по виртуальным часам цикла</summary>
		public override void Start()
		{
			if (this._Started)
				this.Cancel();
			this._Started = true;
			int run = ++this._Run;
			this._StartTime = UiLoop.Main.UptimeMillis + this.StartDelay;
			this.NotifyStart();
			if (this.StartDelay > 0)
				UiLoop.Main.PostDelayed(() => this.Frame(run), this.StartDelay);
			else
				this.Frame(run);
		}

		public override void Cancel()
		{
			if (!this._Started)
				return;
			this._Started = false;
			++this._Run;
			this.NotifyEnd(true);
		}

		void Frame(int run)
		{
			if (run != this._Run)
				return;
			float t = this._Duration == 0 ? 1 : Math.Min(1f, (UiLoop.Main.UptimeMillis - this._StartTime) / (float)this._Duration);
			float f = this._Interpolator != null ? this._Interpolator.GetInterpolation(t) : (float)(Math.Cos((t + 1) * Math.PI) / 2 + 0.5);
			// On the last frame the value is taken at fraction 1 directly. Android instead passes
			// fraction 1 through the interpolator, so the two differ only for an interpolator
			// whose output at 1 is not 1.
			this._Value = this.ValueAt(t >= 1 ? 1 : f);
			this.Animate(this._Value);
			this.Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
			if (run != this._Run)
				return;
			if (t >= 1)
			{
				this._Started = false;
				++this._Run;
				this.NotifyEnd(false);
			}
			else
				UiLoop.Main.PostDelayed(() => this.Frame(run), FrameMillis);
		}

		/// <summary>Значение по ключевым точкам (равные отрезки)</summary>
		float ValueAt(float fraction)
		{
			if (this._Values.Length < 2)
				return this._Values.Length == 1 ? this._Values[0] : 0;
			float pos = fraction * (this._Values.Length - 1);
			int i = Math.Clamp((int)Math.Floor(pos), 0, this._Values.Length - 2);
			return this._Values[i] + (pos - i) * (this._Values[i + 1] - this._Values[i]);
		}

		internal virtual void Animate(float value) { }
	}

	/// <summary>Анимирует float-свойство объекта по имени ("alpha" -> Alpha)</summary>
	public class ObjectAnimator : ValueAnimator
	{
		readonly Java.Lang.Object _Target;
		readonly System.Reflection.PropertyInfo _Property;

		ObjectAnimator(Java.Lang.Object target, string propertyName, float[] values) : base(values)
		{
			this._Target = target;
			// The stub sets a .NET property named with the capitalized name by reflection. Android
			// calls the target's Java setter method "set" plus the name.
			this._Property = target.GetType().GetProperty(char.ToUpperInvariant(propertyName[0]) + propertyName.Substring(1));
			if (this._Property == null)
				Android.Util.Log.Warn("PropertyValuesHolder", "Method set" + propertyName + "() with type float not found on target class " + target.GetType().Name);
		}

		public static ObjectAnimator OfFloat(Java.Lang.Object target, string propertyName, params float[] values) => new ObjectAnimator(target, propertyName, values);
		internal override void Animate(float value) => this._Property?.SetValue(this._Target, value);
	}
}
