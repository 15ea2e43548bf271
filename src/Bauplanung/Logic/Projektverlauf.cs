/*
 * Models a construction phase as an S-curve: staff ramp up linearly over a start phase, hold at
 * full load, then ramp down over an end phase. The daily hours from this curve feed two things: a
 * diagram of planned progress, and a day-by-day scheduler for the phase's project objects.
 * LeistungPlanJeTag and TageskapazitaetNachSKurveAusRestaufwand produce the target curve.
 * TageskapazitaetenNachSkurveFuerIstAbHeute starts from recorded progress and history, and builds
 * the remaining daily hours through TageskapazitaetenNachSKurveInternal and its start, full-load
 * and end helpers. BeginnEndeInPOsSetzen spends those hours on the objects in predecessor order
 * and writes PV_Beginn, PV_Ende and PV_Restaufwand, which SollVonBerechnung copies back to Beginn
 * and Ende.
 */
using Bauplanung.Model;
using Bauplanung.Views.Projekte;
using Melmelix.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;

namespace Bauplanung.Logic
{
    /// <summary>
    /// Holds no fields. All working state lives in the PV_ fields of the project objects, so
    /// results depend on the order in which callers run the Init, scheduling and copy-back methods.
    /// </summary>
    internal static class Projektverlauf
    {
        /// <summary>
        /// Draws one phase's plan as a polyline of cumulative fractions of its planned hours, one
        /// point per day. It widens the caller's shown date range, so several phases can share one
        /// diagram.
        /// </summary>
        public static void ShowPlan(Projekt projekt, Projektvorlagetyp.Typen typ, Brush brush, string legende, int legendeLevel, ref DateTime? lastShownDate, ref DateTime? firstShownDate, RadDiagram diagram, List<double> aufwaendeJeBauteile = null, int versatz = 0)
        {
                // The 100 % mark is the sum of AufwandSoll over the project's objects of this
                // type, not the effort figure LeistungPlanJeTag uses, so the curve is clipped at 1
                // when the two differ.
                double gesamtstunden = 0;
                foreach (var po in projekt.Projektobjekte.Where(c => c.Typ == typ))
                {
                    gesamtstunden += po.AufwandSoll;
                }
                var planJeTag = LeistungPlanJeTag(projekt, typ, aufwaendeJeBauteile, versatz);
                decimal istStatusInDerKurve = 0;
                var vorigerAnker = null as RadDiagramShape;
                var startTag = projekt.BeginnVon(typ);
                // The plan must not be empty, since Last() throws on an empty sequence. Its last
                // entry is the last day because the plan is filled in ascending day order.
                var lastDay = planJeTag.Last().Key;

                // The refs only ever widen the range: null takes the first value seen, a later
                // last day replaces the stored end, and an earlier start replaces the stored
                // begin.
                if (lastShownDate == null || lastDay > lastShownDate)
                {
                    lastShownDate = lastDay;
                }
                if (firstShownDate == null || firstShownDate > startTag)
                {
                    firstShownDate = startTag;
                }

                foreach (var tagesstunden in planJeTag)
                {
                    istStatusInDerKurve += tagesstunden.Value;
                    if ((double)istStatusInDerKurve <= gesamtstunden)
                    {
                        // Each point is cumulative planned hours divided by total hours; for
                        // example, 120 of 400 hours plots 0.3.
                        var anker = DiagramHelper.Show(diagram, tagesstunden.Key, ((double)istStatusInDerKurve) / gesamtstunden);
                        // Each segment joins the previous day's point to this one; on the first
                        // day vorigerAnker is still null.
                        DiagramHelper.DrawLine(diagram, vorigerAnker, anker, brush);
                        vorigerAnker = anker;
                    }
                    else
                    {
                        // Once the cumulative hours pass the total, the point is pinned at 1, so
                        // the line stays flat at 100 %.
                        var anker = DiagramHelper.Show(diagram, tagesstunden.Key, 1);
                        DiagramHelper.DrawLine(diagram, vorigerAnker, anker, brush);
                        vorigerAnker = anker;
                    }
                }

                // The legend entry is added once, after all points, with the same brush as the
                // line.
                DiagramHelper.ShowLegende(diagram, legende, brush, legendeLevel);
        }

        /// <summary>
        /// Selects the phase-specific begin and end (including predecessors), staff count, effort
        /// and ramp lengths, then delegates to the private overload. Vorarbeiten uses the Dach
        /// staff and effort values and is the only case that forwards the component effort list and
        /// offset.
        /// </summary>
        public static Dictionary<DateTime, decimal> LeistungPlanJeTag(Projekt projekt, Projektvorlagetyp.Typen typ, List<double> aufwaendeJeBauteile = null, int versatz = 0)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.AusbauAussen:
                    return LeistungPlanJeTag(projekt.BeginnVonMitVorgaenger(Projektvorlagetyp.Typen.AusbauAussen), projekt.EndeVonMitVorgaenger(Projektvorlagetyp.Typen.AusbauAussen), (decimal)projekt.AnzahlMitarbeiterAussenausbau, (decimal)projekt.AufwandAussenausbau, projekt.LaengeStartphase(Projektvorlagetyp.Typen.AusbauAussen), projekt.LaengeEndephase(Projektvorlagetyp.Typen.AusbauAussen));
                case Projektvorlagetyp.Typen.AusbauInnen:
                    return LeistungPlanJeTag(projekt.BeginnVonMitVorgaenger(Projektvorlagetyp.Typen.AusbauInnen), projekt.EndeVonMitVorgaenger(Projektvorlagetyp.Typen.AusbauInnen), (decimal)projekt.AnzahlMitarbeiterInnenausbau, (decimal)projekt.AufwandInnenausbau, projekt.LaengeStartphase(Projektvorlagetyp.Typen.AusbauInnen), projekt.LaengeEndephase(Projektvorlagetyp.Typen.AusbauInnen));
                case Projektvorlagetyp.Typen.Rohbau:
                    return LeistungPlanJeTag(projekt.BeginnVonMitVorgaenger(Projektvorlagetyp.Typen.Rohbau), projekt.EndeVonMitVorgaenger(Projektvorlagetyp.Typen.Rohbau), (decimal)projekt.AnzahlMitarbeiterRohbau, (decimal)projekt.AufwandRohbau, projekt.LaengeStartphase(Projektvorlagetyp.Typen.Rohbau), projekt.LaengeEndephase(Projektvorlagetyp.Typen.Rohbau));
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return LeistungPlanJeTag(projekt.BeginnVonMitVorgaenger(Projektvorlagetyp.Typen.Vorarbeiten), projekt.EndeVonMitVorgaenger(Projektvorlagetyp.Typen.Vorarbeiten), (decimal)projekt.AnzahlMitarbeiterDach, (decimal)projekt.AufwandDach, projekt.LaengeStartphase(Projektvorlagetyp.Typen.Vorarbeiten), projekt.LaengeEndephase(Projektvorlagetyp.Typen.Vorarbeiten), aufwaendeJeBauteile, versatz);
                // Projekt as a whole is rejected with an exception, and so is any type without a
                // case.
                case Projektvorlagetyp.Typen.Projekt:
                    throw new Exception("Deprecated");
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }

        /// <summary>
        /// Builds planned hours per calendar day: each day gets the S-curve staff count for that
        /// day times its working hours.
        /// </summary>
        private static Dictionary<DateTime, decimal> LeistungPlanJeTag(DateTime? _beginn, DateTime? _ende, decimal anzahlMAimSchnitt, decimal gesamtaufwand, int laengeStartphase, int laengeEndephase, List<double> aufwaendeJeBauteile = null, int versatz = 0)
        {
            var plan = new Dictionary<DateTime, decimal>();
            // A missing begin or end yields an empty plan; staff count and effort are not checked.
            if (!ParameterOK(_beginn, _ende, anzahlMAimSchnitt, gesamtaufwand))
                return plan;

            var beginnProjekt = _beginn.Value;
            var endeProjekt = _ende.Value;
            // A zero entry on the day before begin anchors the cumulative curve at 0 %.
            var tag = beginnProjekt.AddDays(-1);
            plan.Add(tag, 0);
            tag = tag.AddDays(1);

            decimal restaufwand = gesamtaufwand;
            // The end is exclusive: a phase from the 1st to the 5th gets entries for the 1st to
            // the 4th, plus the anchor day.
            while (tag < endeProjekt)
            {
                decimal tageskapa = TageskapazitaetNachSKurveAusRestaufwand(beginnProjekt, endeProjekt, tag,
                    anzahlMAimSchnitt, gesamtaufwand, restaufwand,
                    laengeStartphase, laengeEndephase) * (decimal)Utils.AnzahlArbeitsstunden(tag);

                restaufwand -= tageskapa;
                plan.Add(tag, tageskapa);

                tag = tag.AddDays(1);
            }

            var check = 0.0m;
            foreach (var i in plan)
            {
                check += i.Value;
            }

            return plan;
        }

        /// <summary>
        /// Returns a staff count for one day, not hours; callers multiply by the day's working
        /// hours. Missing dates give 0, and days outside the phase give the average staff count.
        /// </summary>
        public static decimal TageskapazitaetNachSKurveAusRestaufwand(DateTime? _beginn, DateTime? _ende, DateTime tag, decimal anzahlMitarbeiterImSchnitt, decimal gesamtaufwand, decimal restaufwand, int startphase, int endephase)
        {
            if (!_beginn.HasValue || !_ende.HasValue)
                return 0;

            var beginnProjekt = _beginn.Value;
            var endeProjekt = _ende.Value;
            if (tag < beginnProjekt || tag > endeProjekt)
                return anzahlMitarbeiterImSchnitt;
            // The start phase ramps up linearly: with 6 staff and a three-day start phase, the
            // first three days get 2, 4 and 6. This branch is only reached when startphase is
            // above zero, because the day offset is never negative here.
            if (tag.Subtract(beginnProjekt).Days < startphase)
            {
                return anzahlMitarbeiterImSchnitt / (decimal)startphase * (tag.Subtract(beginnProjekt).Days + 1);
            }
            // The end phase covers the endephase days before the end plus the end day itself,
            // ramping down to 0. With 6 staff and endephase 3, the days 3, 2, 1 and 0 before the
            // end get 6, 4, 2 and 0. With endephase 0, only the end day lands here, and it gets 0.
            if (endeProjekt.Subtract(tag).Days < endephase + 1)
            {
                if (endephase == 0)
                    return 0;

                return anzahlMitarbeiterImSchnitt / endephase * (endeProjekt.Subtract(tag).Days - 0);
            }

            // Einmal berechnen wir Gesamtstunden die für Start reserviert sind

            decimal zuZiehen = 0;
            // zuZiehen adds up the hours both ramps use, with the same linear factors; the end
            // ramp is counted backwards from the day before the end.
            for (int i = 0; i < startphase; i++)
            {
                var tagStartphase = beginnProjekt.AddDays(i);
                var stunden = (decimal)Utils.AnzahlArbeitsstunden(tagStartphase);
                zuZiehen += anzahlMitarbeiterImSchnitt / startphase * (i + 1) * stunden;
            }
            for (int i = 1; i <= endephase; i++)
            {
                var tagEndephase = endeProjekt.AddDays(-i);
                var stunden = (decimal)Utils.AnzahlArbeitsstunden(tagEndephase);
                zuZiehen += anzahlMitarbeiterImSchnitt / endephase * i * stunden;
            }

            // The main-phase staff count spreads the effort left after both ramps over the
            // main-phase working hours. With 6 staff, ramps of 3 days at 8 hours (96 hours each),
            // 400 hours in total and 52 main-phase hours, the result is (400 − 192) / 52 = 4.
            // Without main-phase hours, the day gets 0.
            var anzahlStundenHauptphase = (decimal)Utils.AnzahlArbeitsstunden(beginnProjekt.AddDays(startphase), endeProjekt.AddDays(-endephase));
            if (anzahlStundenHauptphase > 0)
                return (gesamtaufwand - zuZiehen) / anzahlStundenHauptphase;

            return 0;
        }

        /// <summary>
        /// Builds a day-keyed series for the remaining work: one anchor day carrying
        /// startkapazitaet, followed by one entry per remaining daily capacity.
        /// </summary>
        public static Dictionary<DateTime, double> LeistungMitIstJeTagAbHeute(Projekt projekt, Projektvorlagetyp.Typen typ, double startkapazitaet, DateTime? geleistetBisErfasst = null)
        {
            var plan = new Dictionary<DateTime, double>();
            var beginn = projekt.BeginnVon(typ);
            var tageskapa = TageskapazitaetenNachSkurveFuerIstAbHeute(projekt, typ, geleistetBisErfasst);

            var startkapaTag = projekt.BeginnVon(typ);

            // The anchor is the day before the remaining curve starts: yesterday, or the day
            // before the phase begin when the phase has not started yet.
            var tag = DateTime.Today.AddDays(-1);
            if (startkapaTag > DateTime.Today)
                tag = startkapaTag.AddDays(-1);

            // A chained predecessor that ends later moves the anchor to the day before its end.
            // AuswertenZumVonVorgaenger only returns a different date when that date is later.
            var tagMitVorgaenger = AuswertenZumVonVorgaenger(projekt, typ, tag);
            if (tagMitVorgaenger != tag)
                tag = tagMitVorgaenger.AddDays(-1);

            // A later recorded progress date wins and becomes the anchor itself.
            if (geleistetBisErfasst != null && geleistetBisErfasst > tag)
                tag = geleistetBisErfasst.Value;
            plan.Add(tag, startkapazitaet);
            tag = tag.AddDays(1);


            decimal check = 0;
            // Capacities go on consecutive calendar days after the anchor, so days without working
            // hours still take a slot.
            foreach (var kapa in tageskapa)
            {
                plan.Add(tag, (double)kapa);
                check += kapa;
                tag = tag.AddDays(1);
            }

            return plan;
        }

        /// <summary>
        /// Resets each object's remaining effort to its full planned effort, for planning from
        /// scratch.
        /// </summary>
        public static void InitVonSoll(List<Projektobjekt> pos)
        {
                foreach (var po in pos)
                {
                    po.PV_Restaufwand = po.AufwandSoll;
                }
        }

        /// <summary>
        /// Copies the computed PV_Beginn and PV_Ende into Beginn and Ende of each object.
        /// </summary>
        public static void SollVonBerechnung(List<Projektobjekt> pos)
        {
          
                foreach (var po in pos)
                {
                    po.Beginn = po.PV_Beginn;
                    po.Ende = po.PV_Ende;
                }
            
        }

        /// <summary>
        /// Sets remaining effort from the completion percentage: 40 planned hours at 25 % leave 30
        /// hours. It also snapshots the percentage and planned effort into the PV_ fields the
        /// capacity calculation reads.
        /// </summary>
        public static void InitVonIst(List<Projektobjekt> pos)
        {
                foreach (var po in pos)
                {
                    po.PV_Restaufwand = po.AufwandSoll * (100 - po.Abarbeitungsgrad) / 100;
                    po.PV_Abarbeitungsgrad = po.Abarbeitungsgrad;
                    po.PV_AufwandSoll = po.AufwandSoll;
                }
            
        }

        /// <summary>
        /// Schedules begin and end dates for the phase's objects. For Vorarbeiten split into
        /// several components, it then shifts each later component behind the previous one by the
        /// configured offset.
        /// </summary>
        public static void BeginnEndeInPOsSetzen(Projekt projekt, Projektvorlagetyp.Typen typ, List<Projektobjekt> pos, DateTime? beginnDerPhase, double anzahlMAimSchnitt, List<ProjektKapaanpassung> kapaanpassungen, int startphase, int tageSeitStartVergangen,
            int endephase, double kapaProjektVollast)
        {
            // Any failure during scheduling, including EinplanungNichtMoeglichException for
            // objects that never became startable, is turned into a message naming the phase. The
            // Vorarbeiten shift below still runs afterwards.
            try
            {
                BeginnEndeInPOsSetzenInternal(projekt, typ, pos, beginnDerPhase, (decimal)anzahlMAimSchnitt, kapaanpassungen, startphase, tageSeitStartVergangen, endephase, (decimal)kapaProjektVollast);
            }
            catch (Exception)
            {
                // Types without a case here, such as Projekt, leave the phase text empty.
                var phase = "";
                switch (typ)
                {
                    case Projektvorlagetyp.Typen.Vorarbeiten:
                        phase = "die Vorarbeiten";
                        break;
                    case Projektvorlagetyp.Typen.Rohbau:
                        phase = "den Rohbau";
                        break;
                    case Projektvorlagetyp.Typen.AusbauInnen:
                        phase = "den Innenausbau";
                        break;
                    case Projektvorlagetyp.Typen.AusbauAussen:
                        phase = "die Außenarbeiten";
                        break;
                }
                Melmelix.Logic.Message.Msg($"Mit den aktuellen Projektdaten ist eine Einplanung der Tätigkeiten für {phase} nicht möglich. Bitte prüfen Sie die Projektparameter.");
            }

            if (typ == Projektvorlagetyp.Typen.Vorarbeiten)
            {
                // The shift needs a positive offset and at least two components.
                if (projekt.VersatzBauteileVorarbeiten != null && projekt.VersatzBauteileVorarbeiten > 0 && projekt.AnzahlBauteile > 1)
                {
                    List<Arbeitsfrei> arbeitsfreieTage;
                    // Free days are read from the database once and reused for every component
                    // shift.
                    using (DBContext db = new DBContext())
                        arbeitsfreieTage = Arbeitsfrei.GetAll(db);
                    var pos_vor = pos.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten).ToList();

                    // Components are shifted in ascending order, so component i is placed against
                    // the already-shifted end of component i − 1.
                    for (int i = 2; i <= projekt.AnzahlBauteile; i++)
                    {
                        try
                        {
                            // Last() and First() throw when a component has no Vorarbeiten
                            // objects; the empty catch below then skips that component.
                            var poletztes = pos_vor.Where(c => c.Bauteil == i - 1).OrderBy(c => c.PV_Ende).Last();
                            var poersteTeil = pos_vor.Where(c => c.Bauteil == i).OrderBy(c => c.PV_Beginn).First();

                            if (poletztes != null && poersteTeil != null)
                            {
                                // Hours to move: the working hours from this component's first
                                // begin to the previous component's last end, plus the offset
                                // value times the weekly working hours. Every object in pos with
                                // this component number moves, not only the Vorarbeiten ones.
                                var amountOfWorkhours = Utils.AnzahlArbeitsstunden(poersteTeil.PV_Beginn, poletztes.PV_Ende) + projekt.VersatzBauteileVorarbeitenValue * Utils.Wochenarbeitsstunden();
                                // versatz zu Melmelix Führungswerkzeug            
                                MoveBy(pos.Where(c => c.Bauteil == i).ToList(), arbeitsfreieTage, amountOfWorkhours);
                            }
                        }
                        catch 
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves each object's begin and end forward independently, a day at a time, until the
        /// hours reported for the days stepped over reach the requested hours. At 8 hours a day, 20
        /// hours move a date by three days (8, 16, 24).
        /// </summary>
        private static void MoveBy(List<Projektobjekt> pos, List<Arbeitsfrei> arbeitsfreieTage, double stunden)
        {
            foreach (var po in pos)
            {
                var restStunden = stunden;
                while (restStunden > 0)
                {
                    var stundenAmTag = Utils.AnzahlArbeitsstunden(po.PV_Beginn, arbeitsfreieTage);
                    po.PV_Beginn = po.PV_Beginn.AddDays(1);
                    restStunden -= stundenAmTag;
                }
                // The end is counted again from its own date, so an object's duration can change
                // when free days fall differently around begin and end.
                restStunden = stunden;
                while(restStunden > 0)
                {
                    var stundenAmTag = Utils.AnzahlArbeitsstunden(po.PV_Ende, arbeitsfreieTage);
                    po.PV_Ende = po.PV_Ende.AddDays(1);
                    restStunden -= stundenAmTag;
                }
            }
        }

        /// <summary>
        /// Pulls each date one day earlier for every free day before it, within the span from the
        /// earliest begin to the latest end. For example, a free day on firstDay + 2 moves a begin
        /// on firstDay + 5 to firstDay + 4.
        /// </summary>
        private static void ReduceLaengeByArbeitsfrei(List<Projektobjekt> pos, List<Arbeitsfrei> arbeitsfreieTage)
        {
            if (pos == null || pos.Count() == 0)
                return;

            // The counters are reset first, so repeated calls do not accumulate.
            pos.ForEach(c => c.BeginnToBeReduced = 0);
            pos.ForEach(c => c.EndeToBeReduced = 0);

            var firstDay = pos.OrderBy(c => c.PV_Beginn).First().PV_Beginn;
            var lastDay = pos.OrderBy(c => c.PV_Ende).Last().PV_Ende;
            var dauer = lastDay.Subtract(firstDay).Days;
            // The last day of the span (offset dauer) is not checked, and only dates strictly
            // after a free day are moved.
            for (var i = 0; i < dauer; i++)
            {
                if (IstArbeitsfrei(firstDay.AddDays(i), arbeitsfreieTage))
                {
                    pos.Where(c => c.PV_Beginn > firstDay.AddDays(i)).ToList().ForEach(c => c.BeginnToBeReduced++);
                    pos.Where(c => c.PV_Ende > firstDay.AddDays(i)).ToList().ForEach(c => c.EndeToBeReduced++);
                }
            }

            // All counting finishes before any date changes, so moving one object never affects
            // which free days are counted for another.
            pos.ForEach(c => c.PV_Beginn = c.PV_Beginn.AddDays(-c.BeginnToBeReduced));
            pos.ForEach(c => c.PV_Ende = c.PV_Ende.AddDays(-c.EndeToBeReduced));
        }

        /// <summary>
        /// Advances by versatz days, skipping free days before each step; the time of day is
        /// dropped. With versatz 2 and only D + 1 free, D becomes D + 3. Free days after the last
        /// step are not skipped, so the result can itself be a free day.
        /// </summary>
        private static DateTime VerschobenerTagMitArbeitsfreie(DateTime tag, int versatz, List<Arbeitsfrei> arbeitsfreieTage, DateTime firstDayToConsiderArbeitsfrei)
        {
            DateTime tagV = new DateTime(tag.Year, tag.Month, tag.Day);
            for (int i = 0; i < versatz; i++)
            {
                while (IstArbeitsfrei(tagV, arbeitsfreieTage, firstDayToConsiderArbeitsfrei))
                    tagV = tagV.AddDays(1);
                tagV = tagV.AddDays(1);
            }
            return tagV;
        }

        /// <summary>
        /// Dates before firstDayToConsiderArbeitsfrei never count as free. Otherwise, a date is
        /// free when any period covers it, with both bounds inclusive.
        /// </summary>
        private static bool IstArbeitsfrei(DateTime datum, List<Arbeitsfrei> arbeitsfreieTage, DateTime? firstDayToConsiderArbeitsfrei = null)
        {
            if (firstDayToConsiderArbeitsfrei != null && datum < firstDayToConsiderArbeitsfrei)
                return false;
            foreach (var w in arbeitsfreieTage)
            {
                if (w.ErsterTag <= datum && w.LetzterTag >= datum)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Steps through the phase day by day, spending each day's hours on the running objects and
        /// starting successors once their predecessors are done, until no running objects remain.
        /// </summary>
        private static void BeginnEndeInPOsSetzenInternal(Projekt projekt, Projektvorlagetyp.Typen typ, List<Projektobjekt> pos, DateTime? _beginnDerPhase, decimal anzahlMAimSchnitt, List<ProjektKapaanpassung> kapaanpassungen, int startphase, int tageSeitStartVergangen,
            int endephase, decimal kapaProjektVollast)
        {
            // Chaining to other curves is read for the three building phases only; Vorarbeiten
            // stays unchained.
            var verketten = false;
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Rohbau:
                    verketten = projekt.RohbauVerketten;
                    break;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    verketten = projekt.InnenVerketten;
                    break;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    verketten = projekt.AussenVerketten;
                    break;
            }

            // Staff and full-load values below 0.001 are raised to 1.
            if (anzahlMAimSchnitt < 0.001m)
                anzahlMAimSchnitt = 1;
            if (kapaProjektVollast < 0.001m)
                kapaProjektVollast = 1;
            // Requires objects, a begin date and a cycle-free predecessor graph. Otherwise nothing
            // is scheduled and the dates stay as they were.
            if (!ParameterOK(pos, _beginnDerPhase, anzahlMAimSchnitt))
                return;

            var beginnDerPhase = _beginnDerPhase.Value;

            // Discovery flags are reset, so objects flagged by an earlier run do not count as
            // started.
            foreach (var po in pos)
            {
                po.PV_Discovered = false;
            }

            DateTime tag = beginnDerPhase;

            // Alle ohne Vorgänger an beginnPhase starten.
            var starter = pos.Where(c => c.Vorgaenger == null || c.Vorgaenger.Count() == 0).ToList(); ;
            // Every object without predecessors starts on the phase begin.
            foreach (var po in starter)
            {
                po.PV_Beginn = tag;
                po.PV_Discovered = true;
            }

            // Verfügbare Stundenkapazitäten für die erst Bearbeiten!

            var kapsP = TageskapazitaetenNachSkurveFuerIstAbHeute(projekt, typ);

            // Nu erst die Starter bearbeiten
            decimal verplanteKapa = 0;
            foreach (var kap in kapsP)
            {
                verplanteKapa += kap;
            }

            // The loop advances the day before using it, so starting one day early makes the first
            // pass land on the phase begin.
            tag = tag.AddDays(-1);

            // Hier werden die Tage für Tätigkeiten unserer Logik geplant.
            while (starter.Count() > 0)
            {
                tag = tag.AddDays(1);
                decimal heuteHat = 1.0m;
                // Each day takes the next entry of kapsP. Computing kapsP also ran InitVonIst, so
                // the remaining efforts spent here come from recorded progress. Once the list is
                // used up, a day gets 1 hour.
                if (kapsP != null && kapsP.Count() > 0)
                {
                    heuteHat = kapsP[0];
                    kapsP.RemoveAt(0);
                }
                // Days with (almost) no hours are skipped, but the date still advances.
                if (heuteHat > 0.001m)
                {
                    // A day can take several passes: hours left over when objects finish early are
                    // shared again among the objects still running.
                    while (heuteHat > 0 && starter.Count() > 0)
                    {
                        // Shares are computed against the set running at the start of the pass;
                        // objects started during the pass get hours only from the next pass on.
                        var _starter = starter.ToList();
                        foreach (var sta in starter.ToList())
                        {
                            // The share is proportional to remaining effort (see KapaVonPO).
                            var heuteGeht = (decimal)KapaVonPO(sta, _starter, (double)heuteHat);
                            // An object whose share covers its remainder, within 0.009 hours, ends
                            // today and takes only that remainder, which can leave heuteHat
                            // slightly below zero.
                            if (heuteGeht + 0.009m >= (decimal)sta.PV_Restaufwand)
                            {
                                heuteHat -= (decimal)sta.PV_Restaufwand;
                                sta.PV_Restaufwand = 0;
                                sta.PV_Ende = tag;
                                starter.Remove(sta);

                                // Successors freed by this completion start on the same day and
                                // join the running set.
                                starter.AddRange(SetDiscoveredAndStart(NextPOsBreitensuche(pos, tag, projekt.Projektobjekte, verketten), tag));

                                if (starter.Count() > 0)
                                {
                                    heuteGeht = heuteHat / starter.Count();
                                }
                            }
                            else
                            {
                                // Otherwise the object consumes its full share. Successors are
                                // still checked, because chained predecessors in other curves
                                // release on a date rather than on completion.
                                heuteHat -= heuteGeht;
                                sta.PV_Restaufwand -= (double)heuteGeht;

                                starter.AddRange(SetDiscoveredAndStart(NextPOsBreitensuche(pos, tag, projekt.Projektobjekte, verketten), tag));
                            }
                        }
                        if (heuteHat < 0.0000001m)
                        {
                            // Dann ist ein Tag um... wir gehen vor, den nächsten geht heute los!
                            if (starter.Count() > 0)
                            {
                                // The rollover takes the next list entry or, once the list is
                                // empty, the average staff count times the day's hours, unlike the
                                // 1 hour used at the top of the loop.
                                tag = tag.AddDays(1);
                                if (kapsP != null && kapsP.Count() >= 1)
                                    heuteHat = kapsP[0];
                                else
                                    heuteHat = anzahlMAimSchnitt * (decimal)Utils.AnzahlArbeitsstunden(tag);
                                if (kapsP != null && kapsP.Count() > 0)
                                    kapsP.RemoveAt(0);
                            }
                        }
                    }
                }
            }
            // Ablaufplan ist im Prinzip fertig.

            if (pos.Where(c => !c.PV_Discovered).Count() > 0)
            {
                // Any object that never became startable makes the whole plan fail;
                // BeginnEndeInPOsSetzen catches this and shows a message.
                throw new EinplanungNichtMoeglichException();
            }
        }

        /// <summary>
        /// Splits the day's hours by each object's share of remaining effort: with 8 hours and
        /// remainders of 30 and 10, the objects get 6 and 2. A single object, an empty set or a
        /// zero total gets all the hours.
        /// </summary>
        private static double KapaVonPO(Projektobjekt po, List<Projektobjekt> pos, double gesamtkapa)
        {
            if (pos == null || pos.Count() == 0 || pos.Count() == 1)
                return gesamtkapa;

            double gesamtrestaufwand = 0;

            foreach (var laufendes in pos)
            {
                gesamtrestaufwand += laufendes.PV_Restaufwand;
            }
            if (gesamtrestaufwand == 0)
                return gesamtkapa;
            return gesamtkapa * po.PV_Restaufwand / gesamtrestaufwand;
        }

        /// <summary>
        /// Beyond the presence checks, rejects predecessor graphs with cycles and shows the message
        /// Zyklen returns.
        /// </summary>
        private static bool ParameterOK(List<Projektobjekt> pos, DateTime? _beginn, decimal anzahlMAimSchnitt)
        {
            if (pos == null || pos.Count() == 0 || !_beginn.HasValue)
                return false;

            var err = "";
            if (!Zyklen.Zyklenfrei(pos, ref err))
            {
                Melmelix.Logic.Message.Msg(err);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only requires both dates; staff count and effort are accepted as given.
        /// </summary>
        private static bool ParameterOK(DateTime? _beginn, DateTime? _ende, double anzahlMAimSchnitt, double gesamtaufwand)
        {
            if (!_beginn.HasValue || !_ende.HasValue)
                return false;

            return true;
        }

        /// <summary>
        /// Decimal counterpart used by the plan builder; it likewise checks only the dates.
        /// </summary>
        private static bool ParameterOK(DateTime? _beginn, DateTime? _ende, decimal anzahlMAimSchnitt, decimal gesamtaufwand)
        {
            if (!_beginn.HasValue || !_ende.HasValue)
                return false;

            return true;
        }

        /// <summary>
        /// Setzt alle übergebenen Projektobjekte auf entdeckt und ihren Beginn auf den Tag.
        /// </summary>
        private static List<Projektobjekt> SetDiscoveredAndStart(List<Projektobjekt> pos, DateTime tag, bool ist = false)
        {
            foreach (var po in pos)
            {
                po.PV_Beginn = tag;
                po.PV_Discovered = true;
            }
            // Returns the same list, so callers can append the started objects to their running
            // set in one call.
            return pos;
        }

        /// <summary>
        /// Collects the not-yet-started objects of pos that may start on day. It only reads state;
        /// starting them is left to SetDiscoveredAndStart.
        /// </summary>
        private static List<Projektobjekt> NextPOsBreitensuche(List<Projektobjekt> pos, DateTime day, List<Projektobjekt> alleProjektobjekte, bool verkettenInAndereSKurven)
        {
            List<Projektobjekt> alleNeuerKannLosgehenPOs = new List<Projektobjekt>();

            // Von allen noch nicht enteckten Projektobjekte prüfen ob sie von den Vorgängern schon genug bearbeitet
            // sind um selbst loszulegen.
            foreach (var po in pos.Where(c => !c.PV_Discovered).ToList())
            {
                bool poKannLosgehen = true;
                // All direct predecessors must be started and have no remaining effort.
                foreach (var vor in po.Vorgaenger)
                {
                    if (!vor.PV_Discovered || vor.PV_Restaufwand > 0)
                        poKannLosgehen = false;
                }

                // Hier Belegung berücksichtigen!
                if (po.VorgaengerInBTBeiVorarbeiten_ID != null && po.VorgaengerInBTBeiVorarbeiten_ID > 0)
                {
                    // A component predecessor for Vorarbeiten is looked up among all project
                    // objects and must likewise be started and finished. An ID that matches
                    // nothing places no restriction.
                    var vor = alleProjektobjekte.Where(c => c.ID == po.VorgaengerInBTBeiVorarbeiten_ID).FirstOrDefault();
                    if (vor != null)
                    {
                        if (!vor.PV_Discovered || vor.PV_Restaufwand > 0)
                            poKannLosgehen = false;
                    }
                }

                // A predecessor in another curve counts only when chaining is on. It releases the
                // object once its PV_Ende is not after day, so it may end on the same day the
                // object starts.
                if (po.VorgaengerInAnderenSKurven_ID != null && po.VorgaengerInAnderenSKurven_ID > 0 && verkettenInAndereSKurven)
                {
                    var vor = alleProjektobjekte.Where(c => c.ID == po.VorgaengerInAnderenSKurven_ID).FirstOrDefault();
                    if (vor != null && vor.PV_Ende > day)
                        poKannLosgehen = false;
                }

                if (poKannLosgehen)
                {
                    alleNeuerKannLosgehenPOs.Add(po);
                }
            }

            return alleNeuerKannLosgehenPOs;
        }

        /// <summary>
        /// Returns the remaining daily hours of a phase from its first open day on, based on the
        /// effort not yet done.
        /// </summary>
        private static List<decimal> TageskapazitaetenNachSkurveFuerIstAbHeute(Projekt projekt, Projektvorlagetyp.Typen typ, DateTime? geleistetBisErfasst = null)
        {
            var pos = projekt.Projektobjekte.Where(c => c.Typ == typ).ToList();
            // No objects of this type, or no project begin, give an empty list.
            if (pos == null || pos.Count() == 0 || projekt.Beginn == null)
                return new List<decimal>();

            double istStatus = 0;

            // Side effect: resets PV_Restaufwand, PV_Abarbeitungsgrad and PV_AufwandSoll of these
            // objects from recorded progress.
            InitVonIst(pos);

            List<ProjektobjektHT> istHistorie = new List<ProjektobjektHT>();
            using (DBContext db = new DBContext())
            {
                foreach (var po in pos)
                {
                    // istStatus sums the hours already done: planned effort times completion
                    // percentage.
                    istStatus += po.PV_AufwandSoll * po.PV_Abarbeitungsgrad / 100;

                    // ID Sortierung hat gewisse Probleme wenn Datenbank neu geladen wird. Daten können gleichzeitig angelegt werden.
                    var historie = db.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID).OrderBy(c => c.ID).ToList(); 
                    if (historie != null && historie.Count() > 0)
                        istHistorie.AddRange(historie);
                }
            }

            DateTime istErfasstBisDate = new DateTime(1, 1, 1);
            if (istHistorie != null && istHistorie.Count() > 0)
            {
               // The newest GueltigAb across all objects' history marks how far progress is
               // recorded. Without history it stays at the earliest DateTime, which never moves
               // the start.
               istErfasstBisDate = istHistorie.OrderBy(c => c.GueltigAb).Last().GueltigAb;
            }
            // Start für berechnung des Tages ist der Tag nach Beginn der Phase bzw. die letzte ermittelte Kapazität aus der Historie.
            // Am aktuellen Tag selbst aber bekommt man die letzte gültige kapa aus der Vergangenheit, wenn die schon mehr geleistet wurde
            // müssen nach vor geholt werden damit die Phase überhaupt in die Zukunft abgearbeitet wird.
            DateTime tag = DateTime.Today;
            if (tag < projekt.BeginnVonMitVorgaenger(typ))
                tag = projekt.BeginnVonMitVorgaenger(typ);
            // A recorded date on or after the start moves the start to the day after it.
            if (istErfasstBisDate >= tag)
                tag = istErfasstBisDate.AddDays(1);

            // A chained predecessor that ends later pushes the start to its end.
            tag = AuswertenZumVonVorgaenger(projekt, typ, tag);

            int startphase = projekt.LaengeStartphase(typ);
            int tageSeitStartSchonVergangen = tag.Subtract(projekt.BeginnVonMitVorgaenger(typ)).Days;
            int endephase = projekt.LaengeEndephase(typ);

            List<ProjektKapaanpassung> kapaanpassungen = projekt.Kapaanpassungen;
            if (kapaanpassungen != null)
            {
                // Only adjustments for this phase type are passed on.
                kapaanpassungen = kapaanpassungen.Where(c => c.Typ.Typ == typ).ToList();
            }

            if (projekt.Aufwand(typ) - istStatus < 0.005) // 0.5 Minuten reichen nicht. Das muss länger der Rest sein...
            {
                return new List<decimal>();
            }

            List<double> aufwaendeJeBauteil = null;
            // Only Vorarbeiten passes per-component efforts, so the component cut-off applies to
            // that phase alone.
            if (typ == Projektvorlagetyp.Typen.Vorarbeiten)
            {
                aufwaendeJeBauteil = VerlaufProjekt.GetAllAufwaendeJeBauteilVorarbeitenByProjekt(projekt, projekt.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten).ToList());
            }

            // The internal builder derives its own start day from today, the phase begin and
            // geleistetBisErfasst. The offset value is passed multiplied by seven.
            return TageskapazitaetenNachSKurveInternal(projekt.BeginnVonMitVorgaenger(typ),
                    (decimal)projekt.AnzahlMitarbeiter(typ), (decimal)(projekt.Aufwand(typ) - istStatus), kapaanpassungen, startphase,
                    tageSeitStartSchonVergangen, endephase, (decimal)projekt.KapaProjektVolllast(typ), geleistetBisErfasst, 
                    projekt.Aufwand(typ), 
                    aufwaendeJeBauteil, 
                    projekt.VersatzBauteileVorarbeitenValue * 7);
        }

        /// <summary>
        /// Returns the end of a chained predecessor when it is later than the given date, otherwise
        /// the date unchanged. The predecessor is the project object whose Nummer matches the
        /// configured predecessor number; Vorarbeiten is never shifted here. Given the 10th and a
        /// predecessor ending on the 14th, the result is the 14th.
        /// </summary>
        public static DateTime AuswertenZumVonVorgaenger(Projekt projekt, Projektvorlagetyp.Typen typ, DateTime aktuellGefundenesDatum)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Rohbau:
                    if (projekt.RohbauVerketten == true)
                    {
                        var vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerRohbau).FirstOrDefault();
                        if (vorgaenger != null && vorgaenger.PV_Ende > aktuellGefundenesDatum)
                            return vorgaenger.PV_Ende;
                    }
                    break;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    if (projekt.InnenVerketten == true)
                    {
                        var vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerInnen).FirstOrDefault();
                        if (vorgaenger != null && vorgaenger.PV_Ende > aktuellGefundenesDatum)
                            return vorgaenger.PV_Ende;
                    }
                    break;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    if (projekt.AussenVerketten == true)
                    {
                        var vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerAussen).FirstOrDefault();
                        if (vorgaenger != null && vorgaenger.PV_Ende > aktuellGefundenesDatum)
                            return vorgaenger.PV_Ende;
                    }
                    break;
            }

            return aktuellGefundenesDatum;
        }

        /// <summary>
        /// Turns per-component efforts into running totals in place, so the caller's list changes
        /// too: [10, 20, 30] becomes [10, 30, 60].
        /// </summary>
        private static List<double> AnteileNachBauteil(List<double> aufwandeJeBauteil)
        {
            for (int i = 1; i < aufwandeJeBauteil.Count(); i++)
            {
                aufwandeJeBauteil[i] = aufwandeJeBauteil[i] + aufwandeJeBauteil[i - 1];
            }
            return aufwandeJeBauteil;
        }

        /// <summary>
        /// Builds daily hours in three parts: the rest of the start ramp, full load until the
        /// remainder fits the end ramp, and the end ramp scaled to the remainder. Each part stops
        /// as soon as the remaining effort reaches 0, so the list can exceed restaufwand by less
        /// than the last day's hours.
        /// </summary>
        private static List<decimal> TageskapazitaetenNachSKurveInternal(DateTime? _beginnDerPhase, decimal anzahlMitarbeiterImSchnitt, decimal restaufwand, List<ProjektKapaanpassung> kapaanpassungen, int startphase, int bisherigeDauerStartphase,
            int endephase, decimal kapaProjektVolllast, DateTime? istErfasstBis, double gesamtaufwand = 0.0, List<double> aufwaendeJeBauteil = null, int pauseZwischenBauteilen = 0)
        {
            var kapasprojekt = new List<decimal>();

            if (!_beginnDerPhase.HasValue)
                return kapasprojekt;

            // Erst mal alle Startphase.
            var kapaStart = KapazitaetenStartphase(_beginnDerPhase.Value, startphase, anzahlMitarbeiterImSchnitt, kapaanpassungen);

            // Eventuelle Startphasen Vergangenheit bereinigen.
            var curDay = DateTime.Today;
            // curDay tracks the calendar day of each entry: today, the phase begin if that is
            // later, or the day after the recorded progress date if that is later still.
            if (curDay < _beginnDerPhase.Value)
                curDay = _beginnDerPhase.Value;

            if (istErfasstBis != null && istErfasstBis >= curDay)
                curDay = istErfasstBis.Value.AddDays(1);

            // Start-ramp entries come first; days before today were already dropped by
            // KapazitaetenStartphase.
            foreach (var kapaTag in kapaStart)
            {
                restaufwand -= kapaTag;
                kapasprojekt.Add(kapaTag);

                curDay = curDay.AddDays(1);
                if (restaufwand <= 0)
                    return kapasprojekt;
            }

            // Wenn wir raus gefallen sind, haben wir eine leere Phase "Verlängerung Projektverlauf, weiter mit Vollast".
            // -> Beachtet aufeinander folgende Bauteile.

            if (aufwaendeJeBauteil != null && aufwaendeJeBauteil.Count() > 0)
            {
                // Drops the running totals the done effort has already passed: with totals [10,
                // 30, 60] and 25 hours done, 10 is removed and [30, 60] remain.
                aufwaendeJeBauteil = AnteileNachBauteil(aufwaendeJeBauteil);

                var erledigterAufwand = gesamtaufwand - (double)restaufwand;

                while (aufwaendeJeBauteil[0] < erledigterAufwand)
                {
                    aufwaendeJeBauteil.RemoveAt(0);
                    if (aufwaendeJeBauteil.Count() <= 0)
                        break;
                }
            }


            // Full load continues until the remaining effort fits into the ramp-down. A capacity
            // adjustment that covers the day replaces the full-load value. A zero or negative full
            // load would never reduce the remaining effort, so it falls back to 1.
            if (kapaProjektVolllast < 0.001m)
                kapaProjektVolllast = 1;
            // The check is repeated each day from curDay, so adjustments falling inside the coming
            // end ramp are taken into account.
            while (!EndephaseErreicht(curDay, restaufwand, endephase, anzahlMitarbeiterImSchnitt, kapaanpassungen))
            {
                var kapaVollast = kapaProjektVolllast * (decimal)Utils.AnzahlArbeitsstunden(curDay);

                var kapa = kapaanpassungen.Where(c => c.Beginn <= curDay && c.Ende >= curDay).FirstOrDefault();
                if (kapa != null)
                    kapaVollast = (decimal)kapa.Kapazitaet * (decimal)Utils.AnzahlArbeitsstunden(curDay);

                restaufwand -= kapaVollast;
                kapasprojekt.Add(kapaVollast);

                curDay = curDay.AddDays(1);
                if (restaufwand <= 0)
                    return kapasprojekt;
            }

            // The end ramp starts on curDay. Its values already sum to the remainder within
            // tolerance, so the loop normally ends on the last ramp day.
            foreach (var kapaTag in KapazitaetenEndephase(curDay, restaufwand, endephase, anzahlMitarbeiterImSchnitt, kapaanpassungen))
            {
                restaufwand -= kapaTag;
                kapasprojekt.Add(kapaTag);

                curDay = curDay.AddDays(1);
                if (restaufwand <= 0)
                    return kapasprojekt;
            }

            return kapasprojekt;
        }

        /// <summary>
        /// Builds the falling ramp: day i gets staff/endephase × (endephase + 1 − i) × hours, or
        /// the adjusted staff count × hours when an adjustment covers the day. With 6 staff, 3 days
        /// and 8 hours, this gives 48, 32, 16.
        /// </summary>
        private static List<decimal> KapazitaetenEndephase(DateTime beginn, decimal restaufwand, int endephase, decimal anzahlMitarbeiterImSchnitt, List<ProjektKapaanpassung> kapaanpassungen)
        {
            var kapasEnde = new List<decimal>();

            decimal sum = 0;
            for (int i = 1; i <= endephase; i++)
            {
                var kapa = kapaanpassungen.Where(c => c.Beginn <= beginn.AddDays(i - 1) && c.Ende >= beginn.AddDays(i - 1)).FirstOrDefault();
                if (kapa != null)
                {
                    sum += (decimal)kapa.Kapazitaet * (decimal)Utils.AnzahlArbeitsstunden(beginn.AddDays(i - 1));
                    kapasEnde.Add((decimal)kapa.Kapazitaet * (decimal)Utils.AnzahlArbeitsstunden(beginn.AddDays(i - 1)));
                    continue;
                }

                var tageskapa = (decimal)Utils.AnzahlArbeitsstunden(beginn.AddDays(i - 1));
                sum += anzahlMitarbeiterImSchnitt / endephase * (endephase + 1 - i) * tageskapa;
                kapasEnde.Add(anzahlMitarbeiterImSchnitt / endephase * (endephase + 1 - i) * tageskapa);
            }

            // When the ramp holds more than the remainder, every day is scaled by remainder/sum:
            // 96 ramp hours against 48 remaining give a factor of 2 and days of 24, 16, 8. Callers
            // reach this only after EndephaseErreicht, so the unscaled branch means sum and
            // remainder match within tolerance.
            if (sum > restaufwand + 0.005m)
            {
                var faktor = sum / restaufwand;
                var kapasEndeNeu = new List<decimal>();
                foreach (var kapaTag in kapasEnde)
                {
                    kapasEndeNeu.Add(kapaTag / faktor);
                }
                return kapasEndeNeu;
            }
            else
            {
                return kapasEnde;
            }
        }

        /// <summary>
        /// True once the hours the end ramp would give from tag on cover the remainder, within
        /// 0.0001. With a 96-hour ramp, 90 remaining hours switch to the ramp, which
        /// KapazitaetenEndephase then scales to 90. With endephase 0, it is true only when the
        /// remainder is at most 0.0001.
        /// </summary>
        private static bool EndephaseErreicht(DateTime tag, decimal restaufwand, int endephase, decimal anzahlMitarbeiterImSchnitt, List<ProjektKapaanpassung> kapaanpassungen)
        {
            decimal howMuchEndephaseLeft = 0;
            for (int i = 1; i <= endephase; i++)
            {
                var kapa = kapaanpassungen.Where(c => c.Beginn <= tag.AddDays(i - 1) && c.Ende >= tag.AddDays(i - 1)).FirstOrDefault();
                if (kapa != null)
                {
                    howMuchEndephaseLeft += (decimal)kapa.Kapazitaet * (decimal)Utils.AnzahlArbeitsstunden(tag.AddDays(i - 1));
                }
                else
                {
                    try
                    {
                        howMuchEndephaseLeft += anzahlMitarbeiterImSchnitt / endephase * (endephase + 1 - i) * (decimal)Utils.AnzahlArbeitsstunden(tag.AddDays(i - 1));
                    }
                    catch (Exception ex1)
                    {
                        throw ex1;
                    }
                }
            }

            if (howMuchEndephaseLeft + 0.0001m >= restaufwand)
                return true;

            return false;
        }

        /// <summary>
        /// Computes the full start ramp from the phase begin, then drops one entry for each day
        /// between the begin and today, so today's entry is kept. A phase begun three days ago with
        /// a five-day ramp keeps its fourth and fifth entries.
        /// </summary>
        private static List<decimal> KapazitaetenStartphase(DateTime beginnPhase, int dauerStartphase, decimal anzahlMitarbeiterImSchnitt, List<ProjektKapaanpassung> kapaanpassungen)
        {
            var kapasStart = KapazitaetenStartphaseInternal(beginnPhase, dauerStartphase, anzahlMitarbeiterImSchnitt, kapaanpassungen);

            // Exakt alle Tätigkeiten für heute die heute schon erledigt sind von der Kapa ziehen.
            DateTime tag = DateTime.Today;
            int tage = tag.Subtract(beginnPhase).Days;
            if (tage > 0)
            {
                // Für die Startphase setzen wir immer den gesamten Tag an, deshalb müssen auch nur die vergangenen
                // Tage abgezogen werden.
                for (int i = 0; i < tage; i++)
                {
                    if (kapasStart.Count() > 0)
                        kapasStart.RemoveAt(0);
                }
            }
            return kapasStart;
        }

        /// <summary>
        /// Builds the rising ramp: day i gets staff/startphase × (i + 1) × that day's hours, or the
        /// adjusted staff count × hours when an adjustment covers the day. With 6 staff, 3 days and
        /// 8 hours, this gives 16, 32, 48.
        /// </summary>
        private static List<decimal> KapazitaetenStartphaseInternal(DateTime beginn, int startphase, decimal anzahlMitarbeiterImSchnitt, List<ProjektKapaanpassung> kapaanpassungen)
        {
            var kapasStart = new List<decimal>();
            decimal sum = 0;
            for (int i = 0; i < startphase; i++)
            {
                var kapa = kapaanpassungen.Where(c => c.Beginn <= beginn.AddDays(i) && c.Ende >= beginn.AddDays(i)).FirstOrDefault();
                if (kapa != null)
                {
                    sum = (decimal)kapa.Kapazitaet * (decimal)Utils.AnzahlArbeitsstunden(beginn.AddDays(i));
                    kapasStart.Add((decimal)kapa.Kapazitaet * (decimal)Utils.AnzahlArbeitsstunden(beginn.AddDays(i)));
                    continue;
                }
                var tageskapa = (decimal)Utils.AnzahlArbeitsstunden(beginn.AddDays(i));
                sum += anzahlMitarbeiterImSchnitt / startphase * (i + 1) * tageskapa;
                kapasStart.Add(anzahlMitarbeiterImSchnitt / startphase * (i + 1) * tageskapa);
            }
            return kapasStart;
        }
    }
}
