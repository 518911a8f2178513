// Stand-in for the maker's SquirrelsWPFControls library (not served by any registry): CircularProgressBar, a ring
// that fills clockwise from the top as Value goes from 0 to 1 (used as the signage download indicator).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SquirrelsWPFControls
{
    public class CircularProgressBar : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(CircularProgressBar),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>Progress as a fraction (0 to 1).</summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Natural size when nothing constrains it (e.g. inside a Viewbox, which then scales it).
            double size = 32;
            if (!double.IsInfinity(constraint.Width))
            {
                size = Math.Min(size, constraint.Width);
            }
            if (!double.IsInfinity(constraint.Height))
            {
                size = Math.Min(size, constraint.Height);
            }
            return new Size(size, size);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double size = Math.Min(ActualWidth, ActualHeight);
            if (size <= 0)
            {
                return;
            }

            double thickness = size * 0.12;
            double radius = (size - thickness) / 2;
            Point center = new Point(ActualWidth / 2, ActualHeight / 2);
            Brush foreground = Foreground ?? Brushes.White;

            Brush track = Background;
            if (track == null)
            {
                track = foreground.Clone();
                track.Opacity = 0.25;
            }
            drawingContext.DrawEllipse(null, new Pen(track, thickness), center, radius, radius);

            double value = double.IsNaN(Value) ? 0 : Math.Max(0, Math.Min(1, Value));
            if (value <= 0)
            {
                return;
            }

            Pen arcPen = new Pen(foreground, thickness);
            arcPen.StartLineCap = PenLineCap.Round;
            arcPen.EndLineCap = PenLineCap.Round;
            if (value >= 1)
            {
                drawingContext.DrawEllipse(null, arcPen, center, radius, radius);
                return;
            }

            double angle = value * 2 * Math.PI;
            Point start = new Point(center.X, center.Y - radius);
            Point end = new Point(center.X + radius * Math.Sin(angle), center.Y - radius * Math.Cos(angle));

            StreamGeometry arc = new StreamGeometry();
            using (StreamGeometryContext context = arc.Open())
            {
                context.BeginFigure(start, false, false);
                context.ArcTo(end, new Size(radius, radius), 0, value > 0.5, SweepDirection.Clockwise, true, false);
            }
            arc.Freeze();
            drawingContext.DrawGeometry(null, arcPen, arc);
        }
    }
}
