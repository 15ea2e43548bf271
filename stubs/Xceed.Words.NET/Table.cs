// Replacement for the Xceed DocX library, written on DocumentFormat.OpenXml: only the members
// that Melmelix.Logic.WordXDoc calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Xceed.Document.NET
{
    /// <summary>
    /// A table of the document. Widths and heights are in points.
    /// </summary>
    public class Table
    {
        private readonly W.Table tabelle;

        internal Table(W.Table tabelle)
        {
            this.tabelle = tabelle;
        }

        private List<W.GridColumn> Spalten => tabelle.GetFirstChild<W.TableGrid>()?.Elements<W.GridColumn>().ToList() ?? new List<W.GridColumn>();

        /// <summary>
        /// The rows as they are now: after InsertRow the new row is the last one.
        /// </summary>
        public List<Row> Rows => tabelle.Elements<W.TableRow>().Select(r => new Row(r)).ToList();

        /// <summary>
        /// The columns of the table grid, or the most cells of a row where there is no grid.
        /// </summary>
        public int ColumnCount
        {
            get
            {
                int spalten = Spalten.Count;
                return spalten > 0 ? spalten : tabelle.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().Count()).DefaultIfEmpty(0).Max();
            }
        }

        /// <summary>
        /// The grid width of a column, NaN when it has none.
        /// </summary>
        public double GetColumnWidth(int index)
        {
            var breite = Spalten.ElementAtOrDefault(index)?.Width?.Value;
            return breite == null ? double.NaN : Einheiten.Punkte(breite);
        }

        /// <summary>
        /// Sets the grid width of the column and the width of its cell in every row; a width that
        /// is not positive or a missing column changes nothing.
        /// </summary>
        public void SetColumnWidth(int index, double width)
        {
            if (!(width > 0))
            {
                return;
            }
            string twips = Einheiten.Twips(width);
            var spalte = Spalten.ElementAtOrDefault(index);
            if (spalte != null)
            {
                spalte.Width = twips;
            }
            foreach (var zelle in tabelle.Elements<W.TableRow>().Select(r => r.Elements<W.TableCell>().ElementAtOrDefault(index)).Where(z => z != null))
            {
                var eigenschaften = zelle.TableCellProperties ?? (zelle.TableCellProperties = new W.TableCellProperties());
                eigenschaften.TableCellWidth = new W.TableCellWidth { Width = twips, Type = W.TableWidthUnitValues.Dxa };
            }
        }

        /// <summary>
        /// Appends an empty row at the end: a copy of the last row that keeps the row, cell and
        /// paragraph properties, but in each cell only the first paragraph, without content.
        /// </summary>
        public Row InsertRow()
        {
            var letzte = tabelle.Elements<W.TableRow>().Last();
            var neu = (W.TableRow)letzte.CloneNode(true);
            // Word expects its paragraph ids to be unique; it assigns new ones.
            neu.ParagraphId = null;
            foreach (var zelle in neu.Elements<W.TableCell>())
            {
                var absatz = zelle.Elements<W.Paragraph>().FirstOrDefault() ?? zelle.AppendChild(new W.Paragraph());
                absatz.ParagraphId = null;
                foreach (var element in zelle.ChildElements.Where(e => e != absatz && !(e is W.TableCellProperties)).Concat(absatz.ChildElements.Where(e => !(e is W.ParagraphProperties))).ToList())
                {
                    element.Remove();
                }
            }
            letzte.InsertAfterSelf(neu);
            return new Row(neu);
        }
    }

    public class Row
    {
        private readonly W.TableRow zeile;

        internal Row(W.TableRow zeile)
        {
            this.zeile = zeile;
        }

        public List<Cell> Cells => zeile.Elements<W.TableCell>().Select(c => new Cell(c)).ToList();

        /// <summary>
        /// The minimum height in points, 0 when none is set. Setting 0 or less removes it.
        /// </summary>
        public double Height
        {
            get
            {
                var hoehe = zeile.TableRowProperties?.GetFirstChild<W.TableRowHeight>()?.Val?.Value;
                return hoehe == null ? 0 : hoehe.Value / 20d;
            }
            set
            {
                zeile.TableRowProperties?.GetFirstChild<W.TableRowHeight>()?.Remove();
                if (value > 0)
                {
                    var eigenschaften = zeile.TableRowProperties ?? (zeile.TableRowProperties = new W.TableRowProperties());
                    eigenschaften.Append(new W.TableRowHeight { Val = (uint)Math.Round(value * 20), HeightType = W.HeightRuleValues.AtLeast });
                }
            }
        }
    }

    public class Cell
    {
        private readonly W.TableCell zelle;

        internal Cell(W.TableCell zelle)
        {
            this.zelle = zelle;
        }

        /// <summary>
        /// The paragraphs of the cell; a cell without one gets an empty paragraph.
        /// </summary>
        public List<Paragraph> Paragraphs
        {
            get
            {
                if (!zelle.Elements<W.Paragraph>().Any())
                {
                    zelle.Append(new W.Paragraph());
                }
                return zelle.Elements<W.Paragraph>().Select(p => new Paragraph(p)).ToList();
            }
        }
    }

    /// <summary>
    /// Word stores lengths in twentieths of a point (twips); this replacement works in points.
    /// </summary>
    internal static class Einheiten
    {
        internal static float Punkte(string twips)
        {
            return double.TryParse(twips, NumberStyles.Float, CultureInfo.InvariantCulture, out double wert) ? (float)(wert / 20) : 0f;
        }

        internal static string Twips(double punkte)
        {
            return ((long)Math.Round(punkte * 20)).ToString(CultureInfo.InvariantCulture);
        }
    }
}
