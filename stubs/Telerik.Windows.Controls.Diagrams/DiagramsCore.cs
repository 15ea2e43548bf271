// Stand-in for the Telerik diagram control: routing interfaces and the shape types.
using System.Collections.Generic;
using System.Windows;

namespace Telerik.Windows.Diagrams.Core
{
    /// <summary>A connection as a router sees it.</summary>
    public interface IConnection
    {
        Point StartPoint { get; }
        Point EndPoint { get; }
    }

    /// <summary>Gives the intermediate points of a connection between its start and end point.</summary>
    public interface IRouter
    {
        IList<Point> GetRoutePoints(IConnection connection, bool showLastLine);
    }

    /// <summary>Holds the router of a diagram.</summary>
    public class RoutingService
    {
        public IRouter Router { get; set; }
    }

    /// <summary>The shape types ShapeFactory gives a geometry for.</summary>
    public enum CommonShapeType
    {
        RectangleShape
    }
}
