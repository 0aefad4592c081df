using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Velocity.Controls.Primitives
{
    /// <summary>
    /// A shape whose geometry comes from GetGeometry, computed from its actual size, so it draws
    /// again whenever that size changes.
    /// </summary>
    public abstract class BindableShape : Shape
    {
        protected override Geometry DefiningGeometry
        {
            get { return GetGeometry(); }
        }

        protected abstract Geometry GetGeometry();

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            InvalidateVisual();
        }
    }
}
