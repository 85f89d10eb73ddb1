/*
 * Platform implementations of the rendering effects. Each effect class owns a native Android
 * object created by Init, copies it onto a Paint in ApplyToPaint, and releases it in Dispose. The
 * Effect base supplies no-op defaults, which PaintImpl.SetEffect relies on when it calls
 * ApplyToPaint on whatever effect it is given.
 */
using Android.Graphics;
using FenreLio.Rendering;

namespace FenreLio
{
    public abstract class Effect :IEffect
    {
        public virtual void Dispose()
        {
        }

        public virtual void ApplyToPaint(Android.Graphics.Paint paint)
        {
        }
    }

    public class LineDashEffect : Effect, ILineDashEffect
    {
        PathEffect effect;

        public PathEffect GetNative()
        {
            return effect;
        }

        public void Init(float lenFill, float lenEmpty)
        {
            // The interval array alternates drawn and skipped lengths, so Init(10, 5) draws 10
            // units, skips 5, and repeats; phase 0 starts on a drawn segment.
            effect = new DashPathEffect(new float[] { lenFill, lenEmpty }, 0);
        }

        public override void ApplyToPaint(Android.Graphics.Paint paint)
        {
            paint.SetPathEffect(effect);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
        }
    }


    public class GradientEffect : Effect, IGradientEffect
    {
        protected Shader shader;

        public Shader GetNative()
        {
            return shader;
        }

        public void Init(float x0, float y0, float x1, float y1, FenreLio.Rendering.Color color0, FenreLio.Rendering.Color color1)
        {
            // Clamp repeats the end colors beyond the two points, so everything before (x0, y0) is
            // color0 and everything past (x1, y1) is color1.
            shader = new LinearGradient(x0, y0, x1, y1, color0.ToNColor(), color1.ToNColor(), Shader.TileMode.Clamp);
        }
   
        public override void ApplyToPaint(Android.Graphics.Paint paint)
        {
            paint.SetShader(shader);
        }
        public override void Dispose()
        {
            base.Dispose();
            if (shader != null)
            {
                shader.Dispose();
                shader = null;
            }
        }
    }

}
