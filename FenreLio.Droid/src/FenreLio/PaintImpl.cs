/*
 * Wraps an Android Paint behind the rendering layer's IPaint interface, converting colors, style
 * enums and text bounds between the two models. SetEffect puts shaders and dash effects onto the
 * native paint, and GetNativePaint hands the underlying Paint to platform drawing code. Dispose
 * releases the native paint, after which every other member would dereference null, so the
 * instance must not be used again.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Runtime;
using Android.Views;
using FenreLio.Rendering;

namespace FenreLio
{
    public class PaintImpl : IPaint, IDisposable 
    {
        Android.Graphics.Paint paint;

        public PaintImpl() 
        {
            // Anti-aliasing is requested both by flag and by property, and round caps give stroked
            // lines rounded ends.
            paint = new Android.Graphics.Paint(Android.Graphics.PaintFlags.AntiAlias);
            paint.AntiAlias = true;
            paint.StrokeCap = Android.Graphics.Paint.Cap.Round;
        }

        public Android.Graphics.Paint GetNativePaint()
        {
            return paint;
        }

        #region IPaint implementation

        public FenreLio.Rendering.Color Color 
        {
            get { return paint.Color.ToSysColor(); }
            set { paint.Color = value.ToNColor();}
        }
      
        public float StrokeWidth 
        {
            get { return paint.StrokeWidth; }
            set {
                paint.StrokeWidth = value;
            }
        }

        /// <summary>
        /// Any value outside the three known styles falls back to Stroke.
        /// </summary>
        Android.Graphics.Paint.Style ToPaintStyle(ERenderType type)
        {
            switch (type)
            {
                case ERenderType.Stroke: return Android.Graphics.Paint.Style.Stroke;
                case ERenderType.Fill: return Android.Graphics.Paint.Style.Fill;
                case ERenderType.FillAndStroke: return Android.Graphics.Paint.Style.FillAndStroke;
                default: return Android.Graphics.Paint.Style.Stroke;
            }
        }

        /// <summary>
        /// Only Stroke and Fill are tested, so every other style reads back as FillAndStroke.
        /// </summary>
        ERenderType ToRenerType(Android.Graphics.Paint.Style style)
        {
            if (style == Android.Graphics.Paint.Style.Stroke)
                return ERenderType.Stroke;

            if (style == Android.Graphics.Paint.Style.Fill)
                return ERenderType.Fill;

            return ERenderType.FillAndStroke;
        }

        public ERenderType Type
        {
            get {
                return ToRenerType(paint.GetStyle());
            }
            set
            {
                paint.SetStyle(ToPaintStyle(value));
                paint.AntiAlias = true;             
            }
        }

        public float TextSize 
        {
            get { return paint.TextSize; }
            set {
                paint.TextSize = value;
            } 
        }

        #endregion
        #region IDisposable
        public void Dispose()
        {
            if (paint != null)
            {
                paint.Dispose();
                paint = null;
            }
        }
        #endregion
        #region IGraphics

        /// <summary>
        /// Measures the whole string; Android reports bounds relative to the text baseline, so Top
        /// is usually negative for glyphs that rise above it.
        /// </summary>
        public RectR GetTextBounds(string text)
        {
            using (var rect = new Android.Graphics.Rect())
            {
                paint.GetTextBounds(text, 0, text.Length, rect);
                return new RectR(rect.Left, rect.Top, rect.Right, rect.Bottom);
            }
        }
        #endregion

        #region IPaint

        /// <summary>
        /// Clearing both slots first means only one effect is active at a time, so switching from a
        /// gradient to a dash removes the gradient. A null or non-Effect argument leaves the paint
        /// with no effect.
        /// </summary>
        public void SetEffect(IEffect effect)
        {
            paint.SetShader(null);
            paint.SetPathEffect(null);

            Effect effectImpl = effect as Effect;
            if (effectImpl != null)
                effectImpl.ApplyToPaint(paint);
        }
        #endregion
    }
}
