/*
 * Bridges a Projekt's Projektobjekt entities and the editable ProjektobjektVM rows shown for them.
 * FromProjektobjekte stores the loaded entities and builds the row list sorted by Sortiernummer,
 * turning each object's predecessors into a comma-separated number text. ToProjekt runs the other
 * way against a DBContext: it creates or updates one entity per row, renumbers the sort order,
 * rebuilds predecessor and successor links from the number texts and recomputes the project's
 * per-type AufwandSoll totals, writing a history record for changed rows before overwriting them.
 * The Gesamt region holds totals this class never computes itself and derives progress and
 * effectiveness texts from them.
 */
using Bauplanung.Model;
using Melmelix.Logic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bauplanung.ViewModel
{
    class ProjektVM
    {
        /// <summary>
        /// Must be set before ProjektobjekteToVM or ToProjekt run: both dereference it, and
        /// ToProjekt writes the per-type totals into it.
        /// </summary>
        public Projekt Projekt { get; set; }

        /// <summary>
        /// Entities passed to FromProjektobjekte; ToProjekt clears and re-derives successor links
        /// only on objects in this list, not on rows added since loading.
        /// </summary>
        public List<Projektobjekt> Projektobjekte { get; set; }

        public List<Taetigkeit> Taetigkeiten { get; set; }

        /// <summary>
        /// Rows in display order; ToProjekt processes them in this order, so each row's position
        /// becomes its new Sortiernummer.
        /// </summary>
        public List<ProjektobjektVM> ProjektobjekteVM { get; set; }

        /// <summary>
        /// Handed by reference to every row built in ProjektobjekteToVM; set it before calling
        /// FromProjektobjekte or the rows get null.
        /// </summary>
        public List<Projektvorlagetyp> Typen { get; set; }  

        #region Gesamt

        /// <summary>
        ///  Abarbeitungsgrad in Prozent 
        /// </summary>
        public string VorarbeitenAbarbeitungsgrad
        {
            get
            {
                // Soll below 0.01 yields an empty text instead of dividing by zero or nearly zero.
                // Example: Soll 200, Rest 50 gives (200 - 50) / 200 * 100 = 75, shown as "75".
                if (VorarbeitenGesamtsoll < 0.01) return "";
                return ((VorarbeitenGesamtsoll - VorarbeitenGesamtRest) / VorarbeitenGesamtsoll * 100.0).ToString("N0");
            }
            // The setter discards the value, so bindings that write back change nothing; the text
            // always follows the two totals.
            set { ;}
        }
        /// <summary>
        /// Rohraufwand-Soll bezogen auf alle Posten
        /// </summary>
        public double VorarbeitenGesamtsoll { get; set; }

        /// <summary>
        /// Rohraufwand-Rest bezogen auf alle Posten
        /// </summary>
        public double VorarbeitenGesamtRest { get; set; }

        /// <summary>
        /// Eigenleistung-Soll bezogen auf alle Posten
        /// </summary>
        public double VorarbeitenEigensoll { get; set; }
        /// <summary>
        /// Eigenleistung-Rest bezogen auf alle Posten
        /// </summary>
        public double VorarbeitenEigensollRest { get; set; }
        /// <summary>
        /// Eigenleistung-Geleistet bezogen auf alle Posten
        /// </summary>
        public double VorarbeitenEigensollGeleistet { get; set; }
        /// <summary>
        /// Effektivität bezogen auf alle Posten
        /// </summary>
        public string VorarbeitenEffektivitaet
        {
            get
            {
                // Ratio of performed target effort to actual effort with two decimals in the
                // current culture: Geleistet 120 and Ist 100 give 1.20 ("1,20" under a German
                // culture). Ist below 0.01 gives an empty text.
                if (VorarbeitenEigenaufwandIst < 0.01) return "";
                return (VorarbeitenEigensollGeleistet / VorarbeitenEigenaufwandIst).ToString("N2");
            }
            set { ;}
        }
        /// <summary>
        /// Eigenleistung-Aufwand bezogen auf alle Posten
        /// </summary>
        public double VorarbeitenEigenaufwandIst { get; set; }

        /// <summary>
        ///  Abarbeitungsgrad in Prozent 
        /// </summary>
        public string RohbauAbarbeitungsgrad
        {
            get
            {
                // Same progress formula as for Vorarbeiten, applied to the Rohbau totals.
                if (RohbauGesamtsoll < 0.01) return "";
                return ((RohbauGesamtsoll - RohbauGesamtRest) / RohbauGesamtsoll * 100.0).ToString("N0");
            }
            set { ;}
        }
        /// <summary>
        /// Rohraufwand-Soll bezogen auf alle Posten
        /// </summary>
        public double RohbauGesamtsoll { get; set; }

        /// <summary>
        /// Rohraufwand-Rest bezogen auf alle Posten
        /// </summary>
        public double RohbauGesamtRest { get; set; }

        /// <summary>
        /// Eigenleistung-Soll bezogen auf alle Posten
        /// </summary>
        public double RohbauEigensoll { get; set; }
        /// <summary>
        /// Eigenleistung-Rest bezogen auf alle Posten
        /// </summary>
        public double RohbauEigensollRest { get; set; }
        /// <summary>
        /// Eigenleistung-Geleistet bezogen auf alle Posten
        /// </summary>
        public double RohbauEigensollGeleistet { get; set; }
        /// <summary>
        /// Effektivität bezogen auf alle Posten
        /// </summary>
        public string RohbauEffektivitaet
        {
            get
            {
                // Same effectiveness ratio as for Vorarbeiten, applied to the Rohbau totals.
                if (RohbauEigenaufwandIst < 0.01) return "";
                return (RohbauEigensollGeleistet / RohbauEigenaufwandIst).ToString("N2");
            }
            set { ;}
        }
        /// <summary>
        /// Eigenleistung-Aufwand bezogen auf alle Posten
        /// </summary>
        public double RohbauEigenaufwandIst { get; set; }

        /// <summary>
        ///  Abarbeitungsgrad in Prozent 
        /// </summary>
        public string InnenAbarbeitungsgrad
        {
            get
            {
                // Same progress formula as for Vorarbeiten, applied to the Innen totals.
                if (InnenGesamtsoll < 0.01) return "";
                return ((InnenGesamtsoll - InnenGesamtRest) / InnenGesamtsoll * 100.0).ToString("N0");
            }
            set { ;}
        }
        /// <summary>
        /// Rohraufwand-Soll bezogen auf alle Posten
        /// </summary>
        public double InnenGesamtsoll { get; set; }

        /// <summary>
        /// Rohraufwand-Rest bezogen auf alle Posten
        /// </summary>
        public double InnenGesamtRest { get; set; }

        /// <summary>
        /// Eigenleistung-Soll bezogen auf alle Posten
        /// </summary>
        public double InnenEigensoll { get; set; }
        /// <summary>
        /// Eigenleistung-Rest bezogen auf alle Posten
        /// </summary>
        public double InnenEigensollRest { get; set; }
        /// <summary>
        /// Eigenleistung-Geleistet bezogen auf alle Posten
        /// </summary>
        public double InnenEigensollGeleistet { get; set; }
        /// <summary>
        /// Effektivität bezogen auf alle Posten
        /// </summary>
        public string InnenEffektivitaet
        {
            get
            {
                // Same effectiveness ratio as for Vorarbeiten, applied to the Innen totals.
                if (InnenEigenaufwandIst < 0.01) return "";
                return (InnenEigensollGeleistet / InnenEigenaufwandIst).ToString("N2");
            }
            set { ;}
        }
        /// <summary>
        /// Eigenleistung-Aufwand bezogen auf alle Posten
        /// </summary>
        public double InnenEigenaufwandIst { get; set; }

        /// <summary>
        ///  Abarbeitungsgrad in Prozent 
        /// </summary>
        public string AussenAbarbeitungsgrad
        {
            get
            {
                // Same progress formula as for Vorarbeiten, applied to the Aussen totals.
                if (AussenGesamtsoll < 0.01) return "";
                return ((AussenGesamtsoll - AussenGesamtRest) / AussenGesamtsoll * 100.0).ToString("N0");
            }
            set { ;}
        }
        /// <summary>
        /// Rohraufwand-Soll bezogen auf alle Posten
        /// </summary>
        public double AussenGesamtsoll { get; set; }

        /// <summary>
        /// Rohraufwand-Rest bezogen auf alle Posten
        /// </summary>
        public double AussenGesamtRest { get; set; }

        /// <summary>
        /// Eigenleistung-Soll bezogen auf alle Posten
        /// </summary>
        public double AussenEigensoll { get; set; }
        /// <summary>
        /// Eigenleistung-Rest bezogen auf alle Posten
        /// </summary>
        public double AussenEigensollRest { get; set; }
        /// <summary>
        /// Eigenleistung-Geleistet bezogen auf alle Posten
        /// </summary>
        public double AussenEigensollGeleistet { get; set; }
        /// <summary>
        /// Effektivität bezogen auf alle Posten
        /// </summary>
        public string AussenEffektivitaet
        {
            get
            {
                // Same effectiveness ratio as for Vorarbeiten, applied to the Aussen totals.
                if (AussenEigenaufwandIst < 0.01) return "";
                return (AussenEigensollGeleistet / AussenEigenaufwandIst).ToString("N2");
            }
            set { ;}
        }
        /// <summary>
        /// Eigenleistung-Aufwand bezogen auf alle Posten
        /// </summary>
        public double AussenEigenaufwandIst { get; set; }

        #endregion

        /// <summary>
        /// Entry point for loading: keeps the list as the reference for ToProjekt and builds the
        /// rows right away.
        /// </summary>
        public void FromProjektobjekte(List<Projektobjekt> projektobjekte)
        {
            Projektobjekte = projektobjekte;
            ProjektobjekteToVM();
        }
        public void ProjektobjekteToVM()
        {
            // Always replaced with a new list, so a null Projektobjekte yields an empty row list
            // rather than keeping old rows.
            ProjektobjekteVM = new List<ProjektobjektVM>();
            if (Projektobjekte != null)
            {
                foreach (Projektobjekt po in Projektobjekte)
                {
                    // Objects without a sort number fall back to their Nummer, e.g. Nummer 12 gets
                    // Sortiernummer 12; this is written to the entity itself, not only to the row.
                    if (po.Sortiernummer == 0)
                    {
                        po.Sortiernummer = (int)po.Nummer;
                    }
                }
                // Rows are built in Sortiernummer order, which ToProjekt later turns into 1, 2, 3
                // and so on by row position.
                foreach (Projektobjekt po in Projektobjekte.OrderBy(c => c.Sortiernummer))
                {

                    ProjektobjektVM newPoVM = po.CopyFlat<Projektobjekt, ProjektobjektVM>();
                    newPoVM.Typen = Typen;
                    newPoVM.Original = po;
                    if (po.Vorgaenger != null && po.Vorgaenger.Count() > 0)
                    {
                        foreach (var pr in po.Vorgaenger)
                        {
                            // Predecessors become text with a trailing separator, e.g.
                            // predecessors 3 and 5 give "3, 5, "; ToProjekt parses this format
                            // back.
                            newPoVM.VorgaengerNummern = newPoVM.VorgaengerNummern + pr.Nummer.ToString() + ", ";
                        }
                    }
                    ProjektobjekteVM.Add(newPoVM);
                    // Any object with progress marks the project as started; the flag is only set
                    // here, never cleared.
                    if (po.Abarbeitungsgrad > 0) Projekt.LeistungserfassungBegonnen = true;
                }
            }
        }
        /// <summary>
        /// Writes the rows into tracked entities but does not call SaveChanges; the caller saves
        /// after a true result. Unknown or unparsable predecessor numbers are only reported by
        /// message, and the method still returns true.
        /// </summary>
        public bool ToProjekt(DBContext context)
        {
            // Keyed by Nummer; predecessor lookups below rely on this map. A Nummer that appears
            // twice stops the save before anything is changed.
            if (!ProjektobjektVM.NummernEindeutig(ProjektobjekteVM))
                return false;
            // Maps each row's Nummer to its entity, new or existing, so predecessor texts can
            // point to rows that are not yet in the database.
            Dictionary<long, Projektobjekt> objektNachNummer = new Dictionary<long, Projektobjekt>();
            double summeSoll = 0;
            // 1-based position counter; every row gets its position as Sortiernummer, so gaps and
            // old values are overwritten.
            int sortier = 1;
            foreach (var line in ProjektobjekteVM)
            {
                // ID 0 marks a row never saved; it becomes a new entity attached to Projekt.
                if (line.ID == 0)
                {
                    Projektobjekt newPo = new Projektobjekt
                    {
                        Nummer = line.Nummer,
                        Bezeichnung = line.Bezeichnung,
                        ProzentGesamtaufwand = line.ProzentGesamtaufwand,
                        Projekt = Projekt,
                        Abarbeitungsgrad = line.Abarbeitungsgrad,
                        AufwandIst = line.AufwandIst,
                        AufwandSoll = line.AufwandSoll,
                        Bauteil = line.Bauteil,
                        Beginn = line.Beginn,
                        Ende = line.Ende,
                        Stockwerk = line.Stockwerk,
                        Sortiernummer = sortier,
                        Typ = line.Typ,
                        EigenSoll = line.EigenSoll,
                        EigenSollRest = line.EigenSollRest
                    };
                    // A save refused by the cycle check has already added this row once; that
                    // copy is taken out again, so saving again adds the row only once.
                    if (line.Original != null) context.Projektobjekte.Remove(line.Original);
                    // From here on the row refers to the entity created in this call.
                    line.Original = newPo;
                    context.Projektobjekte.Add(newPo);
                    objektNachNummer.Add(line.Nummer, newPo);
                }
                else
                {
                    // Existing rows are fetched by ID from the context and updated in place.
                    Projektobjekt po = context.Projektobjekte.Where(c => c.ID == line.ID).FirstOrDefault();
                    // History must run before the assignments below, because it compares the
                    // stored values with the row to decide whether anything changed.
                    History(po, line, context);
                    po.Bezeichnung = line.Bezeichnung;
                    po.ProzentGesamtaufwand = line.ProzentGesamtaufwand;
                    po.Nummer = line.Nummer;
                    po.Abarbeitungsgrad = line.Abarbeitungsgrad;
                    po.AufwandIst = line.AufwandIst;
                    po.AufwandSoll = line.AufwandSoll;
                    po.Bauteil = line.Bauteil;
                    po.Beginn = line.Beginn;
                    po.Ende = line.Ende;
                    po.Stockwerk = line.Stockwerk;
                    // ChangedDate is set on updated objects only, to today's date without time.
                    po.ChangedDate = DateTime.Today;
                    po.Sortiernummer = sortier;
                    po.Typ = line.Typ;
                    po.EigenSoll = line.EigenSoll;
                    po.EigenSollRest = line.EigenSollRest;
                    // Keyed by the new Nummer, which equals line.Nummer after the assignment
                    // above.
                    objektNachNummer.Add(po.Nummer, po);
                }
                summeSoll += line.AufwandSoll;
                sortier++;
            }
            // Successor lists are cleared first so links removed from the predecessor texts
            // disappear; they are refilled from the Vorgaenger lists below.
            foreach (var po in Projektobjekte)
            {
                if (po.Nachfolger != null) po.Nachfolger.Clear();
            }
            foreach (var zeile in ProjektobjekteVM)
            {
                // This lookup cannot miss: every row was added to the map in the first loop.
                Projektobjekt po = objektNachNummer[zeile.Nummer];
                if (po.Vorgaenger == null) po.Vorgaenger = new List<Projektobjekt>();
                // Predecessors are rebuilt completely from the row text, so the text alone decides
                // the links in this save.
                po.Vorgaenger.Clear();
                // A text of only spaces counts as no predecessors.
                if (!string.IsNullOrEmpty(zeile.VorgaengerNummern) && !string.IsNullOrEmpty(zeile.VorgaengerNummern.Trim(new char[] { ' ' })))
                {
                    // Example: "3, 5, " trims to "3, 5,", splits into "3", " 5" and "", and the
                    // empty piece is dropped; the leading space in " 5" is accepted by the number
                    // conversion.
                    foreach (var nummerText in zeile.VorgaengerNummern.Trim(new char[] { ' ' }).Split(new char[] { ',' }).Where(c => c.Length > 0))
                    {
                        try
                        {
                            long nr = Convert.ToInt64(nummerText);
                            // Unknown numbers are reported and skipped; the rest of the list is
                            // still processed.
                            if (!objektNachNummer.ContainsKey(nr))
                                Message.Msg("Der Vorgänger mit der Nummer " + nr.ToString() + " exisitiert nicht.");
                            else
                            {
                                Projektobjekt vorgaenger = objektNachNummer[nr];
                                po.Vorgaenger.Add(vorgaenger);
                                if (vorgaenger.Nachfolger == null) vorgaenger.Nachfolger = new List<Projektobjekt>();
                                // Contains keeps a successor from being entered twice when a
                                // number appears twice in the text.
                                if (!vorgaenger.Nachfolger.Contains(po))
                                    vorgaenger.Nachfolger.Add(po);
                            }
                        }
                        catch
                        {
                            // Any exception in this block, such as letters or a number too large
                            // for long, is reported and the piece skipped.
                            Message.Msg(nummerText + " kann nicht in eine Zahl umgewandelt werden.");
                        }
                    }
                }
            }
            // Second pass derives successors again from the Vorgaenger lists of the loaded
            // objects; Contains keeps links added above from being doubled.
            foreach (var po in Projektobjekte)
            {
                if (po.Vorgaenger != null)
                {
                    foreach (var poVor in po.Vorgaenger)
                    {
                        if (poVor.Nachfolger == null) poVor.Nachfolger = new List<Projektobjekt>();
                        if (!poVor.Nachfolger.Contains(po))
                            poVor.Nachfolger.Add(po);
                    }
                }
            }
            // Totals are summed per Typ over Projekt.Projektobjekte: Vorarbeiten into AufwandDach,
            // Rohbau into AufwandRohbau, AusbauInnen into AufwandInnenausbau, AusbauAussen into
            // AufwandAussenausbau. Example: Rohbau objects with 40 and 60 give AufwandRohbau 100;
            // objects of any other Typ count toward none.
            double summe = 0.0;
            foreach (var po in Projekt.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten))
            {
                summe += po.AufwandSoll;
            }
            Projekt.AufwandDach = summe;
            summe = 0.0;
            foreach (var po in Projekt.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Rohbau))
            {
                summe += po.AufwandSoll;
            }
            Projekt.AufwandRohbau = summe;
            summe = 0.0;
            foreach (var po in Projekt.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauInnen))
            {
                summe += po.AufwandSoll;
            }
            Projekt.AufwandInnenausbau = summe;
            summe = 0.0;
            foreach (var po in Projekt.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauAussen))
            {
                summe += po.AufwandSoll;
            }
            Projekt.AufwandAussenausbau = summe;
            return true;
        }
        /// <summary>
        /// Records a history row only when progress is tracked without Tagesbericht and one of
        /// Abarbeitungsgrad, AufwandIst, AufwandSoll, Beginn or Ende differs between the stored
        /// object and the row; a change to EigenSoll alone creates no entry.
        /// </summary>
        private void History(Projektobjekt po, ProjektobjektVM poVM, DBContext context)
        {
            if (!Projekt.ErfassungMitTagesbericht)
            {
                if (po.Abarbeitungsgrad != poVM.Abarbeitungsgrad ||
                    po.AufwandIst != poVM.AufwandIst ||
                    po.AufwandSoll != poVM.AufwandSoll ||
                    po.Beginn != poVM.Beginn ||
                    po.Ende != poVM.Ende)
                {
                    // The record starts as a copy of the stored object, then takes the row's new
                    // values, is valid from today and is linked back by ProjektobjektID.
                    ProjektobjektHT historie = po.CopyFlat<Projektobjekt, ProjektobjektHT>();
                    historie.AufwandIst = poVM.AufwandIst;
                    historie.GueltigAb = DateTime.Today;
                    historie.Abarbeitungsgrad = poVM.Abarbeitungsgrad;
                    historie.AufwandSoll = poVM.AufwandSoll;
                    // Dates before the year 2000 are stored as null in the history.
                    historie._Beginn = poVM.Beginn < new DateTime(2000, 1, 1) ? (DateTime?)null : poVM.Beginn;
                    historie._Ende = poVM.Ende < new DateTime(2000, 1, 1) ? (DateTime?)null : poVM.Ende;
                    historie.EigenSoll = poVM.EigenSoll;
                    historie.EigenSollRest = poVM.EigenSollRest;
                    historie.ProjektobjektID = po.ID;
                    // Only added to the context; it is written by the caller's SaveChanges
                    // together with the other changes.
                    context.ProjektobjekteHT.Add(historie);
                }
            }
        }
    }
}
