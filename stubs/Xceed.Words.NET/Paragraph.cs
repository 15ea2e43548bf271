// Replacement for the Xceed DocX library, written on DocumentFormat.OpenXml: only the members
// that Melmelix.Logic.WordXDoc calls.
using System.Linq;
using DocumentFormat.OpenXml;
using Xceed.Words.NET;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Document.NET
{
    public enum Alignment
    {
        left,
        center,
        right,
        both
    }

    /// <summary>
    /// A paragraph of the document. Indentation and spacing are in points.
    /// </summary>
    public class Paragraph
    {
        private readonly W.Paragraph absatz;

        internal Paragraph(W.Paragraph absatz)
        {
            this.absatz = absatz;
        }

        private W.ParagraphProperties Format => absatz.ParagraphProperties ?? (absatz.ParagraphProperties = new W.ParagraphProperties());

        /// <summary>
        /// The indentation element, created only when a value other than 0 is to be set.
        /// </summary>
        private W.Indentation Einzug(float wert)
        {
            var einzug = absatz.ParagraphProperties?.Indentation;
            return einzug != null || wert == 0 ? einzug : Format.Indentation = new W.Indentation();
        }

        private static StringValue Twips(float wert)
        {
            return wert == 0 ? null : new StringValue(Einheiten.Twips(wert));
        }

        /// <summary>
        /// Appends the text as a new run at the end of the paragraph; a line feed becomes a line
        /// break. The run takes the character format of the last run, or else that of the
        /// paragraph mark, so text in an empty template cell keeps the cell's font.
        /// </summary>
        public Paragraph Append(string text)
        {
            var lauf = new W.Run(DocX.Textelemente(text));
            var zeichenformat = (OpenXmlElement)absatz.Elements<W.Run>().LastOrDefault()?.RunProperties ?? absatz.ParagraphProperties?.ParagraphMarkRunProperties;
            if (zeichenformat != null)
            {
                lauf.RunProperties = new W.RunProperties(zeichenformat.ChildElements.Select(e => e.CloneNode(true)));
            }
            absatz.Append(lauf);
            return this;
        }

        public Paragraph AppendPicture(Picture picture)
        {
            absatz.Append(new W.Run(picture.Zeichnung.CloneNode(true)));
            return this;
        }

        public Paragraph SpacingAfter(double spacingAfter)
        {
            var abstand = Format.SpacingBetweenLines ?? (Format.SpacingBetweenLines = new W.SpacingBetweenLines());
            abstand.After = Einheiten.Twips(spacingAfter);
            return this;
        }

        public Paragraph KeepLinesTogether(bool keepTogether = true)
        {
            Format.KeepLines = keepTogether ? new W.KeepLines() : null;
            return this;
        }

        /// <summary>
        /// A hanging indent and a first line indent exclude each other: setting one removes the
        /// other. Setting 0 removes the value, so the style's indent applies.
        /// </summary>
        public float IndentationHanging
        {
            get => Einheiten.Punkte(absatz.ParagraphProperties?.Indentation?.Hanging);
            set
            {
                var einzug = Einzug(value);
                if (einzug != null)
                {
                    einzug.Hanging = Twips(value);
                    if (value != 0)
                    {
                        einzug.FirstLine = null;
                    }
                }
            }
        }

        public float IndentationFirstLine
        {
            get => Einheiten.Punkte(absatz.ParagraphProperties?.Indentation?.FirstLine);
            set
            {
                var einzug = Einzug(value);
                if (einzug != null)
                {
                    einzug.FirstLine = Twips(value);
                    if (value != 0)
                    {
                        einzug.Hanging = null;
                    }
                }
            }
        }

        /// <summary>
        /// The left indent, read from "left" or from "start", which newer Word versions write.
        /// </summary>
        public float IndentationBefore
        {
            get => Einheiten.Punkte(absatz.ParagraphProperties?.Indentation?.Left ?? absatz.ParagraphProperties?.Indentation?.Start);
            set
            {
                var einzug = Einzug(value);
                if (einzug != null)
                {
                    einzug.Start = null;
                    einzug.Left = Twips(value);
                }
            }
        }

        /// <summary>
        /// Left is Word's default and is written as no justification, so the style's applies.
        /// </summary>
        public Alignment Alignment
        {
            get
            {
                var wert = absatz.ParagraphProperties?.Justification?.Val?.Value;
                if (wert == W.JustificationValues.Center)
                {
                    return Alignment.center;
                }
                if (wert == W.JustificationValues.Right || wert == W.JustificationValues.End)
                {
                    return Alignment.right;
                }
                if (wert == W.JustificationValues.Both || wert == W.JustificationValues.Distribute)
                {
                    return Alignment.both;
                }
                return Alignment.left;
            }
            set
            {
                Format.Justification = value == Alignment.center ? new W.Justification { Val = W.JustificationValues.Center }
                    : value == Alignment.right ? new W.Justification { Val = W.JustificationValues.Right }
                    : value == Alignment.both ? new W.Justification { Val = W.JustificationValues.Both }
                    : null;
            }
        }

        /// <summary>
        /// The style id of the paragraph, "" when it has none; setting "" removes the style.
        /// </summary>
        public string StyleName
        {
            get => absatz.ParagraphProperties?.ParagraphStyleId?.Val?.Value ?? "";
            set => Format.ParagraphStyleId = string.IsNullOrEmpty(value) ? null : new W.ParagraphStyleId { Val = value };
        }
    }
}
