/*
 * Draws progress S-curves of a project into a Telerik RadDiagram, with one set of curves per
 * construction phase: planned course, actual course with forecast rest, own planned hours worked
 * off, and own actual hours. ShowPlan stores the project, resets caches, prepares the project
 * objects of all four phase types and ticks the phases that are running today. ShowBySelection
 * then clears the diagram, lays out axes and legend, and calls one drawing method for each ticked
 * phase and curve kind. Each drawing method reads objects and their history rows, builds a
 * date-to-value series and chains shapes with lines. Displayed, LastShownDate and FirstShownDate
 * are shared by all of them, so ShowPlan must run before any redraw or button handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Bauplanung.Model;
using Bauplanung.Logic;
using Melmelix.Logic;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams.Extensions;

namespace Bauplanung.Views.Projekte
{
    /// <summary>
    /// Interaction logic for VerlaufProjekt.xaml
    /// </summary>
    public partial class VerlaufProjekt : UserControl
    {
        /// <summary>
        /// Project currently shown. It is set only by ShowPlan and is read by every drawing method
        /// and button handler, so ShowPlan has to be called before any of them.
        /// </summary>
        private Projekt Displayed;
        /// <summary>
        /// Latest date reached by the drawn curves. ShowBySelection resets it to null before
        /// drawing, and each curve can only move it later. Projektverlauf.ShowPlan receives it by
        /// ref.
        /// </summary>
        private DateTime? LastShownDate = null;
        /// <summary>
        /// Earliest date of the drawn curves. Unlike LastShownDate it is not reset between redraws,
        /// so it can only move earlier while this control lives.
        /// </summary>
        private DateTime? FirstShownDate = null;

        public VerlaufProjekt()
        {
            InitializeComponent();
            // DirectRouter connects shapes with straight lines, so consecutive points of a curve
            // form a polyline.
            diagram.RoutingService.Router = new DirectRouter();
            // BASELINE_X and BASELINE_Y are static on DiagramHelper, so these values apply to
            // every later drawing through DiagramHelper, not only to this control. ShowBySelection
            // passes BASELINE_Y - 20 to PrepareVerlauf.
            DiagramHelper.BASELINE_X = 220;
            DiagramHelper.BASELINE_Y= 620;
        }
        /// <summary>
        /// Entry point for a new project. It fills the header label and clears the diagram; if the
        /// project has a Beginn and objects, it also prepares the planning data and draws the
        /// curves chosen by the current date.
        /// </summary>
        public void ShowPlan(Projekt projekt)
        {
            Displayed = projekt;
            // The null-conditional calls leave a date empty in the label when Beginn or Ende is
            // missing.
            lblProjektinfo.Content = Displayed.Bezeichnung + ", Beginn: " + projekt.Beginn?.ToShortDateString() + ", Ende: " + projekt.Ende?.ToShortDateString();

            // The curves start at Beginn, so without it or without objects there is nothing to draw.
            diagram.Items.Clear();
            if (projekt.Beginn == null || projekt.Projektobjekte == null || projekt.Projektobjekte.Count() == 0) return;

            try
            {
                // The three caches are reset before PreparePOs and drawing, so preparation and
                // drawing start without cached values from an earlier call.
                StandByDatum.ResetCache();
                Utils.ResetCache();
                StandByDatumFremdleistungen.ResetCache();
                // The objects of all four phase types are prepared before any curve is drawn,
                // because ShowBySelection may draw any of them depending on the check boxes.
                GanttProjekt.PreparePOs(Displayed, Projektvorlagetyp.Typen.Vorarbeiten);
                GanttProjekt.PreparePOs(Displayed, Projektvorlagetyp.Typen.Rohbau);
                GanttProjekt.PreparePOs(Displayed, Projektvorlagetyp.Typen.AusbauAussen);
                GanttProjekt.PreparePOs(Displayed, Projektvorlagetyp.Typen.AusbauInnen);
                // SetSelection must run before ShowBySelection, because it sets the phase check
                // boxes that ShowBySelection reads.
                SetSelection();
                ShowBySelection();
            }
            catch (EinplanungNichtMoeglichException)
            {
                // Only EinplanungNichtMoeglichException is caught here, and whatever was drawn
                // before the throw stays in the diagram. Redraws through
                // ShowActualCalculation_Click call ShowBySelection outside this try.
                Message.Msg("Bitte prüfen Sie die Projektparameter, da so eine Planung nicht korrekt durchgeführt werden kann.");
            }
        }

        /// <summary>
        /// Ticks a phase box when today lies within the phase, with both ends inclusive: begin
        /// &lt;= today &lt;= adjusted end. A missing begin or adjusted end unticks the box.
        /// Example: a phase from day 10 to day 50 is ticked on day 30 and on day 50, and unticked
        /// on day 51.
        /// </summary>
        private void SetSelection()
        {
            DateTime today = DateTime.Today;
            if (Displayed.BeginnRohbau != null && Displayed.EndeRohbauAngepasst != null && Displayed.BeginnRohbau <= today && Displayed.EndeRohbauAngepasst >= today)
            {
                cbRohbau.IsChecked = true;
            }
            else
            {
                cbRohbau.IsChecked = false;
            }
            if (Displayed.BeginnAussenausbau != null && Displayed.EndeAussenausbauAngepasst != null && Displayed.BeginnAussenausbau <= today && Displayed.EndeAussenausbauAngepasst >= today)
            {
                cbAussen.IsChecked = true;
            }
            else
            {
                cbAussen.IsChecked = false;
            }
            if (Displayed.BeginnInnenausbau != null && Displayed.EndeInnenausbauAngepasst != null && Displayed.BeginnInnenausbau <= today && Displayed.EndeInnenausbauAngepasst >= today)
            {
                cbInnen.IsChecked = true;
            }
            else
            {
                cbInnen.IsChecked = false;
            }
            // cbDach controls the Vorarbeiten curves in ShowBySelection, so preparatory work is
            // preselected while today lies within the roof dates.
            if (Displayed.BeginnDach != null && Displayed.EndeDachAngepasst != null && Displayed.BeginnDach <= today && Displayed.EndeDachAngepasst >= today)
            {
                cbDach.IsChecked = true;
            }
            else
            {
                cbDach.IsChecked = false;
            }
        }
        /// <summary>
        /// Rebuilds the whole diagram from the check boxes. It reads the day width and lays out
        /// info block, axes and percent scale. It then draws each ticked curve kind for each ticked
        /// phase in the fixed order Dach, Rohbau, Aussen, Innen.
        /// </summary>
        private void ShowBySelection()
        {
            // Text that is not a number keeps the previous day width.
            if (int.TryParse(txtBreite.Text, out int breite)) DiagramHelper.DAY_WIDTH = breite;
            else Message.Msg("Der Wert für die Breite für einen Tag kann nicht in eine Zahl umgewandelt werden. Der bisherige Wert wird verwendet.");
            // The calculation runs to the latest object end. It needs Beginn and at least one object.
            if (Displayed.Beginn == null || Displayed.Projektobjekte == null || Displayed.Projektobjekte.Count() == 0) return;
            // Sorting by PV_Ende and taking the last element gives the latest object end, which is
            // the right edge of the calculation.
            DateTime verlaufRechnenBis = Displayed.Projektobjekte.OrderBy(c => c.PV_Ende).Last().PV_Ende;
            diagram.Items.Clear();
            // A reversed or equal filter range only shows a message here. Both dates are still
            // passed on to PrepareVerlauf.
            if (dtBeginn.SelectedDate != null && dtEnde.SelectedDate != null && dtEnde.SelectedDate <= dtBeginn.SelectedDate)
            {
                Message.Msg("Der Filter für das Ende des Zeitraums liegt nicht hinter dem Beginn des Zeitraums." + Environment.NewLine + "Der Datumsfilter wird deshalb ignoriert.");
            }
            DiagramHelper.ShowInfoblock(diagram, Displayed, "S-Kurven");
            DiagramHelper.PrepareVerlauf(diagram, (DateTime)Displayed.Beginn, verlaufRechnenBis, DiagramHelper.BASELINE_Y - 20, dtBeginn.SelectedDate, dtEnde.SelectedDate);
            // The span in whole days from Beginn to the latest object end. Example: Beginn on day
            // 0 and the latest end on day 180 passes 180.
            DiagramHelper.ShowProzent(diagram, verlaufRechnenBis.Subtract((DateTime)Displayed.Beginn).Days);

            // Counts the curve calls made so far. Each call receives the next legend row.
            int legendeLevel = 0;
            // Reset before any curve so that each curve can only push it later. FirstShownDate is
            // not reset here.
            LastShownDate = null;

            // For the preparatory work, the planned course goes through ShowPlanVorarbeiten, which
            // staggers the building parts. The other phases call Projektverlauf.ShowPlan directly.
            if (cbDach.IsChecked.Value)
            {
                if (cbIstplanung.IsChecked.Value)
                {
                    // Each phase has one base colour. The planned course uses it brightened by
                    // 0.6, the actual course with rest by 0.4, the own planned hours by 0.2, and
                    // the own actual hours unchanged, so the four curves of a phase stay apart.
                    ShowPlanVorarbeiten(Displayed, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(00, 53, 82), 0.6f)), "Sollablauf", legendeLevel);
                    legendeLevel++;
                }
                if (cbRestplanung.IsChecked.Value)
                {
                    ShowIst(Displayed, Projektvorlagetyp.Typen.Vorarbeiten, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(00, 53, 82), 0.4f)), "Istablauf mit Rest", legendeLevel);
                    legendeLevel++;
                }
                if (cbSollaufwand.IsChecked.Value)
                {
                    ShowEigenSollkosten(Displayed, Projektvorlagetyp.Typen.Vorarbeiten, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(00, 53, 82), 0.2f)), "Eigene Sollstunden", legendeLevel);
                    legendeLevel++;
                }
                if (cbIstaufwand.IsChecked.Value)
                {
                    ShowEigenIstkosten(Displayed, Projektvorlagetyp.Typen.Vorarbeiten, new SolidColorBrush(Color.FromRgb(00, 53, 82)), "Eigenes Ist", legendeLevel);
                    legendeLevel++;
                }
            }
            if (cbRohbau.IsChecked.Value)
            {
                if (cbIstplanung.IsChecked.Value)
                {
                    Projektverlauf.ShowPlan(Displayed, Projektvorlagetyp.Typen.Rohbau, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(210, 35, 43), 0.6f)), "Sollablauf", legendeLevel, ref LastShownDate, ref FirstShownDate, diagram);
                    legendeLevel++;
                }
                if (cbRestplanung.IsChecked.Value)
                {
                    ShowIst(Displayed, Projektvorlagetyp.Typen.Rohbau, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(210, 35, 43), 0.4f)), "Istablauf mit Rest", legendeLevel);
                    legendeLevel++;
                }
                if (cbSollaufwand.IsChecked.Value)
                {
                    ShowEigenSollkosten(Displayed, Projektvorlagetyp.Typen.Rohbau, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(210, 35, 43), 0.2f)), "Eigene Sollstunden", legendeLevel);
                    legendeLevel++;
                }
                if (cbIstaufwand.IsChecked.Value)
                {
                    ShowEigenIstkosten(Displayed, Projektvorlagetyp.Typen.Rohbau, new SolidColorBrush(Color.FromRgb(210, 35, 43)), "Eigenes Ist", legendeLevel);
                    legendeLevel++;
                }
            }
            if (cbAussen.IsChecked.Value)
            {
                if (cbIstplanung.IsChecked.Value)
                {
                    Projektverlauf.ShowPlan(Displayed, Projektvorlagetyp.Typen.AusbauAussen, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(243, 112, 51), 0.6f)), "Sollablauf", legendeLevel, ref LastShownDate, ref FirstShownDate, diagram);
                    legendeLevel++;
                }
                if (cbRestplanung.IsChecked.Value)
                {
                    ShowIst(Displayed, Projektvorlagetyp.Typen.AusbauAussen, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(243, 112, 51), 0.4f)), "Istablauf mit Rest", legendeLevel);
                    legendeLevel++;
                }
                if (cbSollaufwand.IsChecked.Value)
                {
                    ShowEigenSollkosten(Displayed, Projektvorlagetyp.Typen.AusbauAussen, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(243, 112, 51), 0.2f)), "Eigene Sollstunden", legendeLevel);
                    legendeLevel++;
                }
                if (cbIstaufwand.IsChecked.Value)
                {
                    ShowEigenIstkosten(Displayed, Projektvorlagetyp.Typen.AusbauAussen, new SolidColorBrush(Color.FromRgb(243, 112, 51)), "Eigenes Ist", legendeLevel);
                    legendeLevel++;
                }
            }
            if (cbInnen.IsChecked.Value)
            {
                if (cbIstplanung.IsChecked.Value)
                {
                    Projektverlauf.ShowPlan(Displayed, Projektvorlagetyp.Typen.AusbauInnen, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(241, 173, 54), 0.6f)), "Sollablauf", legendeLevel, ref LastShownDate, ref FirstShownDate, diagram);
                    legendeLevel++;
                }
                if (cbRestplanung.IsChecked.Value)
                {
                    ShowIst(Displayed, Projektvorlagetyp.Typen.AusbauInnen, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(241, 173, 54), 0.4f)), "Istablauf mit Rest", legendeLevel);
                    legendeLevel++;
                }
                if (cbSollaufwand.IsChecked.Value)
                {
                    ShowEigenSollkosten(Displayed, Projektvorlagetyp.Typen.AusbauInnen, new SolidColorBrush(Utils.ChangeColorBrightness(Color.FromRgb(241, 173, 54), 0.2f)), "Eigene Sollstunden", legendeLevel);
                    legendeLevel++;
                }
                if (cbIstaufwand.IsChecked.Value)
                {
                    ShowEigenIstkosten(Displayed, Projektvorlagetyp.Typen.AusbauInnen, new SolidColorBrush(Color.FromRgb(241, 173, 54)), "Eigenes Ist", legendeLevel);
                    legendeLevel++;
                }
            }
            // Fits the view to all drawn shapes with a margin of 10 on each side.
            diagram.AutoFitAsync(new Thickness(10), true);
        }

        /// <summary>
        /// Returns the planned effort of the preparatory objects summed per building part, with
        /// index 0 for Bauteil 1 up to AnzahlBauteile. It returns an empty list unless an offset is
        /// set and positive, there are at least two parts, and objects are given. Objects whose
        /// Bauteil lies outside 1..AnzahlBauteile are not counted. Example: objects of 10, 20 and
        /// 30 hours on parts 1, 2 and 3 give [10, 20, 30], and a part without objects gives 0.
        /// </summary>
        public static List<double> GetAllAufwaendeJeBauteilVorarbeitenByProjekt(Projekt projekt, List<Projektobjekt> posVorarbeiten)
        {
            List<double> aufwaende = new List<double>();
            if (projekt.VersatzBauteileVorarbeiten != null && projekt.VersatzBauteileVorarbeitenValue > 0  && projekt.AnzahlBauteile > 1
                && posVorarbeiten != null && posVorarbeiten.Count() > 0)
            {
                for (int bauteil = 1; bauteil <= projekt.AnzahlBauteile; bauteil++)
                {
                    aufwaende.Add(posVorarbeiten.Where(c => c.Bauteil == bauteil).Select(c => c.AufwandSoll).Sum());
                }
            }
            return aufwaende;
        }
        /// <summary>
        /// Spreads the parts over the period and writes one work-free block of tage days between
        /// neighbouring parts. The days left after the blocks are shared in proportion to each
        /// part's effort. Example: 100 days, efforts [10, 20, 30], tage 14. Then zusatzTage = 100 -
        /// 14*2 = 72 and the sum is 60. Part 1 gets 12 days, with a gap from day 12 to 26. Part 2
        /// gets 24 days, with a gap from day 50 to 64. The remaining 36 days for part 3 end at day
        /// 100.
        /// </summary>
        private List<long> InsertArbeitsfreiByVersatz(DateTime periodBeginn, DateTime periodEnd, List<double> aufwaende, int tage)
        {
            if (aufwaende == null || aufwaende.Count() == 0) return new List<long>();
            // n parts need only n-1 gaps, so the gap days are subtracted once per gap before the
            // rest is shared.
            int zusatzTage = periodEnd.Subtract(periodBeginn).Days - tage * (aufwaende.Count() - 1);
            double sumAufwand = aufwaende.Sum();
            DateTime beginn = periodBeginn;
            using (DBContext context = new DBContext())
            {
                List<Arbeitsfrei> added = new List<Arbeitsfrei>();
                // The loop stops before the last part, because no gap follows it and its share
                // fills the rest of the period.
                for (int index = 0; index < aufwaende.Count() - 1; index++)
                {
                    double anteil = aufwaende[index] / sumAufwand;
                    // AddDays accepts fractions, so shares that are not whole days leave a time of
                    // day in the block boundaries.
                    beginn = beginn.AddDays(zusatzTage * anteil);
                    Arbeitsfrei arbeitsfrei = new Arbeitsfrei() { ErsterTag = beginn, LetzterTag = beginn.AddDays(tage) };
                    beginn = beginn.AddDays(tage);
                    context.Arbeitsfrei.Add(arbeitsfrei);
                    added.Add(arbeitsfrei);
                }
                // All rows are saved in one SaveChanges and their IDs are read afterwards. The
                // caller has to pass these IDs to RemoveAddedArbeitsfrei, or the rows stay in the
                // database.
                context.SaveChanges();
                return added.Select(c => c.ID).ToList();
            }
        }
        /// <summary>
        /// Deletes the temporary Arbeitsfrei rows by ID in a fresh context and saves once.
        /// </summary>
        private void RemoveAddedArbeitsfrei(List<long> ids)
        {
            using (DBContext context = new DBContext())
            {
                foreach (long id in ids)
                {
                    context.Arbeitsfrei.Remove(context.Arbeitsfrei.Where(c => c.ID == id).FirstOrDefault());
                }
                context.SaveChanges();
            };
        }
        /// <summary>
        /// Draws the planned course of the preparatory work with the building parts staggered.
        /// Temporary work-free blocks are inserted between the parts within the roof period,
        /// Projektverlauf.ShowPlan draws with them in place, and they are removed afterwards.
        /// Without BeginnDach or EndeDachAngepasst, nothing is drawn.
        /// </summary>
        private void ShowPlanVorarbeiten(Projekt projekt, Brush brush, string legende, int legendeLevel)
        {
            Utils.ResetCache();
            if (Displayed.BeginnDach != null && Displayed.EndeDachAngepasst != null)
            {
                List<double> aufwaende = GetAllAufwaendeJeBauteilVorarbeitenByProjekt(Displayed, Displayed.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten).ToList());
                // The offset value times 7 gives the gap length in days. ShowPlan receives the
                // plain offset value.
                List<long> arbeitsfrei = InsertArbeitsfreiByVersatz((DateTime)Displayed.BeginnDach, (DateTime)Displayed.EndeDachAngepasst, aufwaende, Displayed.VersatzBauteileVorarbeitenValue * 7);
                try
                {
                    // The per-part efforts are computed again with the same arguments, which gives
                    // the same list as aufwaende.
                    Projektverlauf.ShowPlan(Displayed, Projektvorlagetyp.Typen.Vorarbeiten, brush, legende, legendeLevel, ref LastShownDate, ref FirstShownDate, diagram, GetAllAufwaendeJeBauteilVorarbeitenByProjekt(Displayed, Displayed.Projektobjekte.Where(c=> c.Typ == Projektvorlagetyp.Typen.Vorarbeiten).ToList()), Displayed.VersatzBauteileVorarbeitenValue);
                }
                finally
                {
                    // This must run after ShowPlan, because ShowPlan reads the temporary gaps. It
                    // also runs when ShowPlan throws, so the rows never stay in the database.
                    RemoveAddedArbeitsfrei(arbeitsfrei);
                }
            }
            Utils.ResetCache();
        }
        /// <summary>
        /// Draws the actual course of one phase with its forecast rest. The logged progress history
        /// gives the past part and Projektverlauf.LeistungMitIstJeTagAbHeute gives the part ahead.
        /// Both are merged into one date-to-increment series, which is summed into a cumulative
        /// curve scaled to done plus remaining effort and capped at 1.
        /// </summary>
        private void ShowIst(Projekt projekt, Projektvorlagetyp.Typen typ, Brush brush, string legende, int legendeLevel)
        {
            List<Projektobjekt> posTyp = projekt.Projektobjekte.Where(c => c.Typ == typ).ToList();
            if (posTyp == null || posTyp.Count() == 0 || projekt.Beginn == null) return;
            // ist is the effort done according to the current degree of completion, and soll is
            // the remaining effort. Their sum is the total the curve is scaled to.
            double soll = 0, ist = 0, ges = 0;
            // InitVonIst runs before the PV_ values are read in the loop below.
            Projektverlauf.InitVonIst(posTyp);
            List<ProjektobjektHT> history = new List<ProjektobjektHT>();
            using (DBContext context = new DBContext())
            {
                foreach (Projektobjekt po in posTyp)
                {
                    ist += po.PV_AufwandSoll * po.PV_Abarbeitungsgrad / 100;
                    soll += po.PV_Restaufwand;
                    ges += po.PV_AufwandSoll;
                    // Each object's history rows are loaded in ID order. Later they are re-sorted
                    // by GueltigAb across all objects.
                    List<ProjektobjektHT> poh = context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID).OrderBy(c => c.ID).ToList();
                    if (poh != null && poh.Count() > 0)
                    {
                        history.AddRange(poh);
                    }
                }
            }
            Dictionary<DateTime, double> geleistetBisher = new Dictionary<DateTime, double>();
            double paid = 0;
            Dictionary<long, double> completePercentage = new Dictionary<long, double>();
            // OrderBy is stable, so rows of one object with the same GueltigAb keep their ID
            // order. The difference step below depends on that order.
            history = history.OrderBy(c => c.GueltigAb).ToList();
            foreach (ProjektobjektHT poHistory in history)
            {
                // Each row adds only the progress gained since the previous row of the same
                // object; completePercentage holds the last degree per object. Example:
                // AufwandSoll 200 and a first row of 10 % adds 20; a next row of 25 % adds 200 *
                // 15 / 100 = 30. An object's first row counts its full degree.
                double zuwachs = poHistory.AufwandSoll * poHistory.Abarbeitungsgrad / 100;
                if(completePercentage.ContainsKey(poHistory.ProjektobjektID))
                {
                    double oldPercentage = completePercentage[poHistory.ProjektobjektID];
                    zuwachs = poHistory.AufwandSoll * (poHistory.Abarbeitungsgrad - oldPercentage) / 100;
                    completePercentage.Remove(poHistory.ProjektobjektID);
                }
                completePercentage.Add(poHistory.ProjektobjektID, poHistory.Abarbeitungsgrad);
                paid += zuwachs;
                // Increments on the same date are added together into one point.
                if (geleistetBisher.ContainsKey(poHistory.GueltigAb))
                {
                    geleistetBisher[poHistory.GueltigAb] = geleistetBisher[poHistory.GueltigAb] + zuwachs;
                }
                else
                {
                    // A zero point is placed one day before the first, earliest booking, so the
                    // curve starts at 0.
                    if (geleistetBisher.Count() == 0)
                    {
                        geleistetBisher.Add(poHistory.GueltigAb.AddDays(-1), 0);
                    }
                    geleistetBisher.Add(poHistory.GueltigAb, zuwachs);
                }
                
            }

            // With daily reports, each report date of the project that no project object
            // references is added with the value 0, which gives the curve a point on those days as
            // well. This happens only when history exists.
            if (geleistetBisher.Count() > 0 && projekt.ErfassungMitTagesbericht)
            {
                using (DBContext context = new DBContext())
                {
                    foreach (Tagesbericht tb in context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID &&
                    !context.Projektobjekte.Any(po => po.Tagesbericht.ID == c.ID)).ToList())
                    {
                        if (!geleistetBisher.Keys.Contains(tb.Datum))
                        {
                            geleistetBisher.Add(tb.Datum, 0);
                        }
                    }
                }
                // The dictionary is rebuilt from the date-sorted pairs so that the later First(),
                // Last() and enumeration see the dates in ascending order.
                List<KeyValuePair<DateTime, double>> completeIsts = geleistetBisher.OrderBy(c => c.Key).ToList();
                geleistetBisher = new Dictionary<DateTime, double>();
                completeIsts.ForEach(c => geleistetBisher.Add(c.Key, c.Value));
            }

            Dictionary<DateTime, double> verlauf = geleistetBisher;
            if (typ == Projektvorlagetyp.Typen.Vorarbeiten)
            {
                // Without any history and with a roof start today or later, the planned course is
                // drawn instead and the method returns. A missing BeginnDach makes the comparison
                // false, so the forecast path is taken.
                if (geleistetBisher.Count() == 0)
                {
                    if (projekt.BeginnDach >= DateTime.Today)
                    {
                        ShowPlanVorarbeiten(Displayed, brush, legende, legendeLevel);
                        return;
                    }
                }
                // allPaid is the total of the logged increments. RestlicheAufwaendeJeBauteil
                // removes it from the front parts, so only the open effort is staggered by the
                // temporary gaps.
                double allPaid = geleistetBisher.Values.Sum();
                List<double> aufwaende = RestlicheAufwaendeJeBauteil(
                    GetAllAufwaendeJeBauteilVorarbeitenByProjekt(projekt, projekt.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten).ToList()),
                    allPaid
                    );
                // Without roof dates no gaps are inserted, as in ShowPlanVorarbeiten.
                List<long> arbeitsfrei = Displayed.BeginnDach == null || Displayed.EndeDachAngepasst == null ? new List<long>()
                    : InsertArbeitsfreiByVersatz(Displayed.BeginnDach.Value, Displayed.EndeDachAngepasst.Value, aufwaende, Displayed.VersatzBauteileVorarbeitenValue * 7);
                DateTime? geleistetLast = null;
                if (geleistetBisher != null && geleistetBisher.Count() > 0)
                {
                    geleistetLast = geleistetBisher.Last().Key;
                }
                try
                {
                    // ist - paid is the progress the current degree shows beyond what the history
                    // rows record. geleistetLast is the latest known date, or null without
                    // history.
                    verlauf = Projektverlauf.LeistungMitIstJeTagAbHeute(projekt, typ, ist - paid, geleistetLast);
                }
                finally
                {
                    // The temporary gaps are removed once the forecast that needs them has been
                    // calculated, also when it throws.
                    RemoveAddedArbeitsfrei(arbeitsfrei);
                }
                // Forecast points on or before the last known date, including report dates, are
                // dropped so that no day counts twice. The rest is appended after the known part.
                if (geleistetBisher.Count() > 0)
                {
                    while (verlauf.First().Key <= geleistetBisher.Last().Key)
                    {
                        verlauf.Remove(verlauf.First().Key);
                    }
                }
                foreach (KeyValuePair<DateTime, double> item in verlauf)
                {
                    if (geleistetBisher.ContainsKey(item.Key))
                    {
                        geleistetBisher[item.Key] = geleistetBisher[item.Key] + item.Value;
                    }
                    else
                    {
                        geleistetBisher.Add(item.Key, item.Value);
                    }
                }
                verlauf = geleistetBisher;
            }
            else
            {
                // Without history, the curve starts at 0 one day before the phase start, after
                // that start has been passed through AuswertenZumVonVorgaenger.
                if (geleistetBisher.Count() == 0)
                {
                    DateTime vonDayBeforePeriod = projekt.BeginnVon(typ);
                    vonDayBeforePeriod = Projektverlauf.AuswertenZumVonVorgaenger(projekt, typ, vonDayBeforePeriod).AddDays(-1);
                    geleistetBisher.Add(vonDayBeforePeriod, 0);
                }
                verlauf = Projektverlauf.LeistungMitIstJeTagAbHeute(projekt, typ, ist - paid, geleistetBisher.Last().Key);
                while (verlauf.First().Key <= geleistetBisher.Last().Key)
                {
                    verlauf.Remove(verlauf.First().Key);
                }
                foreach (KeyValuePair<DateTime, double> item in verlauf)
                {
                    if (geleistetBisher.ContainsKey(item.Key))
                    {
                        geleistetBisher[item.Key] = geleistetBisher[item.Key] + item.Value;
                    }
                    else
                    {
                        geleistetBisher.Add(item.Key, item.Value);
                    }
                }
                verlauf = geleistetBisher;
            }
            // fromShape starts as null. Each later point is connected to the shape of the point
            // before it.
            RadDiagramShape fromShape = null;
            double laufendeSumme = 0;
            DateTime beginn = projekt.Beginn.Value;

            // LastShownDate only moves later and FirstShownDate only earlier, so after all curves
            // they cover every curve drawn.
            if (!LastShownDate.HasValue || LastShownDate < verlauf.Last().Key)
            {
                LastShownDate = verlauf.Last().Key;
            }
            if (FirstShownDate == null || FirstShownDate > beginn)
            {
                FirstShownDate = beginn;
            }

            DiagramHelper.ShowLegende(diagram, legende, brush, legendeLevel);

            foreach (KeyValuePair<DateTime, double> infos in verlauf)
            {
                laufendeSumme += infos.Value;
                // Once the running sum exceeds done plus remaining effort, points are held at 1.
                // Example: soll 300 and ist 100 give a total of 400. A running sum of 100 gives
                // 0.25, and 450 gives 1.
                if (laufendeSumme <= (soll + ist))
                {
                    RadDiagramShape toShape = DiagramHelper.Show(diagram, infos.Key, laufendeSumme / (soll + ist));
                    DiagramHelper.DrawLine(diagram, fromShape, toShape, brush);
                    fromShape = toShape;
                }
                else
                {
                    RadDiagramShape toShape = DiagramHelper.Show(diagram, infos.Key, 1);
                    DiagramHelper.DrawLine(diagram, fromShape, toShape, brush);
                    fromShape = toShape;
                }
            }
        }

        /// <summary>
        /// Removes effort already done from the parts in order, first part first. Fully covered
        /// parts are dropped and a partly covered part is reduced. The passed list is changed in
        /// place and returned. The loop ends when at most 0.0005 is left. Example: [10, 20, 30]
        /// with 25 done drops 10, leaving 15, then 20 becomes 5, giving [5, 30].
        /// </summary>
        private List<double> RestlicheAufwaendeJeBauteil(List<double> aufwaende, double schonErledigt)
        {
            if (aufwaende == null || aufwaende.Count() == 0) return new List<double>();
            while(schonErledigt > 0.0005 && aufwaende.Count() > 0)
            {
                if (schonErledigt >= aufwaende[0])
                {
                    schonErledigt -= aufwaende[0];
                    aufwaende.RemoveAt(0);
                }
                else
                {
                    aufwaende[0] -= schonErledigt;
                    schonErledigt = 0;
                }
            }
            return aufwaende;
        }

        /// <summary>
        /// Builds an actual-plus-forecast series of per-day increments for one phase without
        /// drawing anything. Unlike ShowIst, it takes only the latest history row of each object
        /// and counts that object's whole done effort on the row's GueltigAb. It starts with a zero
        /// point one day before the phase start. Returns null when the phase has no objects or the
        /// project has no Beginn.
        /// </summary>
        public static Dictionary<DateTime, double> ComputeIstVerlauf(Projekt projekt, Projektvorlagetyp.Typen typ)
        {
            List<Projektobjekt> posTyp = projekt.Projektobjekte.Where(c => c.Typ == typ).ToList();
            if (posTyp == null || posTyp.Count() == 0 || projekt.Beginn == null) return null;
            double soll = 0, ist = 0;
            Projektverlauf.InitVonIst(posTyp);
            List<ProjektobjektHT> history = new List<ProjektobjektHT>();
            using (DBContext context = new DBContext())
            {
                foreach (Projektobjekt po in posTyp)
                {
                    ist += po.PV_AufwandSoll * po.PV_Abarbeitungsgrad / 100;
                    soll += po.PV_Restaufwand;
                    List<ProjektobjektHT> poh = context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID).OrderBy(c => c.ID).ToList();
                    if (poh != null && poh.Count() > 0)
                    {
                        // The rows are in ID order, so Last() is the row with the highest ID.
                        history.Add(poh.Last());
                    }
                }
            }
            Dictionary<DateTime, double> geleistetBisher = new Dictionary<DateTime, double>();
            double paid = 0;
            geleistetBisher.Add(projekt.BeginnVon(typ).AddDays(-1), 0);
            foreach (ProjektobjektHT poHistory in history.OrderBy(c => c.GueltigAb))
            {
                paid += poHistory.AufwandSoll * poHistory.Abarbeitungsgrad / 100;
                if (geleistetBisher.ContainsKey(poHistory.GueltigAb))
                {
                    geleistetBisher[poHistory.GueltigAb] = geleistetBisher[poHistory.GueltigAb] + poHistory.AufwandSoll * poHistory.Abarbeitungsgrad / 100;
                }
                else
                {
                    geleistetBisher.Add(poHistory.GueltigAb, poHistory.AufwandSoll * poHistory.Abarbeitungsgrad / 100);
                }
            }
            // Only a first forecast point on exactly the last inserted date is removed. Other
            // forecast dates that already exist are merged by adding to their entries.
            Dictionary<DateTime, double> prognose = Projektverlauf.LeistungMitIstJeTagAbHeute(projekt, typ, ist - paid);
            if (prognose.First().Key == geleistetBisher.Last().Key)
            {
                prognose.Remove(prognose.First().Key);
            }
            foreach (KeyValuePair<DateTime, double> item in prognose)
            {
                if (geleistetBisher.ContainsKey(item.Key))
                {
                    geleistetBisher[item.Key] = geleistetBisher[item.Key] + item.Value;
                }
                else
                {
                    geleistetBisher.Add(item.Key, item.Value);
                }
            }
            return geleistetBisher;
        }

        /// <summary>
        /// Draws the own planned hours worked off over time. For every day from just before the
        /// phase start through today, it sums the worked-off hours of all objects of the phase and
        /// scales the curve to the total EigenSoll. If that start lies after today, no point is
        /// drawn and the legend shows 0 hours.
        /// </summary>
        private void ShowEigenSollkosten(Projekt projekt, Projektvorlagetyp.Typen typ, Brush brush, string legende, int legendeLevel)
        {
            List<Projektobjekt> posTyp = projekt.Projektobjekte.Where(c => c.Typ == typ).ToList();
            if (posTyp == null || posTyp.Count() == 0 || projekt.Beginn == null) return;
            double aufwand = 0;
            List<ProjektobjektHT> history = new List<ProjektobjektHT>();
            using (DBContext context = new DBContext())
            {
                foreach (Projektobjekt po in posTyp)
                {
                    aufwand += po.EigenSoll;
                    List<ProjektobjektHT> poh = context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID).OrderBy(c => c.ID).ToList();
                    if (poh != null && poh.Count() > 0)
                    {
                        history.AddRange(poh);
                    }
                }
            }
            // Example: a phase start on day 10 gives a first point on day 9. A history row from
            // day 5 moves the first point to day 4.
            DateTime firstDay = projekt.BeginnVon(typ);
            DateTime vonDayBeforePeriod = firstDay.AddDays(-1);

            // When history exists from before the phase start, the curve starts earlier so that
            // those bookings are included.
            if (history.Count() > 0 && vonDayBeforePeriod > history.Min(c => c.GueltigAb))
            {
                firstDay = history.Min(c => c.GueltigAb);
                vonDayBeforePeriod = firstDay.AddDays(-1);
            }
            Dictionary<DateTime, double> completedAt = new Dictionary<DateTime, double>();
            // The values are cumulative states, not increments. Each day sums, per object, the
            // latest history row valid on that day.
            for (DateTime day = vonDayBeforePeriod; day <= DateTime.Today; day = day.AddDays(+1))
            {
                double aufwandPosted = 0;
                foreach (Projektobjekt po in posTyp)
                {
                    aufwandPosted += GetEigenSollAufwandAbgearbeitet(day, po, history);
                }
                completedAt.Add(day, aufwandPosted);
            }

            if (!LastShownDate.HasValue || LastShownDate.Value < DateTime.Today)
            {
                LastShownDate = DateTime.Today;
            }
            if (FirstShownDate == null || FirstShownDate > projekt.Beginn)
            {
                FirstShownDate = projekt.Beginn;
            }

            int stundenBisHeute = 0;
            if (completedAt != null && completedAt.Count() > 0)
            {
                // Holds the hours worked off at the last day, today.
                stundenBisHeute = (int)completedAt.Last().Value;
            }
            // Both numbers are truncated to whole hours. For example, 123.7 of 400.2 shows as
            // "(123 von 400h)".
            legende += " (" + stundenBisHeute + " von " + ((int)aufwand) + "h)";
            DiagramHelper.ShowLegende(diagram, legende, brush, legendeLevel);
            RadDiagramShape fromShape = null;

            foreach (KeyValuePair<DateTime, double> infos in completedAt)
            {
                // y is the share of the total own planned hours. For example, 100 of 400 gives
                // 0.25.
                RadDiagramShape toShape = DiagramHelper.Show(diagram, infos.Key, infos.Value / aufwand);
                DiagramHelper.DrawLine(diagram, fromShape, toShape, brush);
                fromShape = toShape;
            }
        }
        /// <summary>
        /// Returns an object's worked-off own planned hours as of a date: EigenSoll minus
        /// EigenSollRest of its latest history row valid on that day, or 0 before its first row. It
        /// filters and sorts the whole history on each call, once per object and day.
        /// </summary>
        private double GetEigenSollAufwandAbgearbeitet(DateTime date, Projektobjekt po, List<ProjektobjektHT> history)
        {
            // Ties on GueltigAb keep the ID order from loading, so the row with the higher ID
            // wins.
            List<ProjektobjektHT> before = history.Where(c => c.ProjektobjektID == po.ID && c.GueltigAb <= date).OrderBy(c => c.GueltigAb).ToList();
            if (before != null && before.Count() > 0)
            {
                return before.Last().EigenSoll - before.Last().EigenSollRest;
            }
            return 0;
        }
        /// <summary>
        /// Draws the own actual hours the same way as ShowEigenSollkosten, but sums AufwandIst of
        /// the latest history rows. The curve is scaled against the planned EigenSoll total and not
        /// capped, so actual hours above plan rise above 1. The legend shows only the actual hours.
        /// </summary>
        private void ShowEigenIstkosten(Projekt projekt, Projektvorlagetyp.Typen typ, Brush brush, string legende, int legendeLevel)
        {
            List<Projektobjekt> posTyp = projekt.Projektobjekte.Where(c => c.Typ == typ).ToList();
            if (posTyp == null || posTyp.Count() == 0 || projekt.Beginn == null) return;
            double aufwand = 0;
            List<ProjektobjektHT> history = new List<ProjektobjektHT>();
            using (DBContext context = new DBContext())
            {
                foreach (Projektobjekt po in posTyp)
                {
                    aufwand += po.EigenSoll;
                    List<ProjektobjektHT> poh = context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID).OrderBy(c => c.ID).ToList();
                    if (poh != null && poh.Count() > 0)
                    {
                        history.AddRange(poh);
                    }
                }
            }
            DateTime firstDay = projekt.BeginnVon(typ);
            DateTime vonDayBeforePeriod = firstDay.AddDays(-1);

            if (history.Count() > 0 && vonDayBeforePeriod > history.Min(c => c.GueltigAb))
            {
                firstDay = history.Min(c => c.GueltigAb);
                vonDayBeforePeriod = firstDay.AddDays(-1);
            }
            Dictionary<DateTime, double> completedAt = new Dictionary<DateTime, double>();
            for (DateTime day = vonDayBeforePeriod; day <= DateTime.Today; day = day.AddDays(+1))
            {
                double aufwandPosted = 0;
                foreach (Projektobjekt po in posTyp)
                {
                    aufwandPosted += GetAufwandIst(day, po, history);
                }
                completedAt.Add(day, aufwandPosted);
            }

            if (!LastShownDate.HasValue || LastShownDate.Value < DateTime.Today)
            {
                LastShownDate = DateTime.Today;
            }
            if (FirstShownDate == null || FirstShownDate > projekt.Beginn)
            {
                FirstShownDate = projekt.Beginn;
            }

            int stundenBisHeute = 0;
            if (completedAt != null && completedAt.Count() > 0)
            {
                stundenBisHeute = (int)completedAt.Last().Value;
            }
            legende += " (" + stundenBisHeute + "h)";
            DiagramHelper.ShowLegende(diagram, legende, brush, legendeLevel);
            RadDiagramShape fromShape = null;

            foreach (KeyValuePair<DateTime, double> infos in completedAt)
            {
                RadDiagramShape toShape = DiagramHelper.Show(diagram, infos.Key, infos.Value / aufwand);
                DiagramHelper.DrawLine(diagram, fromShape, toShape, brush);
                fromShape = toShape;
            }
        }
        /// <summary>
        /// Returns AufwandIst of the object's latest history row valid on the date, or 0 before its
        /// first row. The value is cumulative, not a daily amount.
        /// </summary>
        private double GetAufwandIst(DateTime date, Projektobjekt po, List<ProjektobjektHT> history)
        {
            List<ProjektobjektHT> before = history.Where(c => c.ProjektobjektID == po.ID && c.GueltigAb <= date).OrderBy(c => c.GueltigAb).ToList();
            if (before != null && before.Count() > 0)
            {
                return before.Last().AufwandIst;
            }
            return 0;
        }

        /// <summary>
        /// Opens the shown project for editing by its ID.
        /// </summary>
        private void Show_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.EditProjekt(Displayed.ID);
        }

        private void Show_Gantt(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowProjektdiagramm(Displayed);
        }

        private void Leistungsstand_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowLeistungsstand(Displayed.ID);
        }

        /// <summary>
        /// Reads the day width the same way ShowBySelection does, but only fits the view again. The
        /// curves are not rebuilt, so shapes already drawn keep their positions.
        /// </summary>
        private void Anpassen_Click(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(txtBreite.Text, out int breite)) DiagramHelper.DAY_WIDTH = breite;
            else Message.Msg("Der Wert für die Breite für einen Tag kann nicht in eine Zahl umgewandelt werden. Der bisherige Wert wird verwendet.");
            diagram.AutoFit(new Thickness(10), true);
        }

        private void Drucken_Click(object sender, RoutedEventArgs e)
        {
            // The print settings receive the project name, a zero margin and 96.
            Telerik.Windows.Controls.Diagrams.RadDiagramPrintSettings settings = new Telerik.Windows.Controls.Diagrams.RadDiagramPrintSettings(Displayed.Bezeichnung, new Thickness(0), 96);
            Telerik.Windows.Controls.Diagrams.Extensions.DiagramExtensionCommands.Print.Execute(settings, diagram);
        }

        private void ShowActualCalculation_Click(object sender, RoutedEventArgs e)
        {
            // Redraws with the current boxes and filters. It skips ShowPlan's cache resets,
            // PreparePOs and SetSelection, so the user's box choices are kept.
            ShowBySelection();
        }

        private void Bild_Click(object sender, RoutedEventArgs e)
        {
            // Exports the diagram as PNG through the Telerik diagram extensions.
            diagram.Export("png");
        }
    }
}
