// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): the view
// interpolators of Android.Views.Animations (Android's formulas).
using System;
using Android.Animation;

namespace Android.Views.Animations
{
	public interface IInterpolator : ITimeInterpolator { }

	public abstract class BaseInterpolator : Java.Lang.Object, IInterpolator
	{
		public abstract float GetInterpolation(float input);
	}

	public class DecelerateInterpolator : BaseInterpolator
	{
		readonly float factor;
		public DecelerateInterpolator() : this(1f) { }

		public DecelerateInterpolator(float factor) { this.factor = factor; }

		public override float GetInterpolation(float input) => this.factor == 1f ? 1f - (1f - input) * (1f - input) : (float)(1 - Math.Pow(1 - input, 2 * this.factor));
	}

	/// <summary>
	/// Only the default curve exists here, while Android's AccelerateInterpolator also takes a
	/// factor.
	/// </summary>
	public class AccelerateInterpolator : BaseInterpolator
	{
		public override float GetInterpolation(float input) => input * input;
	}

	public class AccelerateDecelerateInterpolator : BaseInterpolator
	{
		public override float GetInterpolation(float input) => (float)(Math.Cos((input + 1) * Math.PI) / 2 + 0.5);
	}
}
