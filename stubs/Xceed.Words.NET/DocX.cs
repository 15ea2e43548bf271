// Replacement for the Xceed DocX library, written on DocumentFormat.OpenXml: only the members
// that Melmelix.Logic.WordXDoc calls.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Xceed.Document.NET;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Words.NET
{
    /// <summary>
    /// A Word document held in memory. The stream it was loaded from is only written by Save, so
    /// a template loaded and saved elsewhere with SaveAs stays unchanged.
    /// </summary>
    public class DocX
    {
        private readonly Stream quelle;
        private readonly MemoryStream speicher = new MemoryStream();
        private readonly WordprocessingDocument dokument;

        private DocX(Stream stream)
        {
            quelle = stream;
            // An expandable copy: the package grows when text, rows or pictures are added.
            stream.CopyTo(speicher);
            dokument = WordprocessingDocument.Open(speicher, true);
        }

        private W.Body Body => dokument.MainDocumentPart.Document.Body;

        public static DocX Load(Stream stream)
        {
            return new DocX(stream);
        }

        /// <summary>
        /// Replaces every occurrence of searchValue with newValue in the body, the headers and
        /// the footers, also where Word split the text over several runs. The search is literal;
        /// the value takes the format of the run in which the match begins. Line feeds in the
        /// value become line breaks, tabs become tab characters.
        /// </summary>
        public void ReplaceText(string searchValue, string newValue, bool trackChanges = false, RegexOptions options = RegexOptions.None)
        {
            var suche = new Regex(Regex.Escape(searchValue), options);
            var teile = new List<OpenXmlPartRootElement> { dokument.MainDocumentPart.Document };
            teile.AddRange(dokument.MainDocumentPart.HeaderParts.Select(h => (OpenXmlPartRootElement)h.Header));
            teile.AddRange(dokument.MainDocumentPart.FooterParts.Select(f => (OpenXmlPartRootElement)f.Footer));
            foreach (var absatz in teile.SelectMany(t => t.Descendants<W.Paragraph>()).ToList())
            {
                Ersetze(absatz, suche, newValue ?? "");
            }
        }

        private static void Ersetze(W.Paragraph absatz, Regex suche, string wert)
        {
            int ab = 0;
            while (true)
            {
                // Text elements of this paragraph only, not of paragraphs nested in text boxes.
                var texte = absatz.Descendants<W.Text>().Where(t => t.Ancestors<W.Paragraph>().First() == absatz).ToList();
                var treffer = suche.Match(string.Concat(texte.Select(t => t.Text)), ab);
                if (!treffer.Success)
                {
                    return;
                }

                int pos = 0;
                int ende = treffer.Index + treffer.Length;
                W.Text erster = null;
                foreach (var text in texte)
                {
                    int von = pos;
                    pos += text.Text.Length;
                    if (pos <= treffer.Index || von >= ende)
                    {
                        continue;
                    }
                    string vorher = treffer.Index > von ? text.Text.Substring(0, treffer.Index - von) : "";
                    string nachher = ende < pos ? text.Text.Substring(ende - von) : "";
                    if (erster == null)
                    {
                        erster = text;
                        var neu = Textelemente(vorher + wert);
                        ab = treffer.Index + neu.OfType<W.Text>().Sum(t => t.Text.Length) - vorher.Length;
                        var letzterText = (W.Text)neu.Last(e => e is W.Text);
                        letzterText.Text += nachher;
                        foreach (var element in Enumerable.Reverse(neu))
                        {
                            text.InsertAfterSelf(element);
                        }
                        text.Remove();
                    }
                    else
                    {
                        text.Text = nachher;
                        text.Space = SpaceProcessingModeValues.Preserve;
                    }
                }
            }
        }

        /// <summary>
        /// The run content for a text: Text elements, with a Break for each line feed and a
        /// TabChar for each tab; carriage returns and characters XML cannot hold are dropped.
        /// Always holds at least one Text.
        /// </summary>
        internal static List<OpenXmlElement> Textelemente(string text)
        {
            var elemente = new List<OpenXmlElement>();
            var aktuell = new System.Text.StringBuilder();
            foreach (char c in text + "\n")
            {
                if (c == '\n' || c == '\t')
                {
                    elemente.Add(new W.Text(aktuell.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    elemente.Add(c == '\t' ? new W.TabChar() : new W.Break());
                    aktuell.Clear();
                }
                else if (c >= ' ' || char.IsSurrogate(c))
                {
                    aktuell.Append(c);
                }
            }
            elemente.RemoveAt(elemente.Count - 1);
            return elemente;
        }

        /// <summary>
        /// The tables of the body in document order, nested tables included (as Xceed counts
        /// them). An index past the last table throws.
        /// </summary>
        public List<Table> Tables => Body.Descendants<W.Table>().Select(t => new Table(t)).ToList();

        /// <summary>
        /// Writes the document back to the stream it was loaded from.
        /// </summary>
        public void Save()
        {
            quelle.Position = 0;
            quelle.SetLength(0);
            dokument.Clone(quelle).Dispose();
        }

        /// <summary>
        /// Writes the document to a new file, replacing an existing one.
        /// </summary>
        public void SaveAs(string filename)
        {
            dokument.Clone(filename).Dispose();
        }

        /// <summary>
        /// Adds a paragraph with the text at the end of the body, before the section properties.
        /// </summary>
        public Paragraph InsertParagraph(string text)
        {
            var absatz = new W.Paragraph(new W.Run(Textelemente(text)));
            var abschnitt = Body.Elements<W.SectionProperties>().LastOrDefault();
            if (abschnitt != null)
            {
                abschnitt.InsertBeforeSelf(absatz);
            }
            else
            {
                Body.Append(absatz);
            }
            return new Paragraph(absatz);
        }

        /// <summary>
        /// Stores an image file in the document; the type follows the file extension.
        /// </summary>
        public Image AddImage(string filename)
        {
            string endung = Path.GetExtension(filename).TrimStart('.').ToLowerInvariant();
            using (var datei = File.OpenRead(filename))
            {
                return AddImage(datei, "image/" + (endung == "jpg" ? "jpeg" : endung == "tif" ? "tiff" : endung));
            }
        }

        public Image AddImage(Stream stream, string contentType)
        {
            var hauptteil = dokument.MainDocumentPart;
            var bildteil = hauptteil.AddImagePart(contentType);
            bildteil.FeedData(stream);
            return new Image(hauptteil, hauptteil.GetIdOfPart(bildteil));
        }
    }
}
