// Stand-in for the WPF Toolkit charting assembly (System.Windows.Controls.DataVisualization.Toolkit),
// which no package registry here serves. It holds only what the client's TmperShowWnd uses: a Chart
// that draws each LineSeries' items as a line scaled to its LinearAxis (Y) and DateTimeAxis (X),
// places a styled LineDataPoint on every item, and follows changes to the series' collections.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation { None, X, Y }

    public abstract class Axis : Control
    {
        internal Chart Owner;
        private AxisOrientation _Orientation;
        private object _Title;

        public AxisOrientation Orientation { get { return _Orientation; } set { _Orientation = value; Changed(); } }
        public object Title { get { return _Title; } set { _Title = value; Changed(); } }

        protected void Changed()
        {
            if (Owner != null) Owner.Redraw();
        }
    }

    public class LinearAxis : Axis
    {
        private bool _ShowGridLines;
        private double? _Maximum;
        private double? _Minimum;

        public bool ShowGridLines { get { return _ShowGridLines; } set { _ShowGridLines = value; Changed(); } }
        public double? Maximum { get { return _Maximum; } set { _Maximum = value; Changed(); } }
        public double? Minimum { get { return _Minimum; } set { _Minimum = value; Changed(); } }
    }

    public class DateTimeAxis : Axis
    {
    }

    /// <summary>A marker on one item of a series; its DataContext is the item.</summary>
    public class DataPoint : Control
    {
        static DataPoint()
        {
            BackgroundProperty.OverrideMetadata(typeof(DataPoint), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        }

        internal LineSeries Series;
        internal double X;
        internal double Y;

        public DataPoint()
        {
            Width = 8;
            Height = 8;
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawEllipse(Background, null, new Point(ActualWidth / 2, ActualHeight / 2), ActualWidth / 2, ActualHeight / 2);
        }
    }

    public class LineDataPoint : DataPoint
    {
    }

    public class LegendItem : ContentControl
    {
    }

    public class LineSeries : Control
    {
        internal Chart Owner;
        private IEnumerable _ItemsSource;

        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }
        public Style DataPointStyle { get; set; }

        /// <summary>
        /// A plain property here, whereas the toolkit's ItemsSource is a dependency property. This
        /// one can be set in code but cannot be the target of a Binding.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return _ItemsSource; }
            set
            {
                if (_ItemsSource is INotifyCollectionChanged) ((INotifyCollectionChanged)_ItemsSource).CollectionChanged -= Items_CollectionChanged;
                _ItemsSource = value;
                if (_ItemsSource is INotifyCollectionChanged) ((INotifyCollectionChanged)_ItemsSource).CollectionChanged += Items_CollectionChanged;
                if (Owner != null) Owner.ResetPoints(this);
            }
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Owner == null) return;
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (object item in e.NewItems) Owner.AddPoint(this, item);
            }
            else
            {
                Owner.ResetPoints(this);
            }
        }

        /// <summary>
        /// Reads one public property by name through reflection. The toolkit turns value paths into
        /// bindings, so nested paths that work there fail here.
        /// </summary>
        internal object Value(object item, string path)
        {
            return item.GetType().GetProperty(path).GetValue(item, null);
        }
    }

    [ContentProperty("Series")]
    public class Chart : Panel
    {
        /// <summary>
        /// Series without a Background take these colours in turn, not the toolkit's Palette
        /// styles.
        /// </summary>
        private static readonly Brush[] Palette = { Brushes.SteelBlue, Brushes.OrangeRed, Brushes.SeaGreen, Brushes.MediumPurple, Brushes.Goldenrod };
        private object _Title;
        private readonly List<DataPoint> _Points = new List<DataPoint>();
        private Rect _Plot;
        private double _XMin, _XMax, _YMin, _YMax;

        public ObservableCollection<Axis> Axes { get; set; }
        public ObservableCollection<LineSeries> Series { get; set; }
        public Collection<object> LegendItems { get; private set; }

        public object Title { get { return _Title; } set { _Title = value; Redraw(); } }

        public Chart()
        {
            // A panel with no background takes no mouse input outside its drawn lines.
            Background = Brushes.Transparent;
            Axes = new ObservableCollection<Axis>();
            Series = new ObservableCollection<LineSeries>();
            LegendItems = new Collection<object>();
            Axes.CollectionChanged += (s, e) => { foreach (Axis a in Axes) a.Owner = this; Redraw(); };
            Series.CollectionChanged += Series_CollectionChanged;
        }

        private void Series_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (LineSeries series in e.NewItems)
            {
                series.Owner = this;
                if (series.Background == null) series.Background = Palette[(Series.Count - 1) % Palette.Length];
                LegendItem item = new LegendItem { Content = new Rectangle { Width = 20, Height = 3, Fill = series.Background }, Margin = new Thickness(4) };
                LegendItems.Add(item);
                Children.Add(item);
                ResetPoints(series);
            }
        }

        internal void Redraw()
        {
            InvalidateArrange();
            InvalidateVisual();
        }

        internal void ResetPoints(LineSeries series)
        {
            foreach (DataPoint dp in _Points.Where(p => p.Series == series).ToList())
            {
                _Points.Remove(dp);
                Children.Remove(dp);
            }
            if (series.ItemsSource != null)
            {
                foreach (object item in series.ItemsSource) AddPoint(series, item);
            }
            Redraw();
        }

        internal void AddPoint(LineSeries series, object item)
        {
            object x = series.Value(item, series.IndependentValuePath);
            LineDataPoint dp = new LineDataPoint
            {
                Series = series,
                DataContext = item,
                X = x is DateTime ? ((DateTime)x).Ticks : Convert.ToDouble(x, CultureInfo.InvariantCulture),
                Y = Convert.ToDouble(series.Value(item, series.DependentValuePath), CultureInfo.InvariantCulture),
                Background = series.Background
            };
            if (series.DataPointStyle != null) dp.Style = series.DataPointStyle;
            _Points.Add(dp);
            Children.Add(dp);
            Redraw();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children) child.Measure(availableSize);
            return new Size(double.IsInfinity(availableSize.Width) ? 400 : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? 300 : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _Plot = new Rect(60, 30, Math.Max(1, finalSize.Width - 150), Math.Max(1, finalSize.Height - 75));
            LinearAxis y = Axes.OfType<LinearAxis>().FirstOrDefault();
            _XMin = _Points.Count > 0 ? _Points.Min(p => p.X) : DateTime.Now.Ticks;
            _XMax = _Points.Count > 0 ? _Points.Max(p => p.X) : _XMin;
            if (_XMax <= _XMin) { _XMin -= TimeSpan.TicksPerMinute; _XMax += TimeSpan.TicksPerMinute; }
            _YMin = y != null && y.Minimum.HasValue ? y.Minimum.Value : (_Points.Count > 0 ? _Points.Min(p => p.Y) : 0);
            _YMax = y != null && y.Maximum.HasValue ? y.Maximum.Value : (_Points.Count > 0 ? _Points.Max(p => p.Y) : 1);
            if (_YMax <= _YMin) _YMax = _YMin + 1;

            double top = _Plot.Top;
            foreach (LegendItem item in LegendItems)
            {
                item.Arrange(new Rect(new Point(_Plot.Right + 20, top), item.DesiredSize));
                top += item.DesiredSize.Height;
            }
            foreach (DataPoint dp in _Points)
            {
                Point p = ToScreen(dp.X, dp.Y);
                dp.Arrange(new Rect(p.X - dp.Width / 2, p.Y - dp.Height / 2, dp.Width, dp.Height));
            }
            return finalSize;
        }

        private Point ToScreen(double x, double y)
        {
            return new Point(_Plot.Left + (x - _XMin) * _Plot.Width / (_XMax - _XMin),
                             _Plot.Bottom - (y - _YMin) * _Plot.Height / (_YMax - _YMin));
        }

        private FormattedText Text(object text, double size)
        {
            return new FormattedText(Convert.ToString(text, CultureInfo.CurrentCulture), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface("Segoe UI"), size, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Pen axisPen = new Pen(Brushes.Black, 1);
            Pen gridPen = new Pen(Brushes.LightGray, 1);
            LinearAxis y = Axes.OfType<LinearAxis>().FirstOrDefault();
            DateTimeAxis x = Axes.OfType<DateTimeAxis>().FirstOrDefault();
            if (Title != null)
            {
                FormattedText t = Text(Title, 14);
                dc.DrawText(t, new Point(_Plot.Left + (_Plot.Width - t.Width) / 2, 5));
            }
            // Always five equal steps between the limits, unlike the toolkit's LinearAxis, which
            // picks its own interval.
            for (int i = 0; i <= 5; i++)
            {
                double value = _YMin + (_YMax - _YMin) * i / 5;
                Point p = ToScreen(_XMin, value);
                if (y != null && y.ShowGridLines) dc.DrawLine(gridPen, p, new Point(_Plot.Right, p.Y));
                FormattedText t = Text(value.ToString("0.#", CultureInfo.CurrentCulture), 11);
                dc.DrawText(t, new Point(p.X - t.Width - 4, p.Y - t.Height / 2));
            }
            for (int i = 0; i <= 4; i++)
            {
                double ticks = _XMin + (_XMax - _XMin) * i / 4;
                Point p = ToScreen(ticks, _YMin);
                FormattedText t = Text(new DateTime((long)ticks).ToString("HH:mm", CultureInfo.CurrentCulture), 11);
                dc.DrawText(t, new Point(p.X - t.Width / 2, p.Y + 4));
            }
            dc.DrawLine(axisPen, _Plot.BottomLeft, _Plot.BottomRight);
            dc.DrawLine(axisPen, _Plot.BottomLeft, _Plot.TopLeft);
            if (x != null && x.Title != null)
            {
                FormattedText t = Text(x.Title, 12);
                dc.DrawText(t, new Point(_Plot.Left + (_Plot.Width - t.Width) / 2, _Plot.Bottom + 22));
            }
            if (y != null && y.Title != null)
            {
                FormattedText t = Text(y.Title, 12);
                dc.PushTransform(new RotateTransform(-90, 12, _Plot.Top + _Plot.Height / 2));
                dc.DrawText(t, new Point(12 - t.Width / 2, _Plot.Top + _Plot.Height / 2 - t.Height / 2));
                dc.Pop();
            }
            dc.PushClip(new RectangleGeometry(_Plot));
            foreach (LineSeries series in Series)
            {
                Pen linePen = new Pen(series.Background, 2);
                DataPoint last = null;
                foreach (DataPoint dp in _Points.Where(p => p.Series == series))
                {
                    if (last != null) dc.DrawLine(linePen, ToScreen(last.X, last.Y), ToScreen(dp.X, dp.Y));
                    last = dp;
                }
            }
            dc.Pop();
        }
    }
}
