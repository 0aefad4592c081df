/*
 * Draws four theme outlines as closed polylines. Each shape insets by half the stroke and picks a
 * start point and a list of relative steps. It adds each step to a running point and draws a
 * straight, unsmoothed edge to it. Closing the figure draws the last edge back to the start. In
 * the dialog shapes most steps are fixed lengths, so corner cuts keep their size while the outline
 * stretches. A non-positive inner size yields an empty frozen geometry.
 */
using System.Windows;
using System.Windows.Media;
using Velocity.Controls.Primitives;

namespace Velocity.Themes.Futuristic.Primatives
{



    public class FutureScrollbarHorizontalThumbShape : BindableShape
    {
        protected override Geometry GetGeometry()
        {
            double left = StrokeThickness / 2;
            double width = ActualWidth - StrokeThickness;
            double height = ActualHeight - StrokeThickness;
            // The slant depth is two less than the inner height, so the lower edge sits two units
            // above the inner bottom.
            double arrow = height - 2;

            Point start = new Point(left, left);
            Point[] offsets;
            // When the thumb is long, the outline is a trapezoid whose top spans the full width
            // and whose sides slant inward by half the slant depth. Example: width 50, height 12
            // and stroke 0 give arrow 10 and corners (0,0), (5,10), (45,10), (50,0). Otherwise it
            // is a rectangle arrow wide and arrow tall.
            if (width > arrow)
            {
                offsets = new[]
                {
                    new Point(arrow / 2, arrow),
                    new Point(width - arrow, 0),
                    new Point(arrow / 2, -1 * arrow)
                };
            }
            else
            {
                offsets = new[]
                {
                    new Point(0, arrow),
                    new Point(arrow, 0),
                    new Point(0, -1 * arrow)
                };
            }


            StreamGeometry geometry = new StreamGeometry();
            if ((width > 0) && (height > 0))
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(start, true, true);
                    Point current = new Point(start.X, start.Y);

                    for (int i = 0; i < offsets.Length; i++)
                    {
                        current.X += (offsets[i].X);
                        current.Y += (offsets[i].Y);
                        context.LineTo(current, true, false);
                    }

                }
            }

            geometry.Freeze();
            return geometry;
        }
    }



    public class FutureScrollbarVerticalThumbShape : BindableShape
    {
        protected override Geometry GetGeometry()
        {
            double left = StrokeThickness / 2;
            double width = ActualWidth - StrokeThickness;
            double height = ActualHeight - StrokeThickness;
            Point start = new Point(left, left);
            // This is the horizontal construction turned on its side. The left edge spans the full
            // height and the right edge is shortened by half the slant depth at each end.
            double arrow = width - 2;

            Point[] offsets;
            if (height > arrow)
            {
                offsets = new[]
                {
                    new Point(arrow, arrow/2),
                    new Point(0, height - arrow),
                    new Point(-1 * arrow, arrow/2)
                };
            }
            else
            {
                // When the thumb is short, the outline is a rectangle arrow wide that spans the
                // whole inner height.
                offsets = new[]
                {
                    new Point(arrow, 0),
                    new Point(0, height),
                    new Point(-1 * arrow, 0)
                };
            }

            StreamGeometry geometry = new StreamGeometry();
            if ((width > 0) && (height > 0))
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(start, true, true);
                    Point current = new Point(start.X, start.Y);
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        current.X += (offsets[i].X);
                        current.Y += (offsets[i].Y);
                        context.LineTo(current, true, false);
                    }
                }
            }

            geometry.Freeze();
            return geometry;
        }
    }



    public class FutureDialogWindowBackgroundShape : BindableShape
    {
        protected override Geometry GetGeometry()
        {
            double left = StrokeThickness / 2;
            double width = ActualWidth - StrokeThickness;
            double height = ActualHeight - StrokeThickness;

            Point start = new Point(left + 75, height - 12 + left);

            // Tracing width 300, height 200 and stroke 0 gives corners (75,188), (35,188),
            // (12,165), (12,80), (187,9), (253,9), (274,30), then back to the start. Only the
            // fourth step depends on size, so it forms the one long slanted edge up to the top.
            // With height under 129 it runs downward instead.
            Point[] offsets = new[]
            {
                   new Point(-40, 0),
                   new Point(-23, -23),
                   new Point(0, -85),

                   new Point(width - 125, 129 - height),
                   new Point(66, 0),

                   new Point(21, 21)
            };


            StreamGeometry geometry = new StreamGeometry();
            if ((width > 0) && (height > 0))
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(start, true, true);

                    Point current = new Point(start.X, start.Y);

                    for (int i = 0; i < offsets.Length; i++)
                    {
                        current.X += (offsets[i].X);
                        current.Y += (offsets[i].Y);
                        context.LineTo(current, true, false);
                    }
                }
            }

            geometry.Freeze();
            return geometry;
        }
    }


    public class FutureDialogWindowForegroundShape : BindableShape
    {
        protected override Geometry GetGeometry()
        {
            double left = StrokeThickness / 2;
            double width = ActualWidth - StrokeThickness;
            double height = ActualHeight - StrokeThickness;

            Point start = new Point(left, 36 + left);

            // The x steps cancel, so the outline ends on the left edge. It reaches the right edge
            // at left plus width and the bottom at left plus height. Two size-dependent steps
            // stretch the top and bottom runs. With width under 296 the fourth step is negative
            // and the top edge folds back. The last step ends 95 above the bottom, and closing
            // draws the left edge back to the start.
            Point[] offsets = new[]
            {
                   new Point(18, -18),
                   new Point(137, 0),
                   new Point(18, -18),
                   new Point(width - 296, 0),
                   new Point(26, 26),
                   new Point(76, 0),
                   new Point(21, 21),
                   new Point(0, height - 68),
                   new Point(-21, 21),
                   new Point(85-width, 0), 
                   new Point(-40,-40),
                   new Point(0,-31),
                   new Point(-24,-24)
            };


            StreamGeometry geometry = new StreamGeometry();
            if ((width > 0) && (height > 0))
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    context.BeginFigure(start, true, true);
                    Point current = new Point(start.X, start.Y);
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        current.X += (offsets[i].X);
                        current.Y += (offsets[i].Y);
                        context.LineTo(current, true, false);
                    }
                }
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
