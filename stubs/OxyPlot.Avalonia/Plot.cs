// Stand-in for the OxyPlot.Avalonia library: a plain renderer that draws each ScatterPoint
// of its ScatterSeries whose Size > 0 as a dot.
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using OxyPlot.Axes;
using OxyPlot.Series;

[assembly: XmlnsDefinition("http://oxyplot.org/avalonia", "OxyPlot.Avalonia")]

namespace OxyPlot.Avalonia
{
    public class Plot : Control
    {
        public ObservableCollection<ScatterSeries> Series { get; } = new();
        public ObservableCollection<LinearAxis> Axes { get; } = new();
        public Color PlotAreaBorderColor { get; set; }
        public IBrush Background { get; set; }

        public Plot()
        {
            Series.CollectionChanged += (_, e) => LogicalChildren.AddRange(e.NewItems!.Cast<ILogical>());
        }

        /// <summary>
        /// Points are scaled to the span of their own data, and Axes, PlotAreaBorderColor and
        /// MarkerType are never read. So no axes, border or marker shapes appear, unlike OxyPlot,
        /// which draws the axes and the chosen marker.
        /// </summary>
        public override void Render(DrawingContext context)
        {
            if (Background != null) context.FillRectangle(Background, new Rect(Bounds.Size));
            var all = Series.Where(s => s.ItemsSource != null).SelectMany(s => s.ItemsSource.OfType<ScatterPoint>()).ToList();
            if (all.Count == 0) return;
            double minX = all.Min(p => p.X), maxX = all.Max(p => p.X), minY = all.Min(p => p.Y), maxY = all.Max(p => p.Y);
            double w = Bounds.Width - 8, h = Bounds.Height - 8;
            foreach (var s in Series.Where(s => s.ItemsSource != null))
            {
                var brush = new SolidColorBrush(s.MarkerFill);
                foreach (var p in s.ItemsSource.OfType<ScatterPoint>().Where(p => p.Size > 0))
                {
                    double x = 4 + (maxX > minX ? (p.X - minX) / (maxX - minX) * w : w / 2);
                    double y = 4 + (maxY > minY ? (maxY - p.Y) / (maxY - minY) * h : h / 2);
                    context.DrawEllipse(brush, null, new Point(x, y), p.Size, p.Size);
                }
            }
        }
    }

    public class ScatterSeries : StyledElement
    {
        public static readonly StyledProperty<IEnumerable> ItemsSourceProperty =
            AvaloniaProperty.Register<ScatterSeries, IEnumerable>(nameof(ItemsSource));

        public IEnumerable ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public Color MarkerFill { get; set; }
        public MarkerType MarkerType { get; set; }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ItemsSourceProperty) (Parent as Plot)?.InvalidateVisual();
        }
    }

    public class LinearAxis
    {
        public AxisPosition Position { get; set; }
        public bool IsAxisVisible { get; set; } = true;
    }
}
