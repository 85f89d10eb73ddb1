/*
 * Draws a chart of monthly meter volumes as an Android view. It hands the canvas, size changes and
 * touches to a ChartBase that draws through a RendererImpl. SetMeterData sums volumes per month
 * into one series and, until a range is set, shows the last six months; SetRange fixes the visible
 * range so later data does not move it. The chart calls Invalidate to request redraws. Each OnDraw
 * gives the renderer the current canvas before drawing, and the chart is disposed when the view
 * leaves the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace FenreLio.Droid
{
    /// <summary>
    /// График расхода газа по месяцам (ChartBase ядра, рисуется через RendererImpl на canvas)
    /// </summary>
    [Register("ru.calrerix.app.lk.MeterChartView")]
    public class MeterChartView : View
    {
        private const string SeriesName = "volume";
        private RendererImpl renderer;
        private ChartBase chart;
        private bool isRangeSet;

        public MeterChartView(Context context) : base(context)
        {
            Init();
        }

        public MeterChartView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public MeterChartView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public MeterChartView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected MeterChartView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            // The renderer is cast to RendererImpl because OnDraw must set its Canvas. Every
            // constructor calls Init, so both objects exist before any callback.
            renderer = (RendererImpl)Ioc.Curr.GetInstance<FenreLio.Rendering.IRenderer>();
            chart = new ChartBase(renderer, Resources.DisplayMetrics.ScaledDensity, Invalidate);
            // x - номер месяца: год * 12 + месяц
            chart.SetLabelXConverter(x => Locale.Curr.GetMonths()[x % 12].Substring(0, 3) + "\n" + x / 12);
            // Y labels show the value truncated to an int, followed by the volume unit.
            chart.SetLabelYConverter(y => ((int)y).ToString() + " " + Locale.Curr.GetVolumeUnit());
        }

        /// <summary>
        /// объёмы показаний, сложенные по месяцам
        /// </summary>
        public void SetMeterData(IReadOnlyList<MeterData> listMeterData)
        {
            // The month index is year * 12 + month - 1, so months run 0..11 to match the X label
            // converter. For example, year 10, month 3 gives 122, labelled with month name index 2
            // and year 10. Missing volumes count as 0.
            List<ChartPoint> points = listMeterData
                .GroupBy(md => md.Period.Year * 12 + md.Period.Month - 1)
                .Select(g => new ChartPoint(g.Key, (float)g.Sum(md => md.Volume.GetValueOrDefault())))
                .ToList();

            // Empty input leaves the previous data and range untouched.
            if (points.Count == 0)
                return;

            chart.RefreshData(SeriesName, points, true);

            if (!isRangeSet)
            {
                // последние полгода
                int last = points[points.Count - 1].Idx;
                // points[0] and the last point are taken as the first and last month; GroupBy
                // keeps first-seen order, so this holds when the input is in period order. last =
                // 122 gives the range 117..122, clamped to the first point when there is less
                // history.
                SetRange(Math.Max(points[0].Idx, last - 5), last);
            }
        }

        public float StartX
        {
            get { return chart.StartX; }
        }

        public float EndX
        {
            get { return chart.EndX; }
        }

        public void SetRange(float startX, float endX)
        {
            chart.EndX = endX;
            chart.StartX = startX;
            // Once a range is set, later SetMeterData calls keep it.
            isRangeSet = true;
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            chart.SizeChanged(w, h);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The renderer draws onto the canvas it holds, so it is set on every draw. The time is
            // passed in seconds.
            renderer.Canvas = canvas;
            chart.Draw(SystemClock.UptimeMillis() / 1000.0);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            double time = SystemClock.UptimeMillis() / 1000.0;
            var pos = new FenreLio.Rendering.PointF(e.GetX(), e.GetY());
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    chart.OnTouchDown(time, pos);
                    break;
                case MotionEventActions.Move:
                    chart.OnTouchMove(time, pos);
                    break;
                case MotionEventActions.Up:
                    chart.OnTouchUp(time, pos);
                    break;
                case MotionEventActions.Cancel:
                    chart.OnTouchCancel(time, pos);
                    break;
            }
            // Returning true for every event keeps the rest of the gesture coming to this view
            // after Down.
            return true;
        }

        protected override void OnDetachedFromWindow()
        {
            base.OnDetachedFromWindow();
            // Releases the chart when the view leaves the window.
            chart.Dispose();
        }
    }
}
