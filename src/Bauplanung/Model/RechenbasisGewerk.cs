using Melmelix.Model;
using Bauplanung.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;

namespace Bauplanung.Model
{
    /// <summary>
    /// Trade-specific calculation basis that decides how the progress percentage is derived.
    /// </summary>
    [Table("RechenbasisGewerk")]
    public class RechenbasisGewerk : ModelBase
    {
        public RechenbasisEnum RechenbasisEnum { get; set; }
        public string Bezeichnung { get; set; }

        /// <summary>
        /// Returns progress from 0 to 100 with one decimal place. The date cases interpolate
        /// linearly between start and end; with no key date, today is used.
        /// </summary>
        public decimal Abarbeitungsgrad(GewerkMitKosten model, Projekt projekt, DBContext context, DateTime? stichtag = null)
        {
            DateTime beginn;
            var jetzt = DateTime.Today;
            if (stichtag != null)
                jetzt = stichtag.GetValueOrDefault();

            switch (RechenbasisEnum)
            {
                // Aktuell nur die Abarbeitung der Vorarbeiten
                case RechenbasisEnum.AnfangEndeRohbau_F0:
                    
                    // Beginnen, wenn in der Vorarbeiten das erste Projektobjekt erfasst wurde
                    beginn = projekt.BeginnVon(Projektvorlagetyp.Typen.Vorarbeiten);

                    // The first daily report of the project overrides the start of the preliminary
                    // works.
                    var ersterTB = context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID).OrderBy(c => c.Datum).FirstOrDefault();
                    if (ersterTB != null) beginn = ersterTB.Datum;

                    if (beginn > jetzt) return 0;

                    // Endet wenn das Enderohbau zum Stichtag erreicht ist
                    // Wenn nicht vorhanden auf Ende setzen
                    if (projekt.EndeRohbauAngepasst == null || projekt.EndeRohbauAngepasst <= beginn) return 100;

                    // E.g. 30 days elapsed of a 60-day span gives 50.0. A past end date is capped
                    // at 100; an end on or before the start counts as done.
                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn).TotalDays / projekt.EndeRohbauAngepasst.Value.Subtract(beginn).TotalDays),1));
                case RechenbasisEnum.NurRohbau_F1:
                    // Der erste Tagesbericht mit Objekt aus der Rohbauphase
                    DateTime? beginn1 = projekt.BeginnRohbau;
                    // The earliest Rohbau item linked to a daily report sets the start, otherwise
                    // the planned start of Rohbau is used.
                    var erstesRohbauobjekt1 = context.Projektobjekte.Include(nameof(Tagesbericht)).Where(c => c.Tagesbericht != null && c.Tagesbericht.Projekt.ID == projekt.ID && c.Typ == Projektvorlagetyp.Typen.Rohbau).OrderBy(c => c.Tagesbericht.Datum).FirstOrDefault();
                    if (erstesRohbauobjekt1 != null) beginn1 = erstesRohbauobjekt1.Tagesbericht.Datum;
                    // beginn passt nicht als S-Kurven-Angrenzendes Element
                    if (beginn1 != null && beginn1 > jetzt) return 0;

                    // A missing start or end, or an end on or before the start, counts as fully done.
                    if (beginn1 == null || projekt.EndeRohbauAngepasst == null || projekt.EndeRohbauAngepasst <= beginn1) return 100;
                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn1.Value).TotalDays / projekt.EndeRohbauAngepasst.Value.Subtract(beginn1.Value).TotalDays), 1));
                case RechenbasisEnum.RohbauBisEndeInnenAusbau_F2:
                    // Der erste Tagesbericht mit Objekt aus der Rohbauphase
                    DateTime? beginn2 = projekt.BeginnRohbau;
                    var erstesRohbauobjekt2 = context.Projektobjekte.Include(nameof(Tagesbericht)).Where(c => c.Tagesbericht != null && c.Tagesbericht.Projekt.ID == projekt.ID && c.Typ == Projektvorlagetyp.Typen.Rohbau).OrderBy(c => c.Tagesbericht.Datum).FirstOrDefault();
                    if (erstesRohbauobjekt2 != null) beginn2 = erstesRohbauobjekt2.Tagesbericht.Datum;
                    // beginn passt nicht als S-Kurven-Angrenzendes Element
                    if (beginn2 != null && beginn2 > jetzt) return 0;
                    if (beginn2 == null || projekt.EndeInnenausbauAngepasst == null || projekt.EndeInnenausbauAngepasst <= beginn2) return 100;
                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn2.Value).TotalDays / projekt.EndeInnenausbauAngepasst.Value.Subtract(beginn2.Value).TotalDays), 1));
                case RechenbasisEnum.Gesamtprojekt_F3:
                    // Beginnen, wenn in der Vorarbeiten das erste Projektobjekt erfasst wurde
                    beginn = projekt.BeginnVon(Projektvorlagetyp.Typen.Vorarbeiten);

                    var ersterTB2 = context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID).OrderBy(c => c.Datum).FirstOrDefault();
                    if (ersterTB2 != null) beginn = ersterTB2.Datum;

                    if (beginn > jetzt) return 0;

                    // Endet mit dem Ende des Projekts
                    // Wenn nicht vorhanden auf Ende setzen
                    if (projekt.Beginn == null || projekt.Ende == null || projekt.Ende <= beginn) return 100;

                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn).TotalDays / projekt.Ende.Value.Subtract(beginn).TotalDays), 1));

                default:
                    // Wenn nichts im Gewerk selbst abgegilcht wird, gilt der Wert aus dem Projekt
                    if (model.SollstundenAusProjekt == 0)
                        return 100;

                    // Without a key date, the day after today is passed; with a key date, the date
                    // itself is passed.
                    if (!projekt.ErfassungMitTagesbericht)
                        if (stichtag == null)
                            return Logic.StandByDatum.AbarbeitungOhneTagesbericht(jetzt.AddDays(1), model.Gewerk, projekt);
                        else
                            return Logic.StandByDatum.AbarbeitungOhneTagesbericht(jetzt, model.Gewerk, projekt);
                    // Share of hours worked against the target hours from the project; e.g. 120 of
                    // 400 gives 30.0.
                    return Math.Round(model.SollstundenAusProjektGeleistet / model.SollstundenAusProjekt * 100, 1);
            }
        }

        /// <summary>
        /// Same calculation as Abarbeitungsgrad, except that the default case uses the hours for
        /// external work.
        /// </summary>
        public decimal AbarbeitungsgradFremdleistungen(GewerkMitKosten model, Projekt projekt, DBContext context, DateTime? stichtag = null)
        {
            DateTime beginn;
            var jetzt = DateTime.Today;
            if (stichtag != null)
                jetzt = stichtag.GetValueOrDefault();

            switch (RechenbasisEnum)
            {
                // Aktuell nur die Abarbeitung der Vorarbeiten
                case RechenbasisEnum.AnfangEndeRohbau_F0:

                    // Beginnen, wenn in der Vorarbeiten das erste Projektobjekt erfasst wurde
                    beginn = projekt.BeginnVon(Projektvorlagetyp.Typen.Vorarbeiten);

                    var ersterTB = context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID).OrderBy(c => c.Datum).FirstOrDefault();
                    if (ersterTB != null) beginn = ersterTB.Datum;

                    if (beginn > jetzt) return 0;

                    // Endet wenn das Enderohbau zum Stichtag erreicht ist
                    // Wenn nicht vorhanden auf Ende setzen
                    if (projekt.EndeRohbauAngepasst == null || projekt.EndeRohbauAngepasst <= beginn) return 100;

                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn).TotalDays / projekt.EndeRohbauAngepasst.Value.Subtract(beginn).TotalDays), 1));
                case RechenbasisEnum.NurRohbau_F1:
                    // Der erste Tagesbericht mit Objekt aus der Rohbauphase
                    DateTime? beginn1 = projekt.BeginnRohbau;
                    var erstesRohbauobjekt1 = context.Projektobjekte.Include(nameof(Tagesbericht)).Where(c => c.Tagesbericht != null && c.Tagesbericht.Projekt.ID == projekt.ID && c.Typ == Projektvorlagetyp.Typen.Rohbau).OrderBy(c => c.Tagesbericht.Datum).FirstOrDefault();
                    if (erstesRohbauobjekt1 != null) beginn1 = erstesRohbauobjekt1.Tagesbericht.Datum;
                    // beginn passt nicht als S-Kurven-Angrenzendes Element
                    if (beginn1 != null && beginn1 > jetzt) return 0;

                    if (beginn1 == null || projekt.EndeRohbauAngepasst == null || projekt.EndeRohbauAngepasst <= beginn1) return 100;
                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn1.Value).TotalDays / projekt.EndeRohbauAngepasst.Value.Subtract(beginn1.Value).TotalDays), 1));
                case RechenbasisEnum.RohbauBisEndeInnenAusbau_F2:
                    // Der erste Tagesbericht mit Objekt aus der Rohbauphase
                    DateTime? beginn2 = projekt.BeginnRohbau;
                    var erstesRohbauobjekt2 = context.Projektobjekte.Include(nameof(Tagesbericht)).Where(c => c.Tagesbericht != null && c.Tagesbericht.Projekt.ID == projekt.ID && c.Typ == Projektvorlagetyp.Typen.Rohbau).OrderBy(c => c.Tagesbericht.Datum).FirstOrDefault();
                    if (erstesRohbauobjekt2 != null) beginn2 = erstesRohbauobjekt2.Tagesbericht.Datum;
                    // beginn passt nicht als S-Kurven-Angrenzendes Element
                    if (beginn2 != null && beginn2 > jetzt) return 0;
                    if (beginn2 == null || projekt.EndeInnenausbauAngepasst == null || projekt.EndeInnenausbauAngepasst <= beginn2) return 100;
                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn2.Value).TotalDays / projekt.EndeInnenausbauAngepasst.Value.Subtract(beginn2.Value).TotalDays), 1));
                case RechenbasisEnum.Gesamtprojekt_F3:
                    // Beginnen, wenn in der Vorarbeiten das erste Projektobjekt erfasst wurde
                    beginn = projekt.BeginnVon(Projektvorlagetyp.Typen.Vorarbeiten);

                    var ersterTB2 = context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID).OrderBy(c => c.Datum).FirstOrDefault();
                    if (ersterTB2 != null) beginn = ersterTB2.Datum;

                    if (beginn > jetzt) return 0;

                    // Endet mit dem Ende des Projekts
                    // Wenn nicht vorhanden auf Ende setzen
                    if (projekt.Beginn == null || projekt.Ende == null || projekt.Ende <= beginn) return 100;

                    return Math.Min(100, Math.Round(100 * (decimal)(jetzt.Subtract(beginn).TotalDays / projekt.Ende.Value.Subtract(beginn).TotalDays), 1));

                default:
                    // Wenn nichts im Gewerk selbst abgegilcht wird, gilt der Wert aus dem Projekt
                    if (model.SollstundenFremdleistungenAusProjekt == 0)
                        return 100;
                    // Nur abgrebeitete Stunden zählen
                    if (!projekt.ErfassungMitTagesbericht)
                        if (stichtag == null)
                            return Logic.StandByDatumFremdleistungen.AbarbeitungOhneTagesbericht(jetzt.AddDays(1), model.Gewerk, projekt);
                        else
                            return Logic.StandByDatumFremdleistungen.AbarbeitungOhneTagesbericht(jetzt, model.Gewerk, projekt);
                    // External-work hours worked against the external-work target; a target of 0
                    // returns 100 earlier.
                    return Math.Round(model.SollstundenFremdleistungenAusProjektGeleistet / model.SollstundenFremdleistungenAusProjekt * 100, 1);
            }
        }
    }
}
