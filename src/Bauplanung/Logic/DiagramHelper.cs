using Bauplanung.Model;
using Melmelix.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;

namespace Bauplanung.Logic
{
    /// <summary>
    /// Draws the Gantt chart and the S-curves onto a RadDiagram. Days run to the right from
    /// BASELINE_X, DAY_WIDTH pixels each; rows and values run upward from the date axis at
    /// BASELINE_Y, because diagram Y grows downward.
    /// </summary>
    internal static class DiagramHelper
    {
        /// <summary>Pixels per day.</summary>
        public static int DAY_WIDTH = 21;
        /// <summary>X of the first shown day; texts such as row labels lie left of it.</summary>
        public static int BASELINE_X;
        /// <summary>Y of the date axis.</summary>
        public static int BASELINE_Y;

        /// <summary>Height of a Gantt bar; the rows are 20 pixels apart.</summary>
        private const int BLOCK_HEIGHT = 12;

        // Set by PrepareGantt and PrepareVerlauf for the calls that draw into the chart afterwards.
        private static DateTime ersterTag;
        private static DateTime letzterTag;
        private static DateTime? filterVon;
        private static DateTime? filterBis;
        private static double verlaufHoehe;

        /// <summary>
        /// Writes the title, the project's name, number and dates and the summary of each phase
        /// above the chart's top left corner, so that prints and images carry them. Empty lines
        /// are left out. The place does not depend on BASELINE_Y, which the Gantt chart sets only
        /// afterwards.
        /// </summary>
        public static void ShowInfoblock(RadDiagram diagram, Projekt projekt, string titel)
        {
            string Phase(string name, string info) => string.IsNullOrEmpty(info) ? null : name + ": " + info;

            List<string> zeilen = new List<string>
            {
                titel,
                projekt.Bezeichnung + " (" + projekt.Nummer + ")",
                "Beginn: " + projekt.Beginn?.ToShortDateString() + ", Ende: " + projekt.Ende?.ToShortDateString(),
                Phase("Vorarbeiten", projekt.VorarbeitenInfo),
                Phase("Rohbau", projekt.RohbauInfo),
                Phase("Außenausbau", projekt.AussenausbauInfo),
                Phase("Innenausbau", projekt.InnenausbauInfo)
            }.Where(c => !string.IsNullOrEmpty(c)).ToList();
            AddText(diagram, string.Join(Environment.NewLine, zeilen), 0, -20 - zeilen.Count * 16);
        }

        /// <summary>
        /// Starts a Gantt chart. It shows the days from the filter begin (else the earliest begin)
        /// to the filter end (else the latest end), with grid lines up to hoehe above BASELINE_Y
        /// and a red line on heute.
        /// </summary>
        public static void PrepareGantt(RadDiagram diagram, DateTime heute, DateTime ende, int hoehe, DateTime? von, DateTime? bis, DateTime beginn)
        {
            SetBereich(beginn, ende, von, bis);
            DrawDateAxis(diagram, hoehe, heute);
        }

        /// <summary>
        /// Draws one piece of the bar of objekt, from beginn to ende with both days included, in
        /// the object's colour. Its top is BASELINE_Y - yOffset, and text shows as its tooltip.
        /// The piece is cut to the date filter. The first piece of a bar gets the object number on
        /// its right; the piece that reaches the object's end (bisEnde) is closed by a dark edge.
        /// Nothing is drawn without a begin or when the piece ends before it begins.
        /// </summary>
        public static void ShowBlock(RadDiagram diagram, DateTime? beginn, DateTime ende, Projektobjekt objekt, double yOffset, string text, bool first, bool bisEnde)
        {
            if (beginn == null) return;
            DateTime von = filterVon > beginn.Value.Date ? filterVon.Value : beginn.Value.Date;
            DateTime bis = filterBis < ende.Date ? filterBis.Value : ende.Date;
            if (bis < von) return;

            double y = BASELINE_Y - yOffset;
            double rechts = XVon(bis.AddDays(1));
            diagram.Items.Add(new RadDiagramShape
            {
                Position = new Point(XVon(von), y),
                Width = Math.Max(0, rechts - XVon(von)),
                Height = BLOCK_HEIGHT,
                Geometry = ShapeFactory.GetShapeGeometry(CommonShapeType.RectangleShape),
                Background = objekt.Color,
                BorderBrush = Brushes.DimGray,
                ToolTip = text
            });
            if (first)
                AddText(diagram, objekt.Nummer.ToString(), rechts + 3, y - 2);
            if (bisEnde && bis == ende.Date)
                AddLine(diagram, new Point(rechts, y), new Point(rechts, y + BLOCK_HEIGHT), Brushes.Black, 2);
        }

        /// <summary>Draws a horizontal line at y from the left edge to the end of the date axis.</summary>
        public static void DrawLineFullWidth(RadDiagram diagram, int y, Brush brush, int dicke)
        {
            AddLine(diagram, new Point(0, y), new Point(XVon(letzterTag.AddDays(1)), y), brush, dicke);
        }

        /// <summary>
        /// Starts the S-curves. Like PrepareGantt it draws the date axis, with a red line on
        /// today, and adds the value axis; a value of 1 (100 %) lies hoehe above BASELINE_Y.
        /// </summary>
        public static void PrepareVerlauf(RadDiagram diagram, DateTime beginn, DateTime ende, int hoehe, DateTime? von, DateTime? bis)
        {
            SetBereich(beginn, ende, von, bis);
            verlaufHoehe = hoehe;
            DrawDateAxis(diagram, hoehe, DateTime.Today);
            AddLine(diagram, new Point(BASELINE_X, BASELINE_Y), new Point(BASELINE_X, BASELINE_Y - hoehe), Brushes.Black, 1);
        }

        /// <summary>
        /// Writes the marks 0 % to 100 % left of the value axis, with a light line every 10 %
        /// up to the last day of the date axis; without a filter that is tage days after the begin.
        /// </summary>
        public static void ShowProzent(RadDiagram diagram, int tage)
        {
            for (int prozent = 0; prozent <= 100; prozent += 10)
            {
                double y = BASELINE_Y - prozent / 100.0 * verlaufHoehe;
                AddText(diagram, prozent + " %", BASELINE_X - 50, y - 8, 45, HorizontalAlignment.Right);
                if (prozent > 0)
                    AddLine(diagram, new Point(BASELINE_X, y), new Point(XVon(letzterTag), y), Brushes.LightGray, 1);
            }
        }

        /// <summary>
        /// Writes a curve's legend entry below the date axis: a short line in the curve's colour
        /// and the text, one row per level.
        /// </summary>
        public static void ShowLegende(RadDiagram diagram, string legende, Brush brush, int legendeLevel)
        {
            double y = BASELINE_Y + 44 + legendeLevel * 18;
            AddLine(diagram, new Point(BASELINE_X, y + 8), new Point(BASELINE_X + 30, y + 8), brush, 2);
            AddText(diagram, legende, BASELINE_X + 36, y);
        }

        /// <summary>
        /// Adds an invisible anchor for the value wert (1 = 100 %) on the day tag and returns it
        /// for DrawLine. Returns null for a day outside the date filter and for a value that is
        /// no number (a total of 0 gives NaN or infinity), so no line leads to it.
        /// </summary>
        public static RadDiagramShape Show(RadDiagram diagram, DateTime tag, double wert)
        {
            if (tag.Date < filterVon || tag.Date > filterBis || !double.IsFinite(wert)) return null;
            RadDiagramShape anker = new RadDiagramShape { Width = 0, Height = 0, Position = new Point(XVon(tag), BASELINE_Y - wert * verlaufHoehe) };
            diagram.Items.Add(anker);
            return anker;
        }

        /// <summary>
        /// Joins two anchors from Show with a line in brush. Nothing is drawn when one is missing:
        /// a curve's first call passes no start.
        /// </summary>
        public static void DrawLine(RadDiagram diagram, RadDiagramShape von, RadDiagramShape bis, Brush brush)
        {
            if (von == null || bis == null) return;
            AddLine(diagram, von.Position, bis.Position, brush, 2);
        }

        private static void SetBereich(DateTime beginn, DateTime ende, DateTime? von, DateTime? bis)
        {
            // A range that ends on or before its begin is ignored, as GanttProjekt.Filter tells.
            if (von?.Date >= bis?.Date)
                von = bis = null;
            filterVon = von?.Date;
            filterBis = bis?.Date;
            ersterTag = (von ?? beginn).Date;
            letzterTag = (bis ?? ende).Date;
        }

        /// <summary>
        /// Draws the date axis along BASELINE_Y and light grid lines up to hoehe above it. How
        /// often a date is written depends on the room DAY_WIDTH leaves: every day (with the month
        /// in a second row), every Monday or every first of a month.
        /// </summary>
        private static void DrawDateAxis(RadDiagram diagram, double hoehe, DateTime heute)
        {
            double oben = BASELINE_Y - hoehe;
            foreach (DateTime tag in Utils.EachDay(ersterTag, letzterTag))
            {
                double x = XVon(tag);
                bool markiert = DAY_WIDTH >= 7 ? tag.DayOfWeek == DayOfWeek.Monday : tag.Day == 1;
                if (markiert)
                    AddLine(diagram, new Point(x, oben), new Point(x, BASELINE_Y), Brushes.LightGray, 1);
                if (DAY_WIDTH >= 20)
                {
                    AddText(diagram, tag.ToString("dd"), x + 2, BASELINE_Y + 2);
                    if (tag.Day == 1 || tag == ersterTag)
                        AddText(diagram, tag.ToString("MMMM yyyy"), x + 2, BASELINE_Y + 18);
                }
                else if (markiert)
                    AddText(diagram, tag.ToString(DAY_WIDTH >= 7 ? "dd.MM." : "MMM yy"), x + 2, BASELINE_Y + 2);
            }
            AddLine(diagram, new Point(BASELINE_X, BASELINE_Y), new Point(XVon(letzterTag.AddDays(1)), BASELINE_Y), Brushes.Black, 1);
            if (heute.Date >= ersterTag && heute.Date <= letzterTag)
                AddLine(diagram, new Point(XVon(heute), oben), new Point(XVon(heute), BASELINE_Y), Brushes.Red, 1);
        }

        /// <summary>X of the left edge of a day.</summary>
        private static double XVon(DateTime tag)
        {
            return BASELINE_X + (tag.Date - ersterTag).Days * DAY_WIDTH;
        }

        /// <summary>Adds a text with its top left corner at x/y; with a width it is aligned within it.</summary>
        private static void AddText(RadDiagram diagram, string text, double x, double y, double breite = double.NaN, HorizontalAlignment ausrichtung = HorizontalAlignment.Left)
        {
            diagram.Items.Add(new RadDiagramShape { Content = text, Position = new Point(x, y), Width = breite, HorizontalContentAlignment = ausrichtung });
        }

        private static void AddLine(RadDiagram diagram, Point von, Point bis, Brush brush, double dicke)
        {
            diagram.Items.Add(new RadDiagramConnection { StartPoint = von, EndPoint = bis, Stroke = brush, StrokeThickness = dicke });
        }
    }
}
