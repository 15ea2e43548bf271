/*
 * Supplies a Telerik diagram router that returns an empty list of route points for every
 * connection, whatever showLastLine is.
 */
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Bauplanung.Views.Projekte
{
    public class DirectRouter : IRouter
    {
        public IList<Point> GetRoutePoints(IConnection connection, bool showLastLine)
        {
            var result = new List<Point>();
            var start = connection.StartPoint;
            var end = connection.EndPoint;

            return result;
        }
    }
}
