/*
 * Builds a frozen stadium outline: two semicircles joined by straight edges, fitted to the actual
 * size minus the stroke. The round ends go on the shorter axis: left and right when the shape is
 * at least as wide as it is tall, top and bottom otherwise.
 */
using System.Windows;
using System.Windows.Media;

namespace Velocity.Controls.Primitives
{
    public class BunimovichStadiumShape : BindableShape
    {
        protected override Geometry GetGeometry()
        {
            // Insetting by half the stroke keeps the stroke inside the bounds. A non-positive
            // inner size skips the figure and returns an empty geometry.
            double left = base.StrokeThickness / 2;
            double width = this.ActualWidth - StrokeThickness;
            double height = this.ActualHeight - StrokeThickness;
            double xradius = height / 2;
            double yradius = width / 2;
            StreamGeometry geometry = new StreamGeometry();
            if ((width > 0) && (height > 0))
            {
                using (StreamGeometryContext context = geometry.Open())
                {
                    if (width >= height)
                    { 
                        // Example: 100 by 40 with stroke 2 gives left 1, width 98, height 38 and
                        // xradius 19. The path runs from (20,39) round the left end to (20,1),
                        // along the top to (80,1) and round the right end to (80,39); closing the
                        // figure draws the bottom edge.
                        context.BeginFigure(new Point((left + xradius), (left + height)), true, true);
                        context.ArcTo(new Point((left + xradius), left), new Size(xradius, xradius), 0, false, SweepDirection.Clockwise, true, true);
                        context.LineTo(new Point((left + width -xradius), left), true, true);
                        context.ArcTo(new Point((left + width - xradius), (left + height)), new Size(xradius, xradius), 0, false, SweepDirection.Clockwise, true, true);
                    }
                    else
                    {
                        context.BeginFigure(new Point((left + width), (left + yradius)), true, true);
                        // On screen, a counterclockwise sweep from the right point passes over the
                        // top and the second arc passes under the bottom. Closing the figure draws
                        // the right side.
                        context.ArcTo(new Point(left, (left+yradius)), new Size(yradius, yradius), 0, false, SweepDirection.Counterclockwise, true, true);
                        context.LineTo(new Point((left), (left  + height - yradius)), true, true);
                        context.ArcTo(new Point((left + width), (left+height-yradius)), new Size(yradius, yradius), 0, false, SweepDirection.Counterclockwise, true, true);

                    }
                }
            }

            geometry.Freeze();
            return geometry;
        }
    }
}
