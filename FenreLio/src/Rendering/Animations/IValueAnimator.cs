/*
 * Declares contracts for animators that move one float from StartValue to EndValue and raise
 * Update as it changes, plus two empty interpolator interfaces.
 */
using System;

namespace FenreLio.Rendering.Animations
{
    /// <summary>
    /// анимация числа от StartValue до EndValue
    /// </summary>
    public interface IValueAnimator : IAnimator
    {
        float StartValue { get; set; }
        float EndValue { get; set; }
        float AnimatedValue { get; }
        event EventHandler<AnimatorUpdateEventArgs> Update;
    }

    public interface IAccelerateDecelerateInterpolator : ITimeInterpolator
    {
    }

    public interface IDecelerateInterpolator : ITimeInterpolator
    {
    }
}
