// Stand-in for the Telerik diagram control: a connection line on the diagram.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A line from StartPoint to EndPoint (diagram coordinates) through the points the diagram's
    /// router gives.
    /// </summary>
    public class RadDiagramConnection : FrameworkElement, IConnection
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; } = 1;

        protected override void OnRender(DrawingContext dc)
        {
            var punkte = new List<Point> { StartPoint };
            IRouter router = (ItemsControl.ItemsControlFromItemContainer(this) as RadDiagram)?.RoutingService.Router;
            if (router != null)
                punkte.AddRange(router.GetRoutePoints(this, true));
            punkte.Add(EndPoint);

            var stift = new Pen(Stroke, StrokeThickness);
            for (int i = 1; i < punkte.Count; i++)
                dc.DrawLine(stift, punkte[i - 1], punkte[i]);
        }
    }
}
