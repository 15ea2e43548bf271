using Bauplanung.Model;
using Melmelix.Logic;
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Bauplanung.ViewModel
{
    /// <summary>
    /// Cost calculation of one project: target and actual figures per trade. Public because
    /// GewerkMitKosten exposes it as its parent.
    /// </summary>
    public class KostenrechnungViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// One context lives as long as the view model, so the rows, their trades and the project
        /// are tracked together until saving.
        /// </summary>
        public DBContext Context { get; } = new DBContext();
        public Projekt Projekt { get; private set; }
        public Kostenrechnung Kostenrechnung { get; private set; }

        /// <summary>
        /// Rows in display order: each trade row is followed by its supplement rows (the
        /// "Ausgangszahlen" dummy first, then the supplements by date).
        /// </summary>
        public ObservableCollection<GewerkMitKosten> GewerkeMitKosten { get; } = new ObservableCollection<GewerkMitKosten>();

        /// <summary>
        /// Trade pick list shared by all rows, loaded through Context so a chosen trade is the
        /// tracked instance and is not inserted again on saving.
        /// </summary>
        private List<Gewerk> Gewerktypen { get; set; }

        /// <summary>
        /// Set by RefreshFromDate when progress is to be evaluated at the end of the period; null
        /// means as of today.
        /// </summary>
        public DateTime? AuswertungZum { get; set; }
        public DateTime AuswertungBeginn { get; set; }
        public bool AuswertungHatBeginnZeitraum { get; set; }

        /// <summary>
        /// New, unsaved calculation for a project from a cost template; only trade and order of
        /// the template rows are taken over, together with the template's margin and wages.
        /// </summary>
        public KostenrechnungViewModel(long projektID, long vorlageID)
        {
            Projekt = Context.Projekte.Where(c => c.ID == projektID).FirstOrDefault();
            var vorlage = Context.Kostenrechnungen.Where(c => c.ID == vorlageID).FirstOrDefault();
            Kostenrechnung = new Kostenrechnung
            {
                Projekt = Projekt,
                SollDeckungsbeitragProzent = vorlage.SollDeckungsbeitragProzent,
                MittellohnSoll = vorlage.MittellohnSoll,
                MittellohnRep = vorlage.MittellohnRep
            };
            LadeZeilen(vorlageID, true);
        }

        /// <summary>
        /// Existing calculation; when the constructor returns, the actual values are evaluated as
        /// of today.
        /// </summary>
        public KostenrechnungViewModel(long kostenrechnungID)
        {
            Kostenrechnung = Context.Kostenrechnungen.Include(nameof(Kostenrechnung.Projekt)).Where(c => c.ID == kostenrechnungID).FirstOrDefault();
            Projekt = Kostenrechnung.Projekt;
            LadeZeilen(kostenrechnungID, false);
        }

        private void LadeZeilen(long kostenrechnungID, bool istVorlage)
        {
            var alle = Context.GewerkeInProjekten.Include("Gewerk.RechenbasisGewerk").Include(nameof(GewerkInProjekt.GewerkZuNachtrag))
                .Where(c => c.Kostenrechnung.ID == kostenrechnungID).ToList();
            foreach (var basis in alle.Where(c => !c.IstNachtrag).OrderBy(c => c.LfdNr))
            {
                var nachtraege = alle.Where(c => c.GewerkZuNachtrag == basis).OrderBy(c => !c.IstDummyFuerOriginal).ThenBy(c => c.Nachtragsdatum).ThenBy(c => c.ID).ToList();
                // With supplements the trade's amounts are their sum (RecomputeValues) and are not
                // typed in.
                GewerkeMitKosten.Add(new GewerkMitKosten(basis, Kostenrechnung, istVorlage, this) { BetragIsEnabled = nachtraege.Count == 0 });
                nachtraege.ForEach(c => GewerkeMitKosten.Add(new GewerkMitKosten(c, Kostenrechnung, istVorlage, this)));
            }

            Gewerktypen = Context.Gewerke.Include(nameof(Gewerk.RechenbasisGewerk)).OrderBy(c => c.Kuerzel).ToList();
            GewerkeMitKosten.ToList().ForEach(c => c.GewerkInProjekt.Gewerke = Gewerktypen);

            // Like RechenbasisGewerk without a key date: everything recorded up to and including
            // today.
            RefreshFromDate(null, DateTime.Today.AddDays(1));
        }

        /// <summary>
        /// Margin in percent; the entity stores whole percent. Rows whose amount after margin is
        /// still 0 take the new rate (see GewerkMitKosten.SollDB).
        /// </summary>
        public decimal SollDeckungsbeitragProzent
        {
            get => Kostenrechnung.SollDeckungsbeitragProzent;
            set
            {
                Kostenrechnung.SollDeckungsbeitragProzent = (int)value;
                GewerkeMitKosten.ToList().ForEach(c => c.SollDB = Kostenrechnung.SollDeckungsbeitragProzent);
                OnPropertyChanged();
                OnPropertyChanged(nameof(SummeDBVerteilt));
            }
        }

        #region Summen

        /// <summary>
        /// Trade rows with a chosen trade. Supplement rows are left out, since their amounts are
        /// already summed into the trade row.
        /// </summary>
        private IEnumerable<GewerkMitKosten> Basiszeilen => GewerkeMitKosten.Where(c => !c.GewerkInProjekt.IstNachtrag && c.Gewerk != null);

        public decimal SummeAuftragVerteilt => Basiszeilen.Sum(c => c.SollBetragSumme);
        public decimal SummeDBVerteilt => Basiszeilen.Sum(c => c.Deckungsbeitrag);
        public decimal SummeAuftragNachDBVerteilt => Basiszeilen.Sum(c => c.SollBetragSummeNachDeckungsbeitrag);
        public decimal SummeLeistungSoll => Basiszeilen.Sum(c => c.LeistungBisHeuteSollkosten);
        public decimal SummeLeistungAuftrag => Basiszeilen.Sum(c => c.LeistungBisHeuteErloes);

        /// <summary>
        /// Actual costs including the subcontract costs activated by progress (KostenSummePrognose).
        /// </summary>
        public decimal SummeIstkosten => Basiszeilen.Sum(c => c.KostenSummePrognose);

        public int SummeLeistungAuftragStichtag(DateTime stichtag) => Basiszeilen.Sum(c => (int)c.LeistungBisHeuteErloesStichtag(stichtag));

        #endregion

        /// <summary>
        /// Fills the target and actual hours and the actual costs of every trade row for the period
        /// [von, bis); bis is exclusive and von null means from the start. Hours, progress and
        /// quantities come from the activity history (written by the daily reports, or by direct
        /// entry), non-productive staff and equipment from the daily reports of the period. Labour
        /// is costed with the calculation's average wage (MittellohnRep). With
        /// auswertungZumStichtag the progress is also evaluated at bis, otherwise as of today.
        /// </summary>
        public void RefreshFromDate(DateTime? von, DateTime bis, bool auswertungZumStichtag = false)
        {
            AuswertungZum = auswertungZumStichtag ? bis : (DateTime?)null;
            AuswertungHatBeginnZeitraum = von.HasValue;

            // Only the project's own activities; the copies kept by the daily reports hang on
            // work item copies without a project.
            var taetigkeiten = Context.Taetigkeiten.Include(nameof(Taetigkeit.Gewerk)).Include(nameof(Taetigkeit.GewaehltesMaterial))
                .Where(c => c.Projektobjekt.Projekt.ID == Projekt.ID && c.Gewerk != null).ToList();
            var ids = taetigkeiten.Select(c => c.ID).ToList();
            var historie = Context.TaetigkeitHT.Where(c => ids.Contains(c.TaetigkeitID) && c.GueltigAb < bis).ToList();

            var berichte = Context.Tagesberichte.Where(c => c.Projekt.ID == Projekt.ID && (von == null || c.Datum >= von) && c.Datum < bis).Select(c => c.ID).ToList();
            var personal = Context.PersonalTagesberichte.Include(nameof(PersonalTagesbericht.PersonalTyp)).Include(nameof(PersonalTagesbericht.Gewerk))
                .Where(c => !c.IstProduktiv && berichte.Contains(c.Tagesbericht.ID) && c.Gewerk != null && c.PersonalTyp != null).ToList();
            var geraete = Context.Geraete.Include(nameof(Geraet.VorhaltegeraetTyp)).Include(nameof(Geraet.Gewerk))
                .Where(c => berichte.Contains(c.Tagesbericht.ID) && c.Gewerk != null && c.VorhaltegeraetTyp != null).ToList();
            var leistungsgeraete = Context.Leistungsgeraete.Include(nameof(Leistungsgeraet.LeistungsgeraetTyp)).Include(nameof(Leistungsgeraet.Gewerk))
                .Where(c => berichte.Contains(c.Tagesbericht.ID) && c.Gewerk != null && c.LeistungsgeraetTyp != null).ToList();

            foreach (var zeile in Basiszeilen)
            {
                long gewerkID = zeile.Gewerk.ID;
                decimal soll = 0, geleistet = 0, sollFremd = 0, geleistetFremd = 0, stunden = 0, material = 0;
                foreach (var taetigkeit in taetigkeiten.Where(c => c.Gewerk.ID == gewerkID))
                {
                    var stand = Stand(historie, taetigkeit.ID, bis);
                    var vorher = von.HasValue ? Stand(historie, taetigkeit.ID, von.Value) : null;
                    // Achieved target hours as in StandByDatum, e.g. 40 h at 50 % give 20 h.
                    decimal leistung = (decimal)((stand?.AufwandSoll * stand?.Geleistet / 100 ?? 0) - (vorher?.AufwandSoll * vorher?.Geleistet / 100 ?? 0));
                    soll += (decimal)taetigkeit.AufwandSoll;
                    geleistet += leistung;
                    if (!taetigkeit.IstEigenleistung)
                    {
                        sollFremd += (decimal)taetigkeit.AufwandSoll;
                        geleistetFremd += leistung;
                    }
                    // Actual hours and quantities are running totals in the history.
                    stunden += (decimal)((stand?.TB_ErbrachteStundenIst ?? 0) - (vorher?.TB_ErbrachteStundenIst ?? 0));
                    material += ((stand?.Menge ?? 0) - (vorher?.Menge ?? 0)) * (taetigkeit.GewaehltesMaterial?.Einheitskosten ?? 0);
                }
                zeile.SollstundenAusProjekt = soll;
                zeile.SollstundenAusProjektGeleistet = geleistet;
                zeile.SollstundenFremdleistungenAusProjekt = sollFremd;
                zeile.SollstundenFremdleistungenAusProjektGeleistet = geleistetFremd;
                zeile.KostenSummeArbeitsleistung = stunden * Kostenrechnung.MittellohnRep;
                zeile.KostenSummeArbeitsleistungUnproduktiv = personal.Where(c => c.Gewerk.ID == gewerkID).Sum(c => (decimal)c.Arbeitszeit * c.PersonalTyp.Einheitskosten);
                zeile.KostenSummeMaterial = material;
                zeile.KostenSummeVorhaltegeraete = geraete.Where(c => c.Gewerk.ID == gewerkID).Sum(c => c.Menge * c.SummeVorhaltetage * c.VorhaltegeraetTyp.Einheitskosten);
                zeile.KostenSummeLeistungsgeraete = leistungsgeraete.Where(c => c.Gewerk.ID == gewerkID).Sum(c => c.Menge * c.LeistungsgeraetTyp.Einheitskosten);
            }
        }

        /// <summary>
        /// Latest history entry of an activity strictly before the date, or null.
        /// </summary>
        private static TaetigkeitHT Stand(List<TaetigkeitHT> historie, long taetigkeitID, DateTime datum)
        {
            return historie.Where(c => c.TaetigkeitID == taetigkeitID && c.GueltigAb < datum).OrderByDescending(c => c.GueltigAb).ThenByDescending(c => c.ID).FirstOrDefault();
        }

        /// <summary>
        /// Sets a trade row's amounts to the sum of its supplement rows, the "Ausgangszahlen"
        /// dummy included. The amount after margin goes first, so the order setter does not derive
        /// it from the margin rate.
        /// </summary>
        public void RecomputeValues(GewerkInProjekt basis)
        {
            var zeile = GewerkeMitKosten.FirstOrDefault(c => c.GewerkInProjekt == basis);
            if (zeile == null)
            {
                return;
            }
            var nachtraege = GewerkeMitKosten.Where(c => c.GewerkInProjekt.GewerkZuNachtrag == basis).ToList();
            zeile.SollBetragSummeNachDeckungsbeitrag = nachtraege.Sum(c => c.SollBetragSummeNachDeckungsbeitrag);
            zeile.SollBetragSumme = nachtraege.Sum(c => c.SollBetragSumme);
            zeile.Vergabebetrag = nachtraege.Sum(c => c.Vergabebetrag);
        }

        /// <summary>
        /// Inserts an empty trade row at index (at the end without one) and renumbers the trade
        /// rows from 1. An index inside a trade's supplement block moves behind that block.
        /// </summary>
        public void NeueZeileInKosten(int? index = null)
        {
            int i = index ?? GewerkeMitKosten.Count;
            while (i < GewerkeMitKosten.Count && GewerkeMitKosten[i].GewerkInProjekt.IstNachtrag)
            {
                i++;
            }
            var neu = new GewerkInProjekt { Kostenrechnung = Kostenrechnung, Gewerke = Gewerktypen };
            GewerkeMitKosten.Insert(i, new GewerkMitKosten(neu, Kostenrechnung, false, this));

            int lfd = 1;
            foreach (var zeile in GewerkeMitKosten.Where(c => !c.GewerkInProjekt.IstNachtrag))
            {
                zeile.GewerkInProjekt.LfdNr = lfd;
                lfd++;
            }
        }

        /// <summary>
        /// Adds a supplement dated today behind the trade's last supplement. The first supplement
        /// of a trade also gets the "Ausgangszahlen" row holding the trade's amounts so far, and
        /// from then on the trade's amounts are only changed through its supplements.
        /// </summary>
        public void NeuerNachtrag(GewerkInProjekt gewerk)
        {
            if (gewerk.Gewerk == null)
            {
                Message.Msg("Bitte wählen Sie zuerst ein Gewerk für diese Zeile.");
                return;
            }
            int index = GewerkeMitKosten.IndexOf(GewerkeMitKosten.First(c => c.GewerkInProjekt == gewerk)) + 1;
            if (!GewerkeMitKosten.Any(c => c.GewerkInProjekt.GewerkZuNachtrag == gewerk))
            {
                GewerkeMitKosten.Insert(index, NeueNachtragszeile(gewerk, new GewerkInProjekt
                {
                    IstDummyFuerOriginal = true,
                    SollBetragSumme = gewerk.SollBetragSumme,
                    SollBetragSummeNachDeckungsbeitrag = gewerk.SollBetragSummeNachDeckungsbeitrag,
                    Vergabebetrag = gewerk.Vergabebetrag
                }));
                var basis = GewerkeMitKosten[index - 1];
                basis.BetragIsEnabled = false;
                // Replacing the row with itself makes the list rebuild it with the amounts locked.
                GewerkeMitKosten[index - 1] = basis;
            }
            while (index < GewerkeMitKosten.Count && GewerkeMitKosten[index].GewerkInProjekt.GewerkZuNachtrag == gewerk)
            {
                index++;
            }
            GewerkeMitKosten.Insert(index, NeueNachtragszeile(gewerk, new GewerkInProjekt { Nachtragsdatum = DateTime.Today }));
        }

        private GewerkMitKosten NeueNachtragszeile(GewerkInProjekt gewerk, GewerkInProjekt nachtrag)
        {
            nachtrag.IstNachtrag = true;
            nachtrag.GewerkZuNachtrag = gewerk;
            nachtrag.Gewerk = gewerk.Gewerk;
            nachtrag.Gewerke = Gewerktypen;
            nachtrag.Kostenrechnung = Kostenrechnung;
            nachtrag.LfdNr = gewerk.LfdNr;
            return new GewerkMitKosten(nachtrag, Kostenrechnung, false, this);
        }

        public void Speichern()
        {
            // Saving stops if any row has no trade chosen.
            if (GewerkeMitKosten.Any(c => c.Gewerk == null))
            {
                Message.Msg("In einer der Zeilen wurde kein Gewerk gewählt. Bitte füllen Sie dies vor dem Speichern.");
                return;
            }
            // ID 0 marks a calculation or row not yet stored; only those are added.
            if (Kostenrechnung.ID == 0)
            {
                Context.Kostenrechnungen.Add(Kostenrechnung);
            }
            foreach (var zeile in GewerkeMitKosten.Where(c => c.GewerkInProjekt.ID == 0))
            {
                Context.GewerkeInProjekten.Add(zeile.GewerkInProjekt);
            }
            Context.SaveChanges();
        }

        /// <summary>
        /// Prints the calculation into the template "Vorlage Kostenrechnung": project,
        /// calculation and the sums of this view model (keys "Object.…", as WordXDoc names them)
        /// as fields, one table row per row of the list. Supplement rows leave the progress and
        /// cost columns empty, as on screen.
        /// </summary>
        public void Print()
        {
            var ersetzungen = Textreplacements.CommonReplacements(new Dictionary<string, string>());
            ersetzungen = Textreplacements.Replacements(Projekt, ersetzungen);
            ersetzungen = Textreplacements.Replacements(Kostenrechnung, ersetzungen);
            ersetzungen = WordXDoc.Replacements(this, ersetzungen, true);

            var daten = new List<List<string>>();
            foreach (var zeile in GewerkeMitKosten.Where(c => c.Gewerk != null))
            {
                bool basis = !zeile.GewerkInProjekt.IstNachtrag;
                string Wert(decimal wert) => basis ? wert.ToString("N0") : "";
                daten.Add(new List<string>()
                {
                    zeile.GewerkKuerzel,
                    zeile.GewerkBezeichnung,
                    zeile.SollBetragSumme.ToString("N0"),
                    zeile.Deckungsbeitrag.ToString("N0"),
                    zeile.SollBetragSummeNachDeckungsbeitrag.ToString("N0"),
                    zeile.Vergabebetrag.ToString("N0"),
                    basis ? zeile.AbarbeitungsgradString : "",
                    basis ? zeile.AbarbeitungsgradFremdleistungenString : "",
                    Wert(zeile.LeistungBisHeuteErloes),
                    Wert(zeile.AuftragMinusIst),
                    Wert(zeile.LeistungBisHeuteSollkosten),
                    Wert(zeile.SollkostenArbeit),
                    Wert(zeile.SollkostenMaterial),
                    Wert(zeile.IstkostenFremdleistung),
                    Wert(zeile.KostenSummeArbeitsleistungSumme),
                    Wert(zeile.KostenSummeMaterial),
                    Wert(zeile.KostenSummeGeraete),
                    Wert(zeile.KostenSummePrognose),
                    Wert(zeile.SollMinusIst)
                });
            }

            WordXDoc.Print(daten, ersetzungen, Konfiguration.DBSetting(Konfiguration.VorlageKostenrechnung), Konfiguration.DBSetting(Konfiguration.Ausgabepfad), "Kostenrechnung_" + Projekt.Bezeichnung + "_" + DateTime.Now.ToFileTime() + ".docx");
        }
    }
}
