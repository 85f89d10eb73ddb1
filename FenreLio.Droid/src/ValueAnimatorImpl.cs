/*
 * Adapts Android's ValueAnimator to the shared IValueAnimator interface. Start and end values are
 * kept in fields and are pushed to the native animator as a pair whenever either one changes.
 * Native update ticks are re-raised as the interface's Update event carrying this wrapper. Dispose
 * releases the native animator, after which the other members cannot be used.
 */
using System;
using Android.Animation;
using Android.Views.Animations;
using FenreLio.Rendering;
using FenreLio.Rendering.Animations;

namespace FenreLio.Droid
{
    public class ValueAnimatorImpl : IValueAnimator
    {
        private ValueAnimator animator;

        private float _StartValue;

        private float _EndValue;

        public ValueAnimatorImpl()
        {
            // Both fields are still 0 here, so the animator starts with a 0-to-0 range until
            // StartValue or EndValue is set.
            animator = ValueAnimator.OfFloat(_StartValue, _EndValue);

            animator.Update += Animator_Update;

        }
        public float AnimatedValue
        {
            get
            {
                return (float)animator.AnimatedValue;
            }
        }

        public long Duration
        {
            get
            {
                return animator.Duration;
            }

            set
            {
                animator.SetDuration(value);
            }
        }

        public bool IsStarted
        {
            get
            {
                return animator.IsStarted;
            }
        }

        public float StartValue
        {
            get
            {
                return _StartValue;
            }

            set
            {
                _StartValue = value;
                // Both ends are passed on every change, so setting StartValue to 1 and then
                // EndValue to 5 leaves the native range at 1 to 5.
                animator.SetFloatValues(_StartValue, _EndValue);
            }
        }

        public float EndValue
        {
            get
            {
                return _EndValue;
            }

            set
            {
                _EndValue = value;
                animator.SetFloatValues(_StartValue, _EndValue);
            }
        }

        public long StartDelay
        {
            get
            {
                return animator.StartDelay;
            }

            set
            {
                animator.StartDelay = value;
            }
        }

        /// <summary>
        /// Handlers attach straight to the native event, so they receive the native animator as the
        /// sender.
        /// </summary>
        public event EventHandler AnimationEnd
        {
            add { animator.AnimationEnd += value; }
            remove { animator.AnimationEnd -= value; }
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        private void Animator_Update(object sender, ValueAnimator.AnimatorUpdateEventArgs e)
        {
            // The arguments wrap this instance rather than the native args, so listeners read
            // AnimatedValue through the interface.
            Update?.Invoke(sender, new AnimatorUpdateEventArgs(this));
        }

        public void Cancel()
        {
            animator.Cancel();
        }

        public void SetDuration(long duration)
        {
            animator.SetDuration(duration);
        }

        public void SetInterpolator(ITimeInterpolator value)
        {
            // Only TimeInterpolatorImpl instances are accepted; any other ITimeInterpolator fails
            // the cast with an InvalidCastException.
            var nativeInterpolator = ((TimeInterpolatorImpl)value).GetNative();
            animator.SetInterpolator(nativeInterpolator);
        }

        public void Start()
        {
            // Start failures are logged and not rethrown, so the caller sees no exception when the
            // animation cannot start.
            try
            {
                animator.Start();
            }
            catch(Exception ex)
            {
                Log.Error(this.GetType().Name, ex);
            }
        }
        public void Dispose()
        {
            // The null check makes repeated Dispose calls a no-op. Update subscribers are cleared
            // and the native handler is detached before the native object is disposed.
            if (animator != null)
            {
                Update = null;
                animator.Update -= Animator_Update;
                animator.Dispose();
                animator = null;
            }
        }

    }

}
