// Stand-in for the Telerik diagram control: print settings and the print command.
using System.Windows;
using System.Windows.Input;

namespace Telerik.Windows.Controls.Diagrams
{
    /// <summary>Title of the print job and margin of the page.</summary>
    public class RadDiagramPrintSettings
    {
        /// <summary>
        /// The stand-in prints vector output, so dpi is left to the printer (the program always
        /// passes 96, the screen resolution).
        /// </summary>
        public RadDiagramPrintSettings(string title, Thickness pageMargin, int dpi)
        {
            Title = title;
            PageMargin = pageMargin;
        }

        public string Title { get; }
        public Thickness PageMargin { get; }
    }
}

namespace Telerik.Windows.Controls.Diagrams.Extensions
{
    public static class DiagramExtensionCommands
    {
        /// <summary>
        /// Prints the target diagram; the parameter is a RadDiagramPrintSettings. RadDiagram
        /// handles it.
        /// </summary>
        public static readonly RoutedUICommand Print = new RoutedUICommand("Drucken", "Print", typeof(DiagramExtensionCommands));
    }
}
