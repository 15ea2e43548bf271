// Replacement for the Xceed DocX library, written on DocumentFormat.OpenXml: only the members
// that Melmelix.Logic.WordXDoc calls.
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
using PIC = DocumentFormat.OpenXml.Drawing.Pictures;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Document.NET
{
    /// <summary>
    /// An image stored in the document, referenced by its relationship id.
    /// </summary>
    public class Image
    {
        private readonly MainDocumentPart hauptteil;
        private readonly string id;

        internal Image(MainDocumentPart hauptteil, string id)
        {
            this.hauptteil = hauptteil;
            this.id = id;
        }

        /// <summary>
        /// An inline picture of the image, sized in pixels at 96 dpi.
        /// </summary>
        public Picture CreatePicture(int height, int width)
        {
            const long EmuJePixel = 9525;
            long cx = width * EmuJePixel;
            long cy = height * EmuJePixel;
            // Drawing ids must be unique within the document.
            uint nr = hauptteil.Document.Descendants<DW.DocProperties>().Select(d => d.Id?.Value ?? 0u).DefaultIfEmpty(0u).Max() + 1;
            string name = "Bild " + nr;
            return new Picture(new W.Drawing(
                new DW.Inline(
                    new DW.Extent { Cx = cx, Cy = cy },
                    new DW.EffectExtent { LeftEdge = 0L, TopEdge = 0L, RightEdge = 0L, BottomEdge = 0L },
                    new DW.DocProperties { Id = nr, Name = name },
                    new DW.NonVisualGraphicFrameDrawingProperties(new A.GraphicFrameLocks { NoChangeAspect = true }),
                    new A.Graphic(
                        new A.GraphicData(
                            new PIC.Picture(
                                new PIC.NonVisualPictureProperties(
                                    new PIC.NonVisualDrawingProperties { Id = 0U, Name = name },
                                    new PIC.NonVisualPictureDrawingProperties()),
                                new PIC.BlipFill(
                                    new A.Blip { Embed = id },
                                    new A.Stretch(new A.FillRectangle())),
                                new PIC.ShapeProperties(
                                    new A.Transform2D(
                                        new A.Offset { X = 0L, Y = 0L },
                                        new A.Extents { Cx = cx, Cy = cy }),
                                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle })))
                        { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
                { DistanceFromTop = 0U, DistanceFromBottom = 0U, DistanceFromLeft = 0U, DistanceFromRight = 0U }));
        }
    }

    /// <summary>
    /// A picture ready to be placed in a paragraph.
    /// </summary>
    public class Picture
    {
        internal Picture(W.Drawing zeichnung)
        {
            Zeichnung = zeichnung;
        }

        internal W.Drawing Zeichnung { get; }
    }
}
