// Stand-in for the Telerik diagram control: shape geometries.
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls.Diagrams
{
    public static class ShapeFactory
    {
        /// <summary>
        /// The outline of the shape type in a unit square, which the shape stretches to its size.
        /// RectangleShape is the only type the program uses.
        /// </summary>
        public static Geometry GetShapeGeometry(CommonShapeType shapeType)
        {
            return new RectangleGeometry(new Rect(0, 0, 1, 1));
        }
    }
}
