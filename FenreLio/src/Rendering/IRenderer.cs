/*
 * Abstracts a drawing backend. The renderer creates paints and paths, draws a frame between Begin
 * and End, and applies the paint last passed to SetPaint to its draw calls. Dash and gradient
 * effects are set up through their Init methods and attached to a paint with SetEffect. Paints,
 * paths, effects and the renderer itself are all disposable.
 */
using System;

namespace FenreLio.Rendering
{
    public interface IEffect : IDisposable
    {
    }

    /// <summary>
    /// пунктир: длины штриха и промежутка
    /// </summary>
    public interface ILineDashEffect : IEffect
    {
        void Init(float lenFill, float lenEmpty);
    }

    /// <summary>
    /// линейный градиент от (x0, y0) к (x1, y1)
    /// </summary>
    public interface IGradientEffect : IEffect
    {
        void Init(float x0, float y0, float x1, float y1, Color color0, Color color1);
    }

    public interface IPaint : IDisposable
    {
        Color Color { get; set; }
        float StrokeWidth { get; set; }
        ERenderType Type { get; set; }
        float TextSize { get; set; }
        /// <summary>
        /// Measures text as integer bounds in a RectR, so the size can be read with its Width() and
        /// Height() differences.
        /// </summary>
        RectR GetTextBounds(string text);
        void SetEffect(IEffect effect);
    }

    public interface IPath : IDisposable
    {
        void MoveTo(PointF p);
        void MoveTo(float x, float y);
        void LineTo(PointF p);
        void LineTo(float x, float y);
        void AddCircle(float x, float y, float radius);
        void AddRect(float left, float top, float right, float bottom);
    }

    /// <summary>
    /// рисование одного кадра между Begin и End текущей кистью (SetPaint)
    /// </summary>
    public interface IRenderer : IDisposable
    {
        IPaint CreatePaint();
        IPath CreatePath();
        void Begin();
        void End();
        void SetPaint(IPaint paint);
        void Clear(Color color, int width, int height);
        void SaveState();
        void RestoreState();
        void ClipRect(float left, float top, float right, float bottom);
        /// <summary>
        /// Takes both gradient colours and the gradient start and end points as arguments rather
        /// than from a gradient effect.
        /// </summary>
        void DrawGradientRect(float x, float y, float width, float height, PointF gradStart, PointF gradEnd, Color startColor, Color endColor);
        void DrawPath(IPath path);
        void DrawText(string text, float x, float y);
        void DrawCircle(float cx, float cy, float radius);
        void DrawLine(float x0, float y0, float x1, float y1);
    }
}
