// Stand-in for the Telerik diagram control: a shape placed on the diagram.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A shape at Position (its top left corner): Geometry stretched to the shape's size, filled
    /// with Background and outlined with BorderBrush, and the Content on top.
    /// </summary>
    public class RadDiagramShape : ContentControl
    {
        private static readonly DependencyProperty GeometryProperty = DependencyProperty.Register("Geometry", typeof(Geometry), typeof(RadDiagramShape));
        private static readonly ControlTemplate Vorlage = ErstelleVorlage();

        public RadDiagramShape()
        {
            // The template is set here as a local value, so a Style that sets Template has no
            // effect on this stub, unlike Telerik, where the shape's template comes from its theme
            // style and a Style can replace it.
            Template = Vorlage;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }

        public Point Position
        {
            get { return new Point(Canvas.GetLeft(this), Canvas.GetTop(this)); }
            set { Canvas.SetLeft(this, value.X); Canvas.SetTop(this, value.Y); }
        }

        public Geometry Geometry
        {
            get { return (Geometry)GetValue(GeometryProperty); }
            set { SetValue(GeometryProperty, value); }
        }

        private static ControlTemplate ErstelleVorlage()
        {
            var umriss = new FrameworkElementFactory(typeof(System.Windows.Shapes.Path));
            umriss.SetValue(System.Windows.Shapes.Path.DataProperty, new TemplateBindingExtension(GeometryProperty));
            umriss.SetValue(System.Windows.Shapes.Shape.StretchProperty, Stretch.Fill);
            umriss.SetValue(System.Windows.Shapes.Shape.FillProperty, new TemplateBindingExtension(BackgroundProperty));
            umriss.SetValue(System.Windows.Shapes.Shape.StrokeProperty, new TemplateBindingExtension(BorderBrushProperty));

            var inhalt = new FrameworkElementFactory(typeof(ContentPresenter));
            inhalt.SetValue(HorizontalAlignmentProperty, new TemplateBindingExtension(HorizontalContentAlignmentProperty));
            inhalt.SetValue(VerticalAlignmentProperty, new TemplateBindingExtension(VerticalContentAlignmentProperty));

            var raster = new FrameworkElementFactory(typeof(Grid));
            raster.AppendChild(umriss);
            raster.AppendChild(inhalt);
            return new ControlTemplate(typeof(RadDiagramShape)) { VisualTree = raster };
        }
    }
}
