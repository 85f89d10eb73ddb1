/*
 * A scrollable, zoomable chart that keeps named series of points, works out which points fall
 * inside the current x-window and the value range they need, and draws axes, labels, dashed guides
 * and either lines with ring markers or gradient bars through an IRenderer. RefreshData merges
 * incoming points as target values. UpdateMaxMinValues scans the visible window, records each
 * series' visible index span and feeds a new value range to the range animator. Animators obtained
 * from Ioc.Curr interpolate point values, the value range, programmatic scrolls and overscroll
 * spring-back, and each calls the host's Update callback to ask for a redraw. The host must call
 * Draw with a running time, because Draw also advances fling scrolling. Touch handlers move
 * _StartX/_EndX and push any drag past the data bounds into _StartXExtra/_EndXExtra.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FenreLio.Rendering;
using FenreLio.Rendering.Animations;
namespace FenreLio
{
    /// <summary>
    /// Owns the renderer and every paint it creates, and releases them in Dispose. The
    /// host-supplied Update action is invoked after each state change that needs a repaint,
    /// including once during construction through SetSeriesLineWidth.
    /// </summary>
    public class ChartBase : IDisposable
    {
        private IRenderer renderer;
        /// <summary>
        /// Every paint created in the constructor is added here so Dispose can release them all in
        /// one loop.
        /// </summary>
        private List<IPaint> paints = new List<IPaint>();
        private IGradientEffect gradientBarEffect;
        private ILineDashEffect lineDashEffect;
        private IPaint paintAxisGrade;
        private IPaint paintAxis;
        private IPaint paintGuides;
        private IPaint paintLabel;
        private IPaint paintBackground;
        private IPaint paintSeries1;
        private IPaint paintSeriesBar1;
        /// <summary>
        /// Series are created on first use by RefreshData and are only removed by Dispose. Their
        /// Points lists are kept sorted by X, which the visible-range scans rely on.
        /// </summary>
        private Dictionary<string, Series> seriesByName = new Dictionary<string, Series>();
        /// <summary>
        /// Transparent end colour for the fade strips drawn at the top edge and to the left of the
        /// x labels.
        /// </summary>
        private Rendering.Color BackgroundZeroAlpha;
        /// <summary>
        /// Set by RefreshData when an animated change is requested. While it is set,
        /// AnimateChangeMaxMinValues does nothing, and the range animator's end handler uses it to
        /// start the pending value animation.
        /// </summary>
        private bool needAnimateData;
        /// <summary>
        /// Tolerance in x units: a point up to 2 units outside the window still counts as visible,
        /// so the segments leading off-screen are built and then clipped instead of stopping short.
        /// </summary>
        const float Eps = 2f;
        private int _MaxValueLabelLength = 7;
        private float _MinScaleValuesDistance = 10f;
        private float _GuidesValuesMinDelta = 10f;
        private float _GuidesXMinDelta = 1f;
        private float _MinDistBetweenGuidesInPx = 40f;
        private float _MinDistBetweenGuidesInPxHor = 100f;
        /// <summary>
        /// Spacing in value units between horizontal guides. UpdateVertAxisGuides keeps it a whole
        /// multiple of _GuidesValuesMinDelta.
        /// </summary>
        private float _GuidesValuesDelta = 100;
        /// <summary>
        /// Spacing in x units between x-axis ticks and labels, a whole multiple of
        /// _GuidesXMinDelta.
        /// </summary>
        private float _GuidesXDelta = 1;
        /// <summary>
        /// X of the first and last visible point across all series. Both become 0 when nothing is
        /// visible, and the x labels are laid out between them.
        /// </summary>
        private int firstVisibleX;
        private int lastVisibleX;
        /// <summary>
        /// Scroll limits. They are taken from the series passed to the latest RefreshData call, not
        /// from all series together.
        /// </summary>
        private int minX;
        private int maxX;
        /// <summary>
        /// Range the axis is animating towards. minValue/maxValue hold the range currently drawn.
        /// </summary>
        private float minValueTarget;
        private float maxValueTarget;
        private float minValue;
        private float maxValue;
        /// <summary>
        /// Added to the drawn range in every coordinate mapping and to the top of the y-guide loop.
        /// </summary>
        private float minValueExtra;
        private float maxValueExtra;
        float pointRadius = 1;
        float axisLineSize = 10;
        /// <summary>
        /// Pixels per dp. DpToPx multiplies by it and PxToDp divides by it.
        /// </summary>
        private float scaledDendity = 1;
        private int width = 640;
        private int height = 480;
        private float widthDp = 640;
        private float heightDp = 480;
        private int graphWidth = 640;
        private int graphHeight = 480;
        private int graphMarginLeft;
        private int graphMarginTop;
        private int graphMarginBottom;
        private float graphPaddingLeft = 2;
        private float graphPaddingRight = 2;
        private float graphPaddingBottom = 2;
        /// <summary>
        /// A negative inset widens the series clip rectangle to the left, right and bottom, so
        /// markers on the edge of the plot are not cut in half.
        /// </summary>
        private int graphClipInset = -2;
        private int gradientAreaWidth;
        private int gradientAreaHeight;
        private float xGradesTopOffset;
        /// <summary>
        /// Visible x-window in data units. Drawing divides by its width, so the setters stop it
        /// from collapsing to zero.
        /// </summary>
        private float _StartX;
        private float _EndX = 1;
        /// <summary>
        /// Overscroll amounts. _StartXExtra goes negative when the view is dragged past minX and
        /// _EndXExtra goes positive past maxX. Either one widens the mapped range so the content
        /// squeezes towards the edge, and the spring animation returns them to 0.
        /// </summary>
        private float _StartXExtra;
        private float _EndXExtra;
        private EStyle _Style = EStyle.regular;
        private IValueAnimator animatorChangeValues;
        /// <summary>
        /// Interpolation fraction from 0 to 1 for the point-value animation. lastStage lets
        /// ChangeDataStep skip frames where the fraction has not moved.
        /// </summary>
        private float currentValueStage;
        private float lastStage;
        private IValueAnimator animatorMaxMinValues;
        private float prevMaxValue;
        private float prevMinValue;
        private bool isMovingAnimate;
        /// <summary>
        /// Fling speed in x units per unit of the time passed to Draw. lastAnimateUpdateTime is the
        /// time of the previous fling step.
        /// </summary>
        private double velocity;
        private double lastAnimateUpdateTime;
        private IValueAnimator animatorMoving;
        /// <summary>
        /// Collects _StartX samples during a drag. CalcVelocity at release gives the fling speed.
        /// </summary>
        private VelocityTracker velocityTracker = new VelocityTracker(2);
        private bool disposed;
        public enum EStyle
        {
            regular = 0,
            bar = 1,
        }
        /// <summary>
        /// Turns an integer x into label text. The text may contain '\n' to draw several centred
        /// lines.
        /// </summary>
        public delegate string LabelXConverter(int x);
        public delegate string LabelYConverter(float x);
        /// <summary>
        /// Raised with the new window after scrolling settles, during each fling step and after an
        /// immediate ScrollToValues.
        /// </summary>
        public delegate void ScrollChangeDelegate(object sender, float startX, float endX);
        public event ScrollChangeDelegate OnScrollChanged;
        private Action Update;
        private LabelXConverter labelXCallback;
        private LabelYConverter labelYCallback;
        /// <summary>
        /// Drag state captured in OnTouchDown. Moves are measured from these snapshots rather than
        /// accumulated, so repeated move events do not drift.
        /// </summary>
        private PointF startTouchPoint;
        private float startX_OnBeginMove;
        private float endX_OnBeginMove;
        private bool isTracking;
        private float maxValueExtra_OnBeginMove;
        private IValueAnimator animatorSpring;
        /// <summary>
        /// Used both for spring-back and for ScrollToValues animations.
        /// </summary>
        private const long springDuration = 700;
        /// <summary>
        /// Endpoints for the ScrollToValues interpolation, from the old window to the target
        /// window.
        /// </summary>
        private float targetScrollStartX;
        private float targetScrollEndX;
        private float oldScrollStartX;
        private float oldScrollEndX;
        private IValueAnimator animatorScroll;
        /// <summary>
        /// Order matters. The label paint's text size and axisLineSize must be set before
        /// UpdateLeftGraphMargin, which measures text with paintLabel. graphWidth and graphHeight
        /// keep their 640x480 defaults until SizeChanged runs. Ioc.Curr must be able to supply
        /// ILineDashEffect, IGradientEffect and the animator types.
        /// </summary>
        public ChartBase(IRenderer renderer, float scaledDendity, Action updater)
        {
            this.renderer = renderer;
            this.Update = updater;
            this.scaledDendity = scaledDendity;
            AxisGradeColor = Rendering.Color.FromArgb(156, 156, 156);
            GuidesColor = Rendering.Color.FromArgb(233, 237, 238);
            CaptionColor = Rendering.Color.FromArgb(25, 25, 25);
            LabelColor = Rendering.Color.FromArgb(100, 100, 100);
            BackgroundColor = Rendering.Color.FromArgb(255, 255, 255);
            BackgroundZeroAlpha = Rendering.Color.FromArgb(0, 255, 255, 255);
            Series1Color = Rendering.Color.FromArgb(0, 122, 194);
            Series2Color = Rendering.Color.FromArgb(76, 175, 80);
            paints.Add(paintAxisGrade = renderer.CreatePaint());
            paints.Add(paintGuides = renderer.CreatePaint());
            paints.Add(paintLabel = renderer.CreatePaint());
            paints.Add(paintBackground = renderer.CreatePaint());
            paints.Add(paintSeries1 = renderer.CreatePaint());
            paints.Add(paintSeriesBar1 = renderer.CreatePaint());
            paints.Add(paintAxis = renderer.CreatePaint());
            paintBackground.Color = BackgroundColor;
            paintBackground.Type = ERenderType.fill;
            paintBackground.StrokeWidth = DpToPx(3);
            paintSeries1.Color = Series1Color;
            paintSeries1.Type = ERenderType.stroke;
            // This calls the updater during construction, so the host callback must already be
            // able to handle a redraw request.
            SetSeriesLineWidth(DpToPx(3));
            paintSeriesBar1.Color = Series2Color;
            paintSeriesBar1.Type = ERenderType.fill;
            // Built here with the default height and a zero top margin. SizeChanged rebuilds it
            // for the real size.
            CreateBarGradient();
            pointRadius = DpToPx(4);
            paintAxisGrade.Color = AxisGradeColor;
            paintAxisGrade.Type = ERenderType.stroke;
            paintAxisGrade.StrokeWidth = DpToPx(1);
            paintAxis.Color = Series1Color;
            paintAxis.Type = ERenderType.stroke;
            paintAxis.StrokeWidth = DpToPx(1);
            axisLineSize = DpToPx(9);
            paintGuides.Color = GuidesColor;
            paintGuides.Type = ERenderType.stroke;
            paintGuides.StrokeWidth = DpToPx(1);
            lineDashEffect = Ioc.Curr.GetInstance<ILineDashEffect>();
            // Dash and gap are both 5 dp, used for the horizontal guide lines.
            lineDashEffect.Init(DpToPx(5f), DpToPx(5f));
            paintGuides.SetEffect(lineDashEffect);
            // Vertical guides get at least 50 dp between them and horizontal ticks 35 dp,
            // overriding the field defaults.
            _MinDistBetweenGuidesInPx = DpToPx(50);
            _MinDistBetweenGuidesInPxHor = DpToPx(35);
            paintLabel.Color = LabelColor;
            paintLabel.TextSize = DpToPx(15);
            paintLabel.Type = ERenderType.stroke;
            // For the regular style this only reads the density, so it is safe to call before the
            // sizes are known.
            UpdateGraphStyle();
            graphMarginTop = (int)DpToPx(0);
            graphMarginBottom = (int)DpToPx(60);
            UpdateLeftGraphMargin();
            InitCallbacks();
            InitScrolling();
            gradientAreaWidth = (int)DpToPx(20);
            gradientAreaHeight = (int)DpToPx(5);
            _MinScaleValuesDistance = 10f;
        }
        /// <summary>
        /// Replaces the bar fill gradient with a vertical one running from graphMarginTop to the
        /// full height, light green at the top to dark green at the bottom. Any previous effect is
        /// disposed first so repeated size changes do not leak.
        /// </summary>
        private void CreateBarGradient()
        {
            if (gradientBarEffect != null)
            {
                gradientBarEffect.Dispose();
                gradientBarEffect = null;
            }
            gradientBarEffect = Ioc.Curr.GetInstance<IGradientEffect>();
            var c1 = Rendering.Color.FromArgb(127, 216, 130);
            var c2 = Rendering.Color.FromArgb(55, 150, 57);
            gradientBarEffect.Init(0, graphMarginTop, 0, height, c1, c2);
        }
        public Color AxisGradeColor { get; set; }
        public Color GuidesColor { get; set; }
        public Color CaptionColor { get; set; }
        public Color LabelColor { get; set; }
        public Color BackgroundColor { get; set; }
        public Color Series1Color { get; set; }
        public Color Series2Color { get; set; }
        /// <summary>
        /// Merges points into the named series by Idx; points are never removed. A point whose
        /// target changes keeps its current Value as OldValue, so an animation that is interrupted
        /// restarts from where it was. The range is recomputed before needAnimateData is set, so a
        /// range change can start first. AnimateChangeData then returns early and the value morph
        /// runs when the range animation ends. If the series has no points after the merge, the
        /// method returns without calling Update.
        /// </summary>
        public void RefreshData(string name, IEnumerable<ChartPoint> data, bool animate)
        {
            if (!seriesByName.TryGetValue(name, out Series s))
            {
                s = new Series(name);
                seriesByName.Add(name, s);
            }
            var m = s.Map;
            var points = s.Points;
            var changed = false;
            foreach (var x in data)
            {
                if (m.TryGetValue(x.Idx, out PointChange pc))
                {
                    if (pc.TargetValue != x.Value)
                    {
                        pc.TargetValue = x.Value;
                        // OldValue takes the current Value, which may itself be mid-animation,
                        // rather than the previous target.
                        pc.OldValue = pc.Value;
                        changed = true;
                    }
                }
                else
                {
                    pc = new PointChange(x.Idx, x.Value);
                    points.Add(pc);
                    m.Add(pc.X, pc);
                    changed = true;
                }
            }
            if (points.Count == 0)
                return;
            // Ascending X order is required: the visible-window scans stop at the first invisible
            // point after a visible run. Example: X values 5, 1, 3 become 1, 3, 5, giving minX 1
            // and maxX 5.
            points.Sort((x, y) => x.X > y.X ? 1 : x.X < y.X ? -1 : 0);
            minX = points[0].X;
            maxX = points[points.Count - 1].X;
            UpdateMaxMinValues();
            if (changed)
            {
                // needAnimateData is only raised when animation is enabled. With
                // AnimationDisabled, AnimateChangeData applies the values at once.
                if (!AnimationDisabled && animate)
                    needAnimateData = true;
                if (animate)
                    AnimateChangeData();
                else
                    ApplyNewData();
            }
            Update();
        }
        /// <summary>
        /// Smallest allowed span of the value axis. A value of 0 is ignored, and any accepted
        /// change rescales at once.
        /// </summary>
        public float MinScaleValuesDistance
        {
            get { return _MinScaleValuesDistance; }
            set
            {
                if (value != 0)
                {
                    _MinScaleValuesDistance = value;
                    UpdateMaxMinValues();
                }
            }
        }
        /// <summary>
        /// Computes each series' visible index span and, when animate is true, hands the new value
        /// range to the range animator. When animate is false the drawn range is left alone, which
        /// keeps the axis steady during drags and flings. fast narrows the scan by growing outwards
        /// from the previous visible span and falls back to a full scan if neither old end is still
        /// visible.
        /// </summary>
        private void UpdateMaxMinValues(bool animate = true, bool fast = false)
        {
            float valueMin = float.MaxValue;
            float valueMax = float.MinValue;
            firstVisibleX = int.MaxValue;
            lastVisibleX = int.MinValue;
            foreach (var kv in seriesByName)
            {
                int cnt = kv.Value.Points.Count;
                int fi = 0;
                int li = cnt;
                if (fast && cnt > 0)
                {
                    bool found = false;
                    // Walk left from the old first visible index while points stay visible. i ends
                    // on the first point that is not visible, or on 0.
                    int i = kv.Value.FirstVisibleIdx;
                    for (; i >= 0; i--)
                    {
                        var point = kv.Value.Points[i];
                        if (point.X >= _StartX + _StartXExtra - Eps && point.X <= _EndX + _EndXExtra + Eps)
                        {
                            found = true;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (i < 0)
                        i = 0;
                    // Walk right from the old last visible index. j ends one past the visible run
                    // and becomes the exclusive end of the scan.
                    int j = kv.Value.LastVisibleIdx;
                    for (; j < cnt; j++)
                    {
                        var point = kv.Value.Points[j];
                        if (point.X >= _StartX + _StartXExtra - Eps && point.X <= _EndX + _EndXExtra + Eps)
                        {
                            found = true;
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (!found)
                        j = cnt;
                    if (found)
                    {
                        fi = i;
                        li = j;
                    }
                }
                kv.Value.FirstVisibleIdx = int.MaxValue;
                kv.Value.LastVisibleIdx = int.MinValue;
                bool trackingVisibles = false;
                // Both Value and TargetValue are included, so the range covers the start and end
                // of any value animation in progress.
                for (int i = fi; i < li; i++)
                {
                    var x = kv.Value.Points[i];
                    if (x.X >= _StartX + _StartXExtra - Eps && x.X <= _EndX + _EndXExtra + Eps)
                    {
                        trackingVisibles = true;
                        if (x.TargetValue > valueMax)
                            valueMax = x.TargetValue;
                        if (x.TargetValue < valueMin)
                            valueMin = x.TargetValue;
                        if (x.Value > valueMax)
                            valueMax = x.Value;
                        if (x.Value < valueMin)
                            valueMin = x.Value;
                        if (i < kv.Value.FirstVisibleIdx)
                        {
                            kv.Value.FirstVisibleIdx = i;
                            if (x.X < firstVisibleX)
                                firstVisibleX = x.X;
                        }
                        if (i > kv.Value.LastVisibleIdx)
                        {
                            kv.Value.LastVisibleIdx = i;
                            if (x.X > lastVisibleX)
                                lastVisibleX = x.X;
                        }
                    }
                    else if (trackingVisibles)
                        break;
                }
                // With nothing visible, both indices are set to 0, so drawing code still has a
                // valid index.
                if (!trackingVisibles)
                {
                    kv.Value.FirstVisibleIdx = 0;
                    kv.Value.LastVisibleIdx = 0;
                }
            }
            // The axis always includes zero. Example: visible values 20 to 25 give a range of 0 to
            // 25.
            if (valueMin > 0)
                valueMin = 0;
            // No visible points leaves valueMax at float.MinValue and valueMin clamped to 0, so
            // the range becomes 0 to _MinScaleValuesDistance.
            if (valueMax == float.MinValue)
                valueMax = _MinScaleValuesDistance;
            // Enforces the minimum span. Example: with _MinScaleValuesDistance 10 and values 3 to
            // 5, min 0 and max 5 become 0 to 10.
            if (valueMax - valueMin < _MinScaleValuesDistance)
                valueMax = valueMin + _MinScaleValuesDistance;
            if (animate)
            {
                AnimateChangeMaxMinValues(valueMax, valueMin);
            }
            if (firstVisibleX == int.MaxValue)
            {
                firstVisibleX = 0;
                lastVisibleX = 0;
            }
        }
        private void UpdateVertAxisGuides()
        {
            // Picks the smallest whole multiple of the minimum step that keeps guides about
            // _MinDistBetweenGuidesInPx apart. Example: 50 px minimum, range 0 to 100, step 10,
            // graphHeight 420: 50*100/4200 ≈ 1.19, so m is 2 and the spacing is 20.
            int m = (int)Math.Ceiling(_MinDistBetweenGuidesInPx * (maxValue + maxValueExtra - minValue) / (_GuidesValuesMinDelta * graphHeight));
            _GuidesValuesDelta = _GuidesValuesMinDelta * m;
        }
        private void UpdateHorizAxisGuides()
        {
            // Same rule along x. Example: 35 px minimum, a window 30 units wide, step 1,
            // graphWidth 600: 35*30/600 = 1.75, so m is 2 and a tick is drawn every 2 units.
            int m = (int)Math.Ceiling(_MinDistBetweenGuidesInPxHor * (_EndX - _StartX) / (_GuidesXMinDelta * graphWidth));
            _GuidesXDelta = _GuidesXMinDelta * m;
        }
        /// <summary>
        /// Number of digits reserved for y labels. Changing it resizes the left margin and graph
        /// width and recomputes the tick spacing.
        /// </summary>
        public int MaxValueLabelLength
        {
            get { return _MaxValueLabelLength; }
            set
            {
                if (_MaxValueLabelLength != value)
                {
                    _MaxValueLabelLength = value;
                    UpdateLeftGraphMargin();
                    graphWidth = width - graphMarginLeft;
                    UpdateHorizAxisGuides();
                    Update();
                }
            }
        }
        /// <summary>
        /// Reserves room for the widest label by measuring a string of that many zeros. Example:
        /// seven zeros measuring 60 px give a margin of 60 px plus 2 dp plus the tick length.
        /// </summary>
        private void UpdateLeftGraphMargin()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < _MaxValueLabelLength; i++)
                sb.Append("0");
            float maxWidth = paintLabel.GetTextBounds(sb.ToString()).Width();
            graphMarginLeft = (int)(maxWidth + DpToPx(2) + axisLineSize);
        }
        /// <summary>
        /// Setting a new step recomputes the guide spacing but does not call Update, so the change
        /// appears at the next redraw.
        /// </summary>
        public float GuidesValuesMinDelata
        {
            get { return _GuidesValuesMinDelta; }
            set
            {
                if (_GuidesValuesMinDelta != value)
                {
                    _GuidesValuesMinDelta = value;
                    UpdateVertAxisGuides();
                }
            }
        }
        public float GuidesXMinDelata
        {
            get { return _GuidesXMinDelta; }
            set
            {
                if (_GuidesXMinDelta != value)
                {
                    _GuidesXMinDelta = value;
                    UpdateHorizAxisGuides();
                }
            }
        }
        /// <summary>
        /// Read and written in dp and stored in pixels.
        /// </summary>
        public float MinDistBetweenGuidesVert
        {
            get { return PxToDp(_MinDistBetweenGuidesInPx); }
            set
            {
                float v = DpToPx(value);
                if (v != _MinDistBetweenGuidesInPx)
                {
                    _MinDistBetweenGuidesInPx = v;
                    UpdateVertAxisGuides();
                }
            }
        }
        public float MinDistBetweenGuidesHor
        {
            get { return PxToDp(_MinDistBetweenGuidesInPxHor); }
            set
            {
                float v = DpToPx(value);
                if (v != _MinDistBetweenGuidesInPxHor)
                {
                    _MinDistBetweenGuidesInPxHor = v;
                    UpdateHorizAxisGuides();
                }
            }
        }
        private float DpToPx(float dp)
        {
            return scaledDendity * dp;
        }
        private float PxToDp(float px)
        {
            return px / scaledDendity;
        }
        /// <summary>
        /// Geometry must be recomputed in this order. The graph size follows from the fixed
        /// margins, the guide spacing and the bar-style padding depend on the graph size, and the
        /// bar gradient depends on the height.
        /// </summary>
        public void SizeChanged(int w, int h)
        {
            width = w;
            height = h;
            widthDp = width / scaledDendity;
            heightDp = height / scaledDendity;
            graphWidth = width - graphMarginLeft;
            graphHeight = height - graphMarginTop - graphMarginBottom;
            UpdateVertAxisGuides();
            UpdateHorizAxisGuides();
            UpdateGraphStyle();
            CreateBarGradient();
            Update();
        }
        /// <summary>
        /// Setting StartX equal to EndX pushes EndX one unit right, because a zero-width window
        /// would divide by zero in the coordinate mapping. Neither setter raises OnScrollChanged.
        /// </summary>
        public float StartX
        {
            get { return _StartX; }
            set
            {
                _StartX = value;
                if (_StartX == _EndX)
                    _EndX = _StartX + 1;
                UpdateMaxMinValues();
                Update();
            }
        }
        public float EndX
        {
            get { return _EndX; }
            set
            {
                _EndX = value;
                if (_EndX == _StartX)
                    _StartX = _EndX - 1;
                UpdateMaxMinValues();
                Update();
            }
        }
        public void SetSeriesLineWidth(float width)
        {
            paintSeries1.StrokeWidth = width;
            Update();
        }
        /// <summary>
        /// Nothing is drawn while minValue equals maxValue. Both start at 0 and only differ once a
        /// range has been applied or the range animation has begun. Series drawing is wrapped in
        /// Save/RestoreState because it installs a clip. The fling step runs after drawing, using
        /// the time supplied here.
        /// </summary>
        public void Draw(double time)
        {
            if (_StartX == _EndX)
                return;
            if (minValue == maxValue)
                return;
            renderer.Begin();
            renderer.SetPaint(paintBackground);
            renderer.Clear(BackgroundColor, width, height);
            DrawXLinesAndGuides();
            DrawYLabelsAndGuides();
            renderer.SaveState();
            if (_Style == EStyle.regular)
                DrawSeriesRegular();
            else
            {
                DrawSeriesBar();
                DrawAxis();
            }
            renderer.RestoreState();
            // Fades the top strip from the background colour to transparent, so content under the
            // top edge blends out.
            renderer.DrawGradientRect(0, 0, width, gradientAreaHeight, new PointF(0, 0), new PointF(0, gradientAreaHeight), BackgroundColor, BackgroundZeroAlpha);
            TrackingUpdate(time);
            AnimateMovingUpdate(time);
            renderer.End();
        }
        /// <summary>
        /// Draws x-axis ticks and labels inside a clip band below the graph that reaches 8 dp left
        /// of the plot. The first tick is the multiple of the spacing at or below firstVisibleX,
        /// and ticks continue one spacing past lastVisibleX. Example: firstVisibleX 13 and spacing
        /// 5 give a remainder of 3, so ticks start at 10.
        /// </summary>
        private void DrawXLinesAndGuides()
        {
            var path = renderer.CreatePath();
            var path2 = renderer.CreatePath();
            float labelClipExtra = DpToPx(8);
            renderer.SaveState();
            renderer.ClipRect(graphMarginLeft - labelClipExtra, height - graphMarginBottom, width, height);
            int v1 = firstVisibleX;
            int guides = (int)_GuidesXDelta;
            int m = v1 % guides;
            int v;
            if (m == 0)
                v = v1 - 0;
            else
                v = v1 - m;
            float i = v;
            renderer.SetPaint(paintLabel);
            int v2 = lastVisibleX + guides;
            while (i <= v2)
            {
                // xGradesTopOffset drops the ticks slightly below the axis in the regular style.
                // Each tick runs downward by axisLineSize.
                PointF point = GetGraphPointForXAxis(i) + new SizeF(0, xGradesTopOffset);
                PointF tickEnd = new PointF(point.X, point.Y + axisLineSize);
                path.MoveTo(tickEnd.X, tickEnd.Y);
                path.LineTo(point.X, point.Y);
                string s = labelXCallback((int)i);
                // Each label line moves down by the text size plus 5 dp.
                var lineOffset = paintLabel.TextSize + DpToPx(5);
                DrawMultilineText(s, tickEnd.X, tickEnd.Y + lineOffset, lineOffset);
                i += _GuidesXDelta;
            }
            renderer.SetPaint(paintAxisGrade);
            renderer.DrawPath(path);
            path.Dispose();
            path2.Dispose();
            renderer.RestoreState();
            float clipTop = height - graphMarginBottom;
            float clipLeft = graphMarginLeft - labelClipExtra;
            renderer.SetPaint(paintBackground);
            // After the clip is restored, an 8 dp strip fading from the background colour to
            // transparent is painted left of the plot, so x labels scrolling out fade instead of
            // being cut off.
            renderer.DrawGradientRect(clipLeft, clipTop, labelClipExtra, graphMarginBottom, new PointF(clipLeft, 0), new PointF(clipLeft + labelClipExtra, 0), BackgroundColor, BackgroundZeroAlpha);
        }
        /// <summary>
        /// Centres each '\n'-separated line on x. Subtracting bounds.Left corrects for glyphs whose
        /// bounds do not start at 0.
        /// </summary>
        private void DrawMultilineText(string text, float x, float firstLineY, float lineOffset)
        {
            var lns = text.Split('\n');
            var y = firstLineY;
            for (int i = 0; i < lns.Length; i++)
            {
                var bounds = paintLabel.GetTextBounds(lns[i]);
                renderer.DrawText(lns[i], x - bounds.Width() * 0.5f - bounds.Left, y);
                y += lineOffset;
            }
        }
        /// <summary>
        /// Draws y ticks, right-aligned labels and dashed guides from minValue upward. The loop
        /// runs two spacings past the mapped maximum because the mapping leaves headroom above it
        /// that should still get guides.
        /// </summary>
        private void DrawYLabelsAndGuides()
        {
            var path = renderer.CreatePath();
            var path2 = renderer.CreatePath();
            float v = minValue;
            renderer.SetPaint(paintLabel);
            float v2 = maxValue + maxValueExtra + 2 * _GuidesValuesDelta;
            while (v <= v2)
            {
                var y = v;
                PointF point = GetGraphPointForYAxis(y);
                PointF guideEnd = point + new SizeF(graphWidth, 0);
                path.MoveTo(point.X - axisLineSize, point.Y);
                path.LineTo(point.X, point.Y);
                string s = labelYCallback(y);
                var bounds = paintLabel.GetTextBounds(s);
                // Label is right-aligned 4 dp left of the tick. Half of bounds.Bottom shifts it
                // down so the text sits roughly centred on the guide.
                renderer.DrawText(s, point.X - bounds.Width() - axisLineSize - DpToPx(4), point.Y + bounds.Bottom * 0.5f);
                path2.MoveTo(point);
                path2.LineTo(guideEnd);
                v += _GuidesValuesDelta;
            }
            renderer.SetPaint(paintAxisGrade);
            renderer.DrawPath(path);
            renderer.SetPaint(paintGuides);
            renderer.DrawPath(path2);
            path.Dispose();
            path2.Dispose();
        }
        /// <summary>
        /// Changing the style recalculates paddings and clip inset, then requests a redraw.
        /// </summary>
        public EStyle Style
        {
            get { return _Style; }
            set
            {
                if (_Style != value)
                {
                    _Style = value;
                    UpdateGraphStyle();
                    Update();
                }
            }
        }
        /// <summary>
        /// Regular style uses fixed dp paddings and a negative clip inset for edge markers. Bar
        /// style pads each side by the pixel width of one x unit divided by 2.3, so the outer bars
        /// (0.35 units either side of their x) fit. Example: graphWidth 600 and a 30-unit window
        /// give 20 px per unit and padding of about 8.7 px. This is only recomputed on style change
        /// and SizeChanged, not while scrolling.
        /// </summary>
        private void UpdateGraphStyle()
        {
            if (_Style == EStyle.regular)
            {
                graphPaddingLeft = DpToPx(8);
                graphPaddingRight = DpToPx(8);
                graphPaddingBottom = DpToPx(6);
                graphClipInset = (int)DpToPx(-4);
                xGradesTopOffset = DpToPx(4);
            }
            else
            {
                float v = graphWidth / (_EndX - _StartX) / 2.3f;
                graphPaddingLeft = v;
                graphPaddingRight = v;
                graphPaddingBottom = DpToPx(0);
                graphClipInset = (int)DpToPx(0);
                xGradesTopOffset = 0;
            }
        }
        /// <summary>
        /// Draws each series from FirstVisibleIdx to LastVisibleIdx. Every segment is clipped with
        /// Cohen–Sutherland, and the segment and its end marker are added only when part of it lies
        /// inside the clip rectangle. The first marker is always added. A second pass fills each
        /// marker with the background colour at a radius half a stroke smaller, leaving hollow
        /// rings. All series use paintSeries1.
        /// </summary>
        private void DrawSeriesRegular()
        {
            var clipR = new AlgCohenSutherland.Rect(graphMarginLeft + graphClipInset, graphMarginTop, graphMarginLeft + graphWidth - graphClipInset, graphMarginTop + graphHeight - graphClipInset);
            renderer.ClipRect(clipR.xMin, clipR.yMin, clipR.xMax, clipR.yMax);
            var pts = new PointF[2];
            foreach (var ss in seriesByName)
            {
                using (var path = renderer.CreatePath())
                {
                    var s = ss.Value;
                    if (s.Points.Count == 0)
                        continue;
                    renderer.SetPaint(paintSeries1);
                    int fi = s.FirstVisibleIdx;
                    int li = s.LastVisibleIdx;
                    PointF p = GetGraphPoint(s.Points[fi]);
                    path.MoveTo(p);
                    path.AddCircle(p.X, p.Y, pointRadius);
                    var pp = p;
                    for (int i = fi + 1; i <= li; i++)
                    {
                        PointF c = GetGraphPoint(s.Points[i]);
                        // pts receives the clipped endpoints. The MoveTo to c restarts the path at
                        // the real point so the circle is centred correctly.
                        if (AlgCohenSutherland.CohenSutherlandLineClip(clipR, pp, c, pts))
                        {
                            path.MoveTo(pts[0]);
                            path.LineTo(pts[1]);
                            path.MoveTo(c);
                            path.AddCircle(c.X, c.Y, pointRadius);
                        }
                        pp = c;
                    }
                    renderer.DrawPath(path);
                    renderer.SetPaint(paintBackground);
                    for (int i = fi; i <= li; i++)
                    {
                        PointF c = GetGraphPoint(s.Points[i]);
                        renderer.DrawCircle(c.X, c.Y, pointRadius - paintSeries1.StrokeWidth * 0.5f);
                    }
                }
            }
        }
        /// <summary>
        /// Bars are filled with the vertical gradient, which is attached to the paint only for this
        /// pass and detached afterwards. Each bar spans from the point's y down to the y of value
        /// 0, and is 0.7 x-units wide, 0.35 either side of its x.
        /// </summary>
        private void DrawSeriesBar()
        {
            var clipR = new AlgCohenSutherland.Rect(graphMarginLeft + graphClipInset, graphMarginTop, graphMarginLeft + graphWidth - graphClipInset, graphMarginTop + graphHeight - graphClipInset);
            renderer.ClipRect(clipR.xMin, clipR.yMin, clipR.xMax, clipR.yMax);
            paintSeriesBar1.SetEffect(gradientBarEffect);
            renderer.SetPaint(paintSeriesBar1);
            foreach (var ss in seriesByName)
            {
                using (var path = renderer.CreatePath())
                {
                    var s = ss.Value;
                    if (s.Points.Count == 0)
                        continue;
                    int fi = s.FirstVisibleIdx;
                    int li = s.LastVisibleIdx;
                    PointF c0 = GetGraphPoint(0, 0);
                    var baseY = c0.Y;
                    // Half-width in pixels of 0.35 x-units, measured as an offset from the mapped
                    // x of 0.
                    var hw = GetGraphPointForXAxis(0.35f).X - c0.X;
                    for (int i = fi; i <= li; i++)
                    {
                        PointF c = GetGraphPoint(s.Points[i]);
                        var v = c.Y;
                        if (v < clipR.yMin)
                            v = clipR.yMin;
                        if (v > clipR.yMax)
                            v = clipR.yMax;
                        path.AddRect(c.X - hw, c.Y, c.X + hw, baseY);
                    }
                    renderer.DrawPath(path);
                }
            }
            paintSeriesBar1.SetEffect(null);
        }
        /// <summary>
        /// Bar style only: an x-axis line at the bottom of the graph area to the right edge, and a
        /// y-axis line from there to the top of the view.
        /// </summary>
        private void DrawAxis()
        {
            renderer.SetPaint(paintAxis);
            float top = 0;
            float bottom = height - graphMarginBottom;
            float x = graphMarginLeft;
            renderer.DrawLine(x, bottom, width, bottom);
            renderer.DrawLine(x, bottom, x, top);
        }
        private PointF GetGraphPoint(PointChange p)
        {
            return GetGraphPoint(p.X, p.Value);
        }
        /// <summary>
        /// Maps data coordinates to pixels. Points left of _StartX ignore the end overscroll and
        /// points right of _EndX ignore the start overscroll, so only the overscrolled side is
        /// stretched. Vertically, mn maps to the bottom of the plot and mx to
        /// _MinDistBetweenGuidesInPx below the top of the plotting height. Example: height 480,
        /// bottom margin 60, bottom padding 6, graphHeight 420, minimum guide distance 50: mn maps
        /// to y 414 and mx to y 50.
        /// </summary>
        private PointF GetGraphPoint(float x, float value)
        {
            float sx = _StartX + _StartXExtra;
            float ex = _EndX + _EndXExtra;
            if (x < _StartX)
                ex -= _EndXExtra;
            else if (x > _EndX)
                sx -= _StartXExtra;
            float w = graphWidth - graphPaddingLeft - graphPaddingRight;
            float h = graphHeight - graphPaddingBottom;
            var mn = minValue + minValueExtra;
            var mx = maxValue + maxValueExtra;
            float xpt = (x - sx) / (ex - sx) * w + graphMarginLeft + graphPaddingLeft;
            float ypt = height - (value - mn) / (mx - mn) * (h - _MinDistBetweenGuidesInPx) - graphMarginBottom - graphPaddingBottom;
            return new PointF(xpt, ypt);
        }
        /// <summary>
        /// Same vertical mapping as GetGraphPoint, pinned to the left edge of the plot where y
        /// ticks and guides start.
        /// </summary>
        private PointF GetGraphPointForYAxis(float value)
        {
            var mn = minValue + minValueExtra;
            var mx = maxValue + maxValueExtra;
            float h = graphHeight - graphPaddingBottom;
            float xpt = graphMarginLeft;
            float ypt = height - ((value - mn) / (mx - mn)) * (h - _MinDistBetweenGuidesInPx) - graphMarginBottom - graphPaddingBottom;
            return new PointF(xpt, ypt);
        }
        /// <summary>
        /// Same horizontal mapping as GetGraphPoint, with y on the x-axis line and no bottom
        /// padding.
        /// </summary>
        private PointF GetGraphPointForXAxis(float x)
        {
            float sx = _StartX + _StartXExtra;
            float ex = _EndX + _EndXExtra;
            if (x < _StartX)
                ex -= _EndXExtra;
            else if (x > _EndX)
                sx -= _StartXExtra;
            float w = graphWidth - graphPaddingLeft - graphPaddingRight;
            float xpt = (x - sx) / (ex - sx) * w + graphMarginLeft + graphPaddingLeft;
            float ypt = height - graphMarginBottom;
            return new PointF(xpt, ypt);
        }
        public bool AnimationDisabled { get; set; }
        private bool IsDataAnimating
        {
            get { return animatorChangeValues != null; }
        }
        /// <summary>
        /// Runs a 500-unit, 0 to 1 interpolation of point values from OldValue to TargetValue. If a
        /// range animation is running, it returns without clearing needAnimateData, so the range
        /// animation's end handler starts this later. A running value animation is cancelled and
        /// replaced.
        /// </summary>
        private void AnimateChangeData()
        {
            if (AnimationDisabled)
            {
                ApplyNewData();
                return;
            }
            if (animatorMaxMinValues != null)
                return;
            currentValueStage = 0;
            if (animatorChangeValues != null)
                animatorChangeValues.Cancel();
            animatorChangeValues = Ioc.Curr.GetInstance<IValueAnimator>();
            animatorChangeValues.AnimationEnd += AnimatorChangeValues_AnimationEnd;
            animatorChangeValues.StartValue = 0;
            animatorChangeValues.EndValue = 1;
            animatorChangeValues.Update += AnimatorChangeVales_Update;
            animatorChangeValues.Duration = 500;
            animatorChangeValues.SetInterpolator(Ioc.Curr.GetInstance<IAccelerateDecelerateInterpolator>());
            animatorChangeValues.Start();
            needAnimateData = false;
        }
        /// <summary>
        /// Only the currently visible points are interpolated each frame. Points outside the window
        /// jump straight to their targets when the animation ends.
        /// </summary>
        private void ChangeDataStep()
        {
            if (!IsDataAnimating)
                return;
            if (lastStage != currentValueStage)
            {
                foreach (var kv in seriesByName)
                {
                    var s = kv.Value;
                    if (s.Points.Count == 0)
                        continue;
                    int fi = s.FirstVisibleIdx;
                    int li = s.LastVisibleIdx;
                    var list = s.Points;
                    for (int i = fi; i <= li; i++)
                    {
                        var x = list[i];
                        x.Value = x.OldValue + (x.TargetValue - x.OldValue) * currentValueStage;
                    }
                }
            }
            lastStage = currentValueStage;
        }
        private void AnimatorChangeVales_Update(object sender, AnimatorUpdateEventArgs e)
        {
            float v = ((IValueAnimator)e.Animation).AnimatedValue;
            currentValueStage = v;
            ChangeDataStep();
            Update();
        }
        /// <summary>
        /// Snaps every point in every series to its target, then recomputes the range with
        /// animation. Because animatorChangeValues is already null here, the axis can now rescale
        /// to fit the new values.
        /// </summary>
        private void AnimatorChangeValues_AnimationEnd(object sender, EventArgs e)
        {
            if (animatorChangeValues != null)
            {
                animatorChangeValues.Dispose();
                animatorChangeValues = null;
            }
            foreach (var kv in seriesByName)
            {
                var s = kv.Value;
                if (s.Points.Count == 0)
                    continue;
                var list = s.Points;
                for (int i = 0; i < list.Count; i++)
                {
                    var x = list[i];
                    x.Value = x.TargetValue;
                }
            }
            UpdateMaxMinValues(true);
            Update();
        }
        /// <summary>
        /// Immediate, non-animated application. It does not request a redraw; RefreshData does that
        /// afterwards.
        /// </summary>
        private void ApplyNewData()
        {
            foreach (var kv in seriesByName)
            {
                foreach (var x in kv.Value.Points)
                {
                    x.Value = x.TargetValue;
                }
            }
        }
        /// <summary>
        /// The null check after Cancel matters: if Cancel raises AnimationEnd, that handler has
        /// already disposed the animator and cleared the field.
        /// </summary>
        private void StopMaxMinValuesAnimating()
        {
            if (animatorMaxMinValues != null)
            {
                animatorMaxMinValues.Cancel();
                if (animatorMaxMinValues != null)
                {
                    animatorMaxMinValues.Dispose();
                    animatorMaxMinValues = null;
                }
            }
        }
        /// <summary>
        /// Skips while a value animation is pending or running, and when the requested range is
        /// already the target or the current range. During a drag the target is stored but nothing
        /// starts. Otherwise it animates from the current range over 300 units after a 500-unit
        /// delay, or applies at once when animation is disabled.
        /// </summary>
        private void AnimateChangeMaxMinValues(float max, float min)
        {
            if (needAnimateData)
                return;
            if (animatorChangeValues != null)
                return;
            if (animatorMaxMinValues != null)
            {
                if (max == maxValueTarget && min == minValueTarget)
                    return;
            }
            else if (max == maxValue && min == minValue)
            {
                return; //не меняем
            }
            StopMaxMinValuesAnimating();
            maxValueTarget = max;
            minValueTarget = min;
            if (isTracking)
                return;
            if (AnimationDisabled || IsDataAnimating)
            {
                maxValue = maxValueTarget;
                minValue = minValueTarget;
                UpdateVertAxisGuides();
                return;
            }
            prevMaxValue = maxValue;
            prevMinValue = minValue;
            animatorMaxMinValues = Ioc.Curr.GetInstance<IValueAnimator>();
            animatorMaxMinValues.AnimationEnd += AnimtorMaxMinValues_AnimationEnd;
            animatorMaxMinValues.StartValue = 0;
            animatorMaxMinValues.EndValue = 1;
            animatorMaxMinValues.Update += AnimtorMaxMinValues_Update;
            animatorMaxMinValues.Duration = 300;
            animatorMaxMinValues.SetInterpolator(Ioc.Curr.GetInstance<IAccelerateDecelerateInterpolator>());
            animatorMaxMinValues.StartDelay = 500;
            animatorMaxMinValues.Start();
        }
        /// <summary>
        /// After the range settles, starts any value animation that was deferred by
        /// needAnimateData.
        /// </summary>
        private void AnimtorMaxMinValues_AnimationEnd(object sender, EventArgs e)
        {
            if (animatorMaxMinValues != null)
            {
                animatorMaxMinValues.Dispose();
                animatorMaxMinValues = null;
            }
            Update();
            if (needAnimateData)
            {
                AnimateChangeData();
            }
        }
        /// <summary>
        /// Linear blend between the previous and target range, still enforcing the minimum span.
        /// Example: 0 to 100 blending to 0 to 40 at 0.5 gives 0 to 70.
        /// </summary>
        private void AnimtorMaxMinValues_Update(object sender, AnimatorUpdateEventArgs e)
        {
            float animValue = ((IValueAnimator)e.Animation).AnimatedValue;
            minValue = (minValueTarget - prevMinValue) * animValue + prevMinValue;
            maxValue = (maxValueTarget - prevMaxValue) * animValue + prevMaxValue;
            if (Math.Abs(maxValue - minValue) < _MinScaleValuesDistance)
            {
                maxValue = minValue + _MinScaleValuesDistance;
            }
            UpdateVertAxisGuides();
            Update();
        }
        /// <summary>
        /// Starts a fling. The very long animator only acts as a frame pump that calls Update each
        /// tick; the motion itself is computed in AnimateMovingUpdate from the host's time. An
        /// existing pump is reused.
        /// </summary>
        private void StartMoving(double time, float velocity)
        {
            lastAnimateUpdateTime = time;
            this.velocity = velocity;
            isMovingAnimate = true;
            if (animatorMoving == null)
            {
                animatorMoving = Ioc.Curr.GetInstance<IValueAnimator>();
                animatorMoving.Duration = 1000000;
                animatorMoving.Update += AnimatorMoving_Update;
                animatorMoving.AnimationEnd += AnimatorMoving_AnimationEnd;
                animatorMoving.Start();
            }
        }
        private void AnimatorMoving_AnimationEnd(object sender, EventArgs e)
        {
            StopMoving();
        }
        private void AnimatorMoving_Update(object sender, AnimatorUpdateEventArgs e)
        {
            Update();
        }
        private void StopMoving()
        {
            isMovingAnimate = false;
            velocity = 0;
            if (animatorMoving != null)
            {
                animatorMoving.Cancel();
                if (animatorMoving != null)
                {
                    animatorMoving.Dispose();
                    animatorMoving = null;
                }
            }
        }
        /// <summary>
        /// Final settle after any scroll: rescans with range animation, notifies listeners, and
        /// forces a garbage collection only when no fling, spring, value or scroll animation is
        /// active.
        /// </summary>
        private void ScrollingStopped()
        {
            UpdateMaxMinValues(true, true);
            OnScrollChanged?.Invoke(this, _StartX, _EndX);
            if (!isMovingAnimate && !IsSpringAnimating && !IsDataAnimating && !IsScrollingAnimate)
                GC.Collect();
        }
        /// <summary>
        /// Advances a fling by one frame. Speed is clamped to ±400 and the step to 0.1 time units
        /// so a stalled frame cannot jump far. Crossing minX or maxX pins the window at the bound,
        /// moves the overshoot into the matching extra, and brakes 16 times harder. When speed
        /// falls below 0.01, the fling stops and either a spring starts or scrolling settles.
        /// </summary>
        private void AnimateMovingUpdate(double time)
        {
            if (isMovingAnimate)
            {
                if (velocity > 400f)
                    velocity = 400f;
                if (velocity < -400f)
                    velocity = -400f;
                else if (Math.Abs(velocity) < 0.01f)
                {
                    StopMoving();
                    if (!AnimateSpringIfNeed())
                    {
                        ScrollingStopped();
                    }
                    return;
                }
                double t = time - lastAnimateUpdateTime;
                if (t > 0.1f)
                    t = 0.1f;
                float dx = (float)(velocity * t);
                _StartX += dx;
                _EndX += dx;
                //springing
                float speedScale = 1;
                if (_StartX < minX)
                {
                    // Shifting both ends by the overshoot keeps the window width unchanged while
                    // pinning _StartX to minX.
                    float d = (minX - StartX);
                    _StartXExtra += -d;
                    _EndX += d;
                    _StartX = minX;
                    speedScale = 16;
                }
                if (_EndX > maxX)
                {
                    float d = (_EndX - maxX);
                    _EndXExtra += d;
                    _StartX -= d;
                    _EndX = maxX;
                    speedScale = 16;
                }
                double absV = Math.Abs(velocity / 400f);
                double v2 = absV * absV;
                // Friction grows with the square of speed. Example: speed 400 at a 0.016 step
                // loses 15001*0.016 ≈ 240, leaving 160. Speed 40 loses 151*0.016 ≈ 2.4.
                double dv = Math.Sign(velocity) * (v2 * 15000 + 1) * speedScale * t;
                // If one step's friction exceeds the speed, the fling stops instead of reversing
                // direction.
                if (Math.Abs(dv) > Math.Abs(velocity))
                {
                    velocity = 0;
                }
                else
                {
                    velocity -= dv;
                }
                lastAnimateUpdateTime = time;
                // Fast scan without range animation keeps visible indices current while the axis
                // stays put until ScrollingStopped.
                UpdateMaxMinValues(false, true);
                OnScrollChanged?.Invoke(this, _StartX, _EndX);
                Update();
            }
        }
        /// <summary>
        /// Runs only once, guarded by the disposed flag. Clears series, disposes the renderer and
        /// every paint, disables animation, stops the scroll, fling, spring and range animators,
        /// cancels the value animator, drops callbacks and disposes both effects.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {

                seriesByName.Clear();
                renderer.Dispose();
                renderer = null;
                foreach (var p in paints)
                {
                    p.Dispose();
                }
                paints.Clear();
                labelXCallback = null;
                labelYCallback = null;
                AnimationDisabled = true;
                StopScrollAnimation();
                if (animatorChangeValues != null)
                    animatorChangeValues.Cancel();
                StopMoving();
                StopSpringAnimation();
                StopMaxMinValuesAnimating();
                Update = null;
                OnScrollChanged = null;
                disposed = true;
                if (gradientBarEffect != null)
                {
                    gradientBarEffect.Dispose();
                    gradientBarEffect = null;
                }
                if (lineDashEffect != null)
                {
                    lineDashEffect.Dispose();
                    lineDashEffect = null;
                }
            }
        }
        /// <summary>
        /// Default labels: x as its integer text, y truncated towards zero (12.7 shows as "12").
        /// </summary>
        private void InitCallbacks()
        {
            labelXCallback = x => x.ToString();
            labelYCallback = x => ((int)x).ToString();
        }
        public void SetLabelXConverter(LabelXConverter cb)
        {
            labelXCallback = cb;
        }
        public void SetLabelYConverter(LabelYConverter cb)
        {
            labelYCallback = cb;
        }
        private void InitScrolling()
        {
        }
        private void TrackingUpdate(double time)
        {
        }
        /// <summary>
        /// Begins a drag. It snapshots the window and the extra, stops fling and spring, and
        /// restarts velocity tracking from the current _StartX.
        /// </summary>
        public void OnTouchDown(double time, PointF pos)
        {
            isTracking = true;
            startTouchPoint = pos;
            startX_OnBeginMove = _StartX;
            endX_OnBeginMove = _EndX;
            StopMoving();
            StopSpringAnimation();
            velocityTracker.Reset();
            velocityTracker.AddPoint(time, _StartX);
            maxValueExtra_OnBeginMove = maxValueExtra;
            Update();
        }
        public void OnTouchUp(double time, PointF pos)
        {
            TouchEnded(time, pos);
        }
        /// <summary>
        /// Converts the finger's horizontal pixel offset to x units at the current zoom and moves
        /// the window the opposite way from the snapshot. A move with no change in either axis is
        /// ignored.
        /// </summary>
        public void OnTouchMove(double time, PointF pos)
        {
            if (isTracking)
            {
                float dx = (pos.X - startTouchPoint.X);
                float dy = (pos.Y - startTouchPoint.Y);
                if (dx == 0 && dy == 0)
                    return;
                float delta = (dx) * (_EndX - _StartX) / graphWidth;
                var startX = startX_OnBeginMove;
                var endX = endX_OnBeginMove;
                _StartX = startX_OnBeginMove - delta;
                _EndX = endX_OnBeginMove - delta;
                bool toRight = dx < 0;
                // Dragging left past maxX: the window moves only by the room left before the
                // bound, and 30% of the remaining drag becomes _EndXExtra. Example: endX 95, maxX
                // 100, a drag of 8 units: room is 5, the remaining 3 gives an extra of 0.9, and
                // EndX stops at 100.
                if (_EndX > maxX && toRight)
                {

                    float overbound_delta = maxX - endX;
                    if (overbound_delta < 0)
                        overbound_delta = 0;
                    float left_delta = -delta - overbound_delta;
                    _EndX = endX + overbound_delta;
                    _EndXExtra = left_delta * 0.3f;
                    _StartX = startX + overbound_delta;
                }
                else if (_StartX < minX && dx > 0)
                {
                    float overbound_delta = startX - minX;
                    if (overbound_delta < 0)
                        overbound_delta = 0;
                    float left_delta = delta - overbound_delta;
                    _StartX = startX - overbound_delta;
                    _StartXExtra = -left_delta * 0.3f;
                    _EndX = endX - overbound_delta;
                }
                velocityTracker.AddPoint(time, _StartX);
                UpdateMaxMinValues(false, true);
                Update();
            }
        }
        public void OnTouchCancel(double time, PointF pos)
        {
            TouchEnded(time, pos);
        }
        /// <summary>
        /// A release with measurable velocity starts a fling; otherwise scrolling settles
        /// immediately. A spring also starts if the drag left any overscroll.
        /// </summary>
        private void TouchEnded(double time, PointF pos)
        {
            isTracking = false;
            float vel = velocityTracker.CalcVelocity();
            if (Math.Abs(vel) > 0.01f)
                StartMoving(time, vel);
            else
            {
                ScrollingStopped();
            }
            AnimateSpringIfNeed();
            Update();
        }
        private bool IsSpringAnimating
        {
            get { return animatorSpring != null; }
        }
        /// <summary>
        /// Animates whichever overscroll is set back to 0, the start side taking priority, and
        /// returns whether a spring started. The caller uses the result to decide whether to settle
        /// now or let the spring's end handler do it. When neither extra is large enough, any tiny
        /// _EndXExtra residue is cleared.
        /// </summary>
        private bool AnimateSpringIfNeed()
        {
            StopSpringAnimation();
            if (Math.Abs(_StartXExtra) > 0.00001f)
            {
                animatorSpring = Ioc.Curr.GetInstance<IValueAnimator>();
                animatorSpring.AnimationEnd += AnimatorSpring_AnimationEnd;
                animatorSpring.StartValue = _StartXExtra;
                animatorSpring.EndValue = 0;
                animatorSpring.Update += AnimatorSpringStart_Update;
                animatorSpring.Duration = springDuration;
                animatorSpring.SetInterpolator(Ioc.Curr.GetInstance<IDecelerateInterpolator>());
                animatorSpring.Start();
                return true;
            }
            else if (Math.Abs(_EndXExtra) > 0.00001f)
            {
                _StartXExtra = 0;
                animatorSpring = Ioc.Curr.GetInstance<IValueAnimator>();
                animatorSpring.AnimationEnd += AnimatorSpring_AnimationEnd;
                animatorSpring.StartValue = _EndXExtra;
                animatorSpring.EndValue = 0;
                animatorSpring.Update += AnimatorSpringEnd_Update;
                animatorSpring.Duration = springDuration;
                animatorSpring.SetInterpolator(Ioc.Curr.GetInstance<IDecelerateInterpolator>());
                animatorSpring.Start();
                return true;
            }
            else
                _EndXExtra = 0;
            return false;
        }
        private void StopSpringAnimation()
        {
            if (animatorSpring != null)
            {
                animatorSpring.Cancel();
                if (animatorSpring != null)
                {
                    animatorSpring.Dispose();
                    animatorSpring = null;
                }
            }
        }
        /// <summary>
        /// Each spring frame does a full rescan with range animation, so the axis follows the
        /// content as it springs back.
        /// </summary>
        private void AnimatorSpringStart_Update(object sender, AnimatorUpdateEventArgs e)
        {
            float v = ((IValueAnimator)e.Animation).AnimatedValue;
            _StartXExtra = v;
            UpdateMaxMinValues();
            Update();
        }
        private void AnimatorSpringEnd_Update(object sender, AnimatorUpdateEventArgs e)
        {
            float v = ((IValueAnimator)e.Animation).AnimatedValue;
            _EndXExtra = v;
            UpdateMaxMinValues();
            Update();
        }
        /// <summary>
        /// Clears both extras in case the animator ended before reaching 0, then settles the
        /// scroll.
        /// </summary>
        private void AnimatorSpring_AnimationEnd(object sender, EventArgs e)
        {
            _StartXExtra = 0;
            _EndXExtra = 0;
            if (animatorSpring != null)
            {
                animatorSpring.Dispose();
                animatorSpring = null;
            }
            ScrollingStopped();
        }
        public bool IsScrollingAnimate
        {
            get { return animatorScroll != null; }
        }
        /// <summary>
        /// Endpoints are captured before the previous scroll animation is stopped, so a new request
        /// starts from the current mid-animation window. Any fling is stopped. With animation
        /// disabled, the window jumps and listeners are notified at once.
        /// </summary>
        public void ScrollToValues(float startX, float endX)
        {
            targetScrollStartX = startX;
            targetScrollEndX = endX;
            oldScrollStartX = _StartX;
            oldScrollEndX = _EndX;
            StopScrollAnimation();
            StopMoving();
            if (AnimationDisabled)
            {
                _StartX = targetScrollStartX;
                _EndX = targetScrollEndX;
                UpdateMaxMinValues();
                OnScrollChanged?.Invoke(this, _StartX, _EndX);
                Update();
                return;
            }
            animatorScroll = Ioc.Curr.GetInstance<IValueAnimator>();
            animatorScroll.AnimationEnd += AnimatorScroll_AnimationEnd;
            animatorScroll.StartValue = 0;
            animatorScroll.EndValue = 1;
            animatorScroll.Update += AnimatorScroll_Update;
            animatorScroll.Duration = springDuration;
            animatorScroll.SetInterpolator(Ioc.Curr.GetInstance<IDecelerateInterpolator>());
            animatorScroll.Start();
        }
        private void StopScrollAnimation()
        {
            if (animatorScroll != null)
            {
                animatorScroll.Cancel();
                if (animatorScroll != null)
                {
                    animatorScroll.Dispose();
                    animatorScroll = null;
                }
            }
        }
        /// <summary>
        /// Linear blend between old and target windows with a fast scan and no range animation.
        /// Listeners are only notified when the animation ends.
        /// </summary>
        private void AnimatorScroll_Update(object sender, AnimatorUpdateEventArgs e)
        {
            float v = ((IValueAnimator)e.Animation).AnimatedValue;
            _StartX = oldScrollStartX + (targetScrollStartX - oldScrollStartX) * v;
            _EndX = oldScrollEndX + (targetScrollEndX - oldScrollEndX) * v;
            UpdateMaxMinValues(false, true);
            Update();
        }
        private void AnimatorScroll_AnimationEnd(object sender, EventArgs e)
        {
            if (animatorScroll != null)
            {
                animatorScroll.Dispose();
                animatorScroll = null;
            }
            ScrollingStopped();
            Update();
        }
    }
}
