/*
 * Adapts Android interpolators to the rendering layer's ITimeInterpolator. The base class owns one
 * native interpolator, converts the double input to float for it and back, and disposes it; the
 * two subclasses only choose which interpolator to create.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.Animations;
using FenreLio.Rendering.Animations;

namespace FenreLio.Droid
{
    class DecelerateInterpolatorImpl : TimeInterpolatorImpl, IDecelerateInterpolator
    {
        /// <summary>
        /// Factor 5 makes the ease-out much stronger than the default factor 1, so motion slows
        /// sharply near the end.
        /// </summary>
        public DecelerateInterpolatorImpl() :
            base(new DecelerateInterpolator(5))
        {
        }
    }

    class TimeInterpolatorImpl : ITimeInterpolator
    {
        protected BaseInterpolator interpolator;

        protected TimeInterpolatorImpl( BaseInterpolator interpolator)
        {
            this.interpolator = interpolator;
        }
        public void Dispose()
        {
            if (interpolator != null)
            {
                interpolator.Dispose();
                interpolator = null;
            }
        }

        public BaseInterpolator GetNative()
        {
            return interpolator;
        }

        public double GetInterpolation(double input)
        {
            return interpolator.GetInterpolation((float)input);
        }
    }

    class AccelerateDecelerateInterpolatorImpl : TimeInterpolatorImpl, IAccelerateDecelerateInterpolator
    {
        public AccelerateDecelerateInterpolatorImpl() :
            base(new AccelerateDecelerateInterpolator())
        {
        }
    }
}
