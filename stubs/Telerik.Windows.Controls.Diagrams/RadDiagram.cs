// Stand-in for the Telerik diagram control: a canvas that shows its items at their positions.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Controls.Diagrams.Extensions;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Shows its items (shapes, connections) on a canvas in diagram coordinates. AutoFit scales and
    /// moves the canvas so that all items fit into the control.
    /// </summary>
    public class RadDiagram : ItemsControl
    {
        static RadDiagram()
        {
            CommandManager.RegisterClassCommandBinding(typeof(RadDiagram), new CommandBinding(DiagramExtensionCommands.Print,
                (sender, e) => ((RadDiagram)sender).Print((RadDiagramPrintSettings)e.Parameter)));
        }

        public RadDiagram()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Canvas)));
            Background = Brushes.White;
            ClipToBounds = true;
        }

        /// <summary>Holds the router that connections take their intermediate points from.</summary>
        public RoutingService RoutingService { get; } = new RoutingService();

        /// <summary>
        /// Scales the items uniformly so that they fill the control less the padding, centred.
        /// The stand-in does not animate.
        /// </summary>
        public void AutoFit(Thickness padding, bool useAnimation)
        {
            UpdateLayout();
            Canvas flaeche = FindeFlaeche(this);
            if (flaeche == null) return;
            Rect inhalt = VisualTreeHelper.GetDescendantBounds(flaeche);
            double breite = ActualWidth - padding.Left - padding.Right;
            double hoehe = ActualHeight - padding.Top - padding.Bottom;
            if (inhalt.IsEmpty || breite <= 0 || hoehe <= 0) return;

            double zoom = Math.Min(breite / inhalt.Width, hoehe / inhalt.Height);
            Matrix matrix = Matrix.Identity;
            matrix.Translate(-inhalt.X, -inhalt.Y);
            matrix.Scale(zoom, zoom);
            matrix.Translate(padding.Left + (breite - inhalt.Width * zoom) / 2, padding.Top + (hoehe - inhalt.Height * zoom) / 2);
            flaeche.RenderTransform = new MatrixTransform(matrix);
        }

        /// <summary>
        /// Fits once the pending layout is done, so that a diagram that is only about to be shown
        /// is fitted to its final size.
        /// </summary>
        public void AutoFitAsync(Thickness padding, bool useAnimation)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => AutoFit(padding, useAnimation)));
        }

        /// <summary>Saves what the diagram shows as a PNG file the user chooses.</summary>
        public void Export(string format)
        {
            var dialog = new SaveFileDialog { DefaultExt = format, Filter = "PNG-Bild|*." + format };
            if (dialog.ShowDialog() != true) return;

            var bild = new RenderTargetBitmap((int)Math.Ceiling(ActualWidth), (int)Math.Ceiling(ActualHeight), 96, 96, PixelFormats.Pbgra32);
            bild.Render(Abbild(new Rect(0, 0, ActualWidth, ActualHeight)));
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bild));
            using (FileStream datei = File.Create(dialog.FileName))
                encoder.Save(datei);
        }

        /// <summary>
        /// Prints what the diagram shows, scaled to the printable area less the page margin, on the
        /// printer the user chooses.
        /// </summary>
        public void Print(RadDiagramPrintSettings settings)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true) return;

            Thickness rand = settings.PageMargin;
            var seite = new Rect(rand.Left, rand.Top, dialog.PrintableAreaWidth - rand.Left - rand.Right, dialog.PrintableAreaHeight - rand.Top - rand.Bottom);
            dialog.PrintVisual(Abbild(seite), settings.Title);
        }

        /// <summary>
        /// A copy of the control's visible area drawn into ziel. Rendering the control itself
        /// would also carry its offset within the window.
        /// </summary>
        private DrawingVisual Abbild(Rect ziel)
        {
            var ansicht = new VisualBrush(this)
            {
                Viewbox = new Rect(RenderSize),
                ViewboxUnits = BrushMappingMode.Absolute,
                Stretch = Stretch.Uniform,
                AlignmentX = AlignmentX.Left,
                AlignmentY = AlignmentY.Top
            };
            var abbild = new DrawingVisual();
            using (DrawingContext dc = abbild.RenderOpen())
                dc.DrawRectangle(ansicht, null, ziel);
            return abbild;
        }

        /// <summary>The canvas of the items panel, found in the control's visual tree.</summary>
        private static Canvas FindeFlaeche(DependencyObject element)
        {
            if (element is Canvas flaeche) return flaeche;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                if (FindeFlaeche(VisualTreeHelper.GetChild(element, i)) is Canvas gefunden) return gefunden;
            return null;
        }
    }
}
