// Stand-in for MyLoadingLib's CirclePointRingLoading (the library is not served by any registry):
// a plain ring of points that spins while the control is shown.
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MyLoadingLib
{
    public class CirclePointRingLoading : Canvas
    {
        private const int PointCount = 8;
        private const double Radius = 20;

        public CirclePointRingLoading()
        {
            Width = Height = Radius * 2 + 10;
            for (int i = 0; i < PointCount; i++)
            {
                double angle = 2 * Math.PI * i / PointCount;
                var point = new Ellipse { Width = 8, Height = 8, Fill = Brushes.SteelBlue, Opacity = 0.3 + 0.7 * i / PointCount };
                SetLeft(point, Radius + Radius * Math.Cos(angle) + 1);
                SetTop(point, Radius + Radius * Math.Sin(angle) + 1);
                Children.Add(point);
            }
            var rotate = new RotateTransform(0, Width / 2, Height / 2);
            RenderTransform = rotate;
            rotate.BeginAnimation(RotateTransform.AngleProperty,
                new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever });
        }
    }
}
