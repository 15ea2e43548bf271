/*
 * Edits a Projektvorlage's Projektobjekte as a grid of ProjektobjektVM rows and serves the
 * per-Gewerk rows of a cost calculation. FromProjektvorlage builds the rows in Sortiernummer
 * order, with predecessors shown as comma-separated numbers. ToProjektvorlage then writes the rows
 * back: it creates entities for new rows, renumbers Sortiernummer and rebuilds the Vorgaenger and
 * Nachfolger links. It relies on the lists FromProjektvorlage set, so FromProjektvorlage must run
 * first. GewerkMitKosten wraps a GewerkInProjekt for a KostenrechnungViewModel parent: its setters
 * store amounts and raise change events for the row and the parent's sums. Progress and derived
 * costs are recomputed on each read from Gewerk.RechenbasisGewerk and the parent's evaluation
 * dates.
 */
using Melmelix.Logic;
using Bauplanung.Model;
using Bauplanung.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Bauplanung.ViewModel
{
    class BearbeiteProjektvorlageVM
    {
        public Projektvorlage Projektvorlage { get; set; }
        /// <summary>
        /// After FromProjektvorlage this is the same list instance as
        /// Projektvorlage.Projektobjekte, so objects added to it on save end up in the template.
        /// </summary>
        public List<Projektobjekt> Projektobjekte { get; set; }
        /// <summary>
        /// One row per Projektobjekt, in grid order; ToProjektvorlage takes this order as the new
        /// Sortiernummer sequence.
        /// </summary>
        public List<ProjektobjektVM> ProjektobjekteVM { get; set; }

        public void FromProjektvorlage(Projektvorlage vorlage)
        {
            Projektvorlage = vorlage;
            // A template without objects gets an empty list here, so the save can add new objects
            // to it.
            if (Projektvorlage.Projektobjekte == null)
                Projektvorlage.Projektobjekte = new List<Projektobjekt>();
            Projektobjekte = vorlage.Projektobjekte;
            ProjektobjekteVM = new List<ProjektobjektVM>();
            if (Projektobjekte != null)
            {
                // Objects with Sortiernummer 0 take their Nummer as sort key, so an object with
                // Nummer 30 and no sort number is placed at 30.
                foreach (var po in Projektobjekte)
                {
                    if (po.Sortiernummer == 0)
                        po.Sortiernummer = (int)po.Nummer;
                }
                // Rows are built in ascending Sortiernummer; OrderBy keeps list order for equal
                // keys.
                foreach (var po in Projektobjekte.OrderBy(c => c.Sortiernummer))
                {
                    // CopyFlat fills the row from the entity; the entity link and the predecessor
                    // text are set afterwards.
                    var current = Utils.CopyFlat<Projektobjekt, ProjektobjektVM>(po);
                    current.Original = po;
                    if (po.Vorgaenger != null && po.Vorgaenger.Count() > 0)
                    {
                        foreach (var vorgaenger in po.Vorgaenger)
                        {
                            // Concatenating onto a null VorgaengerNummern yields just the appended
                            // text, so predecessors 1 and 2 give "1, 2, ", ending in a separator
                            // that the save's parser drops.
                            current.VorgaengerNummern += vorgaenger.Nummer + ", ";
                        }
                    }
                    ProjektobjekteVM.Add(current);
                }
            }

        }

        /// <summary>
        /// Writes the grid rows back into the template's objects and link lists. Returns false only
        /// for a duplicated Nummer. Unknown or unparseable predecessor numbers are reported by
        /// message and skipped, and the save still returns true.
        /// </summary>
        public bool ToProjektvorlage(DBContext context)
        {
            // Maps each grid row's Nummer to its entity so that predecessor numbers can be
            // resolved. A Nummer that appears twice in the grid stops the save before anything
            // is changed.
            if (!ProjektobjektVM.NummernEindeutig(ProjektobjekteVM))
                return false;
            Dictionary<long, Projektobjekt> objektNachNummer = new Dictionary<long, Projektobjekt>();
            // Sortiernummer is reassigned from grid position: the first row gets 1 and the third
            // gets 3, whatever their old values.
            int counter = 1;
            foreach (var line in ProjektobjekteVM)
            {
                // Rows are matched to their objects through Original, so an edited Nummer keeps
                // the object. A row without one becomes a new Projektobjekt.
                var found = line.Original;
                if (found == null)
                {
                    Projektobjekt neu = new Projektobjekt()
                    {
                        Nummer = line.Nummer,
                        Bezeichnung = line.Bezeichnung,
                        ProzentGesamtaufwand = line.ProzentGesamtaufwand,
                        Projektvorlage = Projektvorlage,
                        Sortiernummer = counter
                    };
                    // The new object joins the template's list and the row is linked to it, so a
                    // second save updates it instead of adding it again.
                    Projektobjekte.Add(neu);
                    line.Original = neu;
                    objektNachNummer.Add(line.Nummer, neu);
                }
                else
                {
                    found.Bezeichnung = line.Bezeichnung;
                    found.ProzentGesamtaufwand = line.ProzentGesamtaufwand;
                    // Nummer may have been edited in the grid; the map is keyed by the new value,
                    // which NummernEindeutig has already checked for duplicates.
                    found.Nummer = line.Nummer;

                    found.Sortiernummer = counter;
                    objektNachNummer.Add(found.Nummer, found);
                }
                counter++;
            }

            //Vorgänger zuweisen
            foreach (var po in Projektobjekte)
            {
                // Successor lists are emptied first because they are rebuilt below from the
                // predecessor lists; without this, each save would add the same links again.
                if (po.Nachfolger != null)
                {
                    po.Nachfolger.Clear();
                }
            }

            foreach (var vm in ProjektobjekteVM)
            {
                // Every row's Nummer is a key here, because the loop above added each row exactly
                // once.
                var po = objektNachNummer[vm.Nummer];
                if (po.Vorgaenger == null)
                    po.Vorgaenger = new List<Projektobjekt>();
                // Predecessors are replaced, not merged: the list is cleared and refilled from the
                // row's text.
                po.Vorgaenger.Clear();
                if (!string.IsNullOrEmpty(vm.VorgaengerNummern) && !string.IsNullOrEmpty(vm.VorgaengerNummern.Trim(' ')))
                {
                    // Example: "1, 2, " is trimmed to "1, 2,", split into "1", " 2" and "", and
                    // the empty piece is dropped. Convert.ToInt64 accepts the leading space, so 1
                    // and 2 are looked up.
                    foreach (var nummerText in vm.VorgaengerNummern.Trim(' ').Split(',').Where(c => c.Length > 0))
                    {
                        try
                        {
                            long vorgaengerNummer = Convert.ToInt64(nummerText);
                            // A number with no row in the grid is reported and ignored; the row's
                            // other predecessors are still read.
                            if (!objektNachNummer.ContainsKey(vorgaengerNummer))
                            {
                                Message.Msg("Der Vorgänger mit der Nummer " + vorgaengerNummer + " exisitiert nicht.");
                                continue;
                            }
                            var vorgaengerPO = objektNachNummer[vorgaengerNummer];
                            po.Vorgaenger.Add(vorgaengerPO);
                        }
                        catch
                        {
                            // Text that is not a whole number, such as "2a", or one too large for
                            // a long ends up here; only the message is shown and the loop goes on.
                            Message.Msg(nummerText + " kann nicht in eine Zahl umgewandelt werden.");
                        }
                    }
                }
            }

            //Nachfolger zuweisen
            foreach (var po in Projektobjekte)
            {
                // Successors are derived as the mirror of the predecessors just set: if object 3
                // lists 1 as its predecessor, 3 is added to 1's Nachfolger.
                if (po.Vorgaenger != null)
                {
                    foreach (var vorgaenger in po.Vorgaenger)
                    {
                        if (vorgaenger.Nachfolger == null)
                        {
                            vorgaenger.Nachfolger = new List<Projektobjekt>();
                        }
                        vorgaenger.Nachfolger.Add(po);
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Grid row for one Projektobjekt. Besides the editable template fields it carries effort,
    /// progress and date values, and it derives a display color.
    /// </summary>
    public class ProjektobjektVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local before the null check, so a handler removed between
            // the check and the call cannot lead to a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Both save paths key the rows by Nummer, so a Nummer used twice stops the save with a
        /// message.
        /// </summary>
        public static bool NummernEindeutig(List<ProjektobjektVM> zeilen)
        {
            var doppelt = zeilen.GroupBy(c => c.Nummer).Where(c => c.Count() > 1).FirstOrDefault();
            if (doppelt != null)
            {
                Message.Msg("Die Nummer " + doppelt.Key + " ist mehrfach vergeben." + Environment.NewLine + "Das Speichern wird abgebrochen.");
                return false;
            }
            return true;
        }

        public Projektobjekt Original { get; set; }
        public long ID { get; set; }
        public long Nummer { get; set; }
        public string Bezeichnung { get; set; }
        public double ProzentGesamtaufwand { get; set; }
        public string VorgaengerNummern { get; set; }

        public double Bauleistung
        {
            // Recomputed on each read as AufwandSoll times the Abarbeitungsgrad percentage,
            // rounded to two places: 40 at 25 % gives 10. The setter discards values.
            get => Math.Round(AufwandSoll * Abarbeitungsgrad / 100d, 2);
            set { }
        }

        private double pAbarbeitungsgrad { get; set; }
        public double Abarbeitungsgrad

        {
            get { return pAbarbeitungsgrad; }
            set
            {
                pAbarbeitungsgrad = value;
                // Changing the degree raises the change event for AufwandSollRest, which is
                // derived from it.
                OnPropertyChanged("AufwandSollRest");
            }
        }
        private double pAufwandSoll { get; set; }
        public double AufwandSoll
        {
            get { return pAufwandSoll; }
            set
            {
                pAufwandSoll = value;
                OnPropertyChanged("AufwandSollRest");
            }
        }
        public double AufwandSollRest
        {
            // Remaining effort, unrounded: 40 at 25 % leaves 40 - 10 = 30.
            get => AufwandSoll - AufwandSoll * Abarbeitungsgrad / 100d;
            set { }
        }
        public double EigenSoll { get; set; }
        public double AufwandIst { get; set; }
        public double EigenSollRest { get; set; }
        public DateTime Beginn { get; set; }
        public DateTime Ende { get; set; }
        public int Stockwerk { get; set; }
        public int Bauteil { get; set; }


        public Projektvorlagetyp.Typen Typ { get; set; }
        /// <summary>
        /// Maps Typ to its Projektvorlagetyp entry in Typen for display, and back by ID when one is
        /// chosen. Both directions need Typen set: the getter yields null when no entry matches,
        /// and the setter needs an entry with the chosen ID.
        /// </summary>
        public Projektvorlagetyp TypForDisplay
        {
            get
            {
                return Typen.Where(c => c.Typ == Typ).FirstOrDefault();
            }
            set
            {
                Typ = Typen.Where(c => c.ID == value.ID).FirstOrDefault().Typ;
            }
        }
        public Projekt Projekt { get; set; }
        public List<Projektvorlagetyp> Typen { get; set; }

        public Brush Color
        {
            get
            {
                // Rows linked to an entity use the entity's color and skip the calculation below.
                if(Original != null)
                {
                    return Original.Color;
                }
                // Types not listed in the switch keep dark blue.
                System.Windows.Media.Color color = Colors.DarkBlue;

                switch (this.Typ)
                {
                    case Projektvorlagetyp.Typen.Rohbau:
                        color = System.Windows.Media.Color.FromRgb(210, 35, 43);
                        break;
                    case Projektvorlagetyp.Typen.AusbauAussen:
                        color = System.Windows.Media.Color.FromRgb(243, 112, 51);
                        break;
                        case Projektvorlagetyp.Typen.AusbauInnen:
                        color = System.Windows.Media.Color.FromRgb(241, 173, 54);
                        break;
                    case Projektvorlagetyp.Typen.Vorarbeiten:
                        color = System.Windows.Media.Color.FromRgb(0, 53, 82);
                        break;
                }
                // The brightness factor is (Bauteil - 1) / 6: Bauteil 1 passes 0 and Bauteil 4
                // passes 0.5. A new brush is created on each read.
                return new SolidColorBrush(Utils.ChangeColorBrightness(color, ((float)this.Bauteil -1) /6f));
            }
        }
    }



    /// <summary>
    /// Parent must be set before any amount setter, progress value or cost value is used, because
    /// these call into it.
    /// </summary>
    public class GewerkMitKosten : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public bool BetragIsEnabled { get; set; } = true;

        public GewerkMitKosten(GewerkInProjekt gewerkInProjekt, Kostenrechnung kostenrechnung, bool istVorlage, KostenrechnungViewModel parent, bool istFremdleistung = false)
        {
            // For a template, a new GewerkInProjekt with the same Gewerk and LfdNr is attached to
            // the given Kostenrechnung, so edits never change the template's own object. Otherwise
            // the given object is edited directly.
            if (istVorlage)
            {
                this.GewerkInProjekt = new GewerkInProjekt()
                {
                    Gewerk = gewerkInProjekt.Gewerk,
                    Kostenrechnung = kostenrechnung,
                    LfdNr = gewerkInProjekt.LfdNr
                };
            }
            else
            {
                this.GewerkInProjekt = gewerkInProjekt;
            }
            this.Parent = parent;
            this.IstFremdleistung = istFremdleistung;
        }
        public KostenrechnungViewModel Parent { get; set; }
        private decimal _sollDB { get; set; }
        /// <summary>
        /// Write-only. When the sum is set but the amount after margin is still 0, that amount is
        /// derived from this percentage: sum 10000 at 20 gives (1 - 0.2) * 10000 = 8000. An amount
        /// already set is kept.
        /// </summary>
        public decimal SollDB
        {
            set
            {
                _sollDB = value;
                if (SollBetragSumme != 0 && SollBetragSummeNachDeckungsbeitrag == 0)
                {
                    SollBetragSummeNachDeckungsbeitrag = (1 - _sollDB / 100) * SollBetragSumme;
                }

            }
        }
        public System.Windows.Media.SolidColorBrush BGColor
        {
            get
            {
                // Nachtrag rows get a light grey background and all others white.
                if (GewerkInProjekt.IstNachtrag)
                {
                    return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(240, 240, 240));
                }
                return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
            }
        }
        public GewerkInProjekt GewerkInProjekt { get; set; }

        public string GewerkBezeichnung
        {
            get
            {
                // Nachtrag rows are labelled by date, or "Ausgangszahlen" when flagged
                // IstDummyFuerOriginal. Any other Nachtrag needs a Nachtragsdatum, because Value
                // is read.
                if (GewerkInProjekt.IstNachtrag)
                {
                    if (GewerkInProjekt.IstDummyFuerOriginal)
                        return "Ausgangszahlen";
                    return "Nachtrag " + GewerkInProjekt.Nachtragsdatum.Value.ToShortDateString();
                }
                return GewerkInProjekt.Gewerk.Bezeichnung;
            }
            set { }
        }

        public string GewerkKuerzel
        {
            get => GewerkInProjekt.Gewerk.Kuerzel;
            set { }
        }

        public Gewerk Gewerk
        {
            get => GewerkInProjekt.Gewerk;
            set { }
        }


        public decimal SollBetragSumme
        {
            get
            {
                return GewerkInProjekt.SollBetragSumme;
            }
            set
            {
                // The stored sum is an int, so fractions are cut off: 1234.99 is stored as 1234.
                // It is stored first, so the derived amount below uses the new value.
                GewerkInProjekt.SollBetragSumme = (int)value;
                if (SollBetragSummeNachDeckungsbeitrag == 0)
                {
                    // An unset amount after margin is derived from the parent's margin percent:
                    // 10000 at 15 gives 10000 - 1500 = 8500.
                    SollBetragSummeNachDeckungsbeitrag = SollBetragSumme - Parent.SollDeckungsbeitragProzent / 100 * SollBetragSumme;
                }
                OnPropertyChanged("SollBetragSumme");
                OnPropertyChanged("Deckungsbeitrag");
                OnPropertyChanged("SollBetragSummeNachDeckungsbeitrag");
                OnPropertyChanged("LeistungBisHeuteErloes");
                OnPropertyChanged("AuftragMinusIst");
                // Regular rows refresh the parent's distributed totals. Nachtrag rows instead make
                // the parent recompute the row given by GewerkZuNachtrag.
                if (GewerkInProjekt.IstNachtrag == false)
                {
                    Parent.OnPropertyChanged("SummeAuftragVerteilt");
                    Parent.OnPropertyChanged("SummeDBVerteilt");
                    Parent.OnPropertyChanged("SummeLeistungAuftrag");
                }
                if (GewerkInProjekt.IstNachtrag)
                {
                    this.Parent.RecomputeValues(GewerkInProjekt.GewerkZuNachtrag);
                }
            }
        }

        public decimal IstkostenFremdleistung
        {
            // External actual cost is the awarded amount times external progress, rounded to whole
            // units with Math.Round's default round-half-to-even rule: 50000 at 40 % gives 20000.
            get => Math.Round(GewerkInProjekt.Vergabebetrag * AbarbeitungsgradFremdleistungen / 100, 0);
            set { }
        }

        public int Vergabebetrag
        {
            get
            {
                return GewerkInProjekt.Vergabebetrag;
            }
            set
            {

                GewerkInProjekt.Vergabebetrag = value;
                OnPropertyChanged("Vergabebetrag");
                OnPropertyChanged("IstkostenFremdleistung");
                OnPropertyChanged("KostenSummePrognose");

                if (GewerkInProjekt.IstNachtrag)
                {
                    this.Parent.RecomputeValues(GewerkInProjekt.GewerkZuNachtrag);
                }
            }
        }

        public decimal SollBetragSummeNachDeckungsbeitrag
        {
            get
            {
                return GewerkInProjekt.SollBetragSummeNachDeckungsbeitrag;
            }
            set
            {
                // Stored as an int like SollBetragSumme, so fractions are cut off.
                GewerkInProjekt.SollBetragSummeNachDeckungsbeitrag = (int)value;
                OnPropertyChanged("SollBetragSummeNachDeckungsbeitrag");
                OnPropertyChanged("Deckungsbeitrag");
                OnPropertyChanged("LeistungBisHeuteSollkosten");
                OnPropertyChanged("SollMinusIst");
                if (GewerkInProjekt.IstNachtrag == false)
                {
                    Parent.OnPropertyChanged("SummeAuftragNachDBVerteilt");
                    Parent.OnPropertyChanged("SummeLeistungSoll");
                }

                if (GewerkInProjekt.IstNachtrag)
                {
                    this.Parent.RecomputeValues(GewerkInProjekt.GewerkZuNachtrag);
                }
            }
        }


        public decimal Deckungsbeitrag
        {
            get
            {
                // Margin amount as the difference of the two stored sums: 10000 - 8500 = 1500.
                return GewerkInProjekt.SollBetragSumme - GewerkInProjekt.SollBetragSummeNachDeckungsbeitrag;
            }
            set
            {
            }
        }

        [System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute]
        public System.Windows.Visibility HideFields
        {
            get
            {
                // Nachtrag rows collapse the fields bound to this value.
                if (GewerkInProjekt.IstNachtrag)
                    return System.Windows.Visibility.Collapsed;
                return System.Windows.Visibility.Visible;
            }
            set { }
        }

        public bool IstFremdleistung { get; set; }
        public bool IstEigenleistung { get; set; }


        public decimal _KostenSummeArbeitsleistung { get; set; }
        public decimal KostenSummeArbeitsleistung
        {
            get { return this._KostenSummeArbeitsleistung; }
            set
            {
                // Labour costs lose their fractions through the int cast, while the material and
                // equipment costs below keep theirs.
                this._KostenSummeArbeitsleistung = (int)value;
                OnPropertyChanged("KostenSummeArbeitsleistung");
                Parent.OnPropertyChanged("SummeIstkosten");
            }
        }
        public decimal _KostenSummeArbeitsleistungUnproduktiv { get; set; }
        public decimal KostenSummeArbeitsleistungUnproduktiv
        {
            get => _KostenSummeArbeitsleistungUnproduktiv;
            set
            {
                this._KostenSummeArbeitsleistungUnproduktiv = (int)value;
                OnPropertyChanged("KostenSummeArbeitsleistungUnproduktiv");
                Parent.OnPropertyChanged("SummeIstkosten");
            }
        }

        public decimal KostenSummeArbeitsleistungSumme => KostenSummeArbeitsleistung + KostenSummeArbeitsleistungUnproduktiv;

        public decimal AuftragMinusIst
        {
            // Contract sum not yet earned: 10000 minus 4000 earned leaves 6000.
            get => SollBetragSumme - LeistungBisHeuteErloes;
            set { }
        }

        public decimal SollMinusIst
        {
            // Target cost of work done minus the forecast actual costs; negative when actual costs
            // exceed the target.
            get => LeistungBisHeuteSollkosten - KostenSummePrognose;
            set { }
        }

        public decimal _KostenSummeMaterial { get; set; }
        public decimal KostenSummeMaterial
        {
            get { return this._KostenSummeMaterial; }
            set
            {
                this._KostenSummeMaterial = value;
                OnPropertyChanged("KostenSummeMaterial");
                OnPropertyChanged("KostenSummePrognose");
                Parent.OnPropertyChanged("SummeIstkosten");
            }
        }

        private decimal _KostenSummeVorhaltegeraete { get; set; }
        public decimal KostenSummeVorhaltegeraete
        {
            get { return this._KostenSummeVorhaltegeraete; }
            set
            {
                this._KostenSummeVorhaltegeraete = value;
                OnPropertyChanged("KostenSummeVorhaltegeraete");
                Parent.OnPropertyChanged("SummeIstkosten");
            }
        }
        public decimal _KostenSummeLeistungsgeraete { get; set; }
        public decimal KostenSummeLeistungsgeraete
        {
            get { return this._KostenSummeLeistungsgeraete; }
            set
            {
                this._KostenSummeLeistungsgeraete = value;
                OnPropertyChanged("KostenSummeLeistungsgeraete");
                Parent.OnPropertyChanged("SummeIstkosten");
            }
        }

        public decimal KostenSummeGeraete
        {
            get => KostenSummeLeistungsgeraete + KostenSummeVorhaltegeraete;
            set { }
        }

        public decimal SollstundenAusProjekt { get; set; }
        public decimal SollstundenAusProjektGeleistet { get; set; }
        public decimal SollstundenFremdleistungenAusProjekt { get; set; }

        public decimal SollstundenFremdleistungenAusProjektGeleistet { get; set; }

        public decimal Abarbeitungsgrad
        {
            // Progress in percent, recomputed on every read. Checks run in order: an evaluation
            // date on the parent switches to AbarbeitungsgradStichtag; no Gewerk or no calculation
            // basis gives 100; a Standard basis without planned hours gives 0. For other bases
            // with a period start, the value at AuswertungBeginn is subtracted, so 70 now and 30
            // at the start gives 40.
            get
            {
                if (Parent.AuswertungZum != null)
                {
                    //es soll der Abarbeitungsstatus zu einem bestimmten Datum ausgewertet werden

                    return this.AbarbeitungsgradStichtag((DateTime)Parent.AuswertungZum);
                }
                if (Gewerk == null || Gewerk.RechenbasisGewerk == null)
                {
                    return 100;
                }
                if (SollstundenAusProjekt == 0 && Gewerk.RechenbasisGewerk != null && Gewerk.RechenbasisGewerk.RechenbasisEnum == RechenbasisEnum.Standard)
                {
                    return 0;
                }
                decimal abarbeitungsgradBeginn = 0;
                if (this.Gewerk.RechenbasisGewerk != null && this.Gewerk.RechenbasisGewerk.RechenbasisEnum != RechenbasisEnum.Standard && this.Parent.AuswertungHatBeginnZeitraum)
                {
                    abarbeitungsgradBeginn = this.Gewerk.RechenbasisGewerk.Abarbeitungsgrad(this, this.Parent.Projekt, this.Parent.Context, this.Parent.AuswertungBeginn);
                }
                return this.Gewerk.RechenbasisGewerk.Abarbeitungsgrad(this, this.Parent.Projekt, this.Parent.Context) - abarbeitungsgradBeginn;
            }
        }

        /// <summary>
        /// Applies the same rules as Abarbeitungsgrad, read at the given date, and expects Gewerk
        /// to be set.
        /// </summary>
        public decimal AbarbeitungsgradStichtag(DateTime stichtag)
        {
            if (Gewerk.RechenbasisGewerk == null)
            {
                return 100;
            }
            if (SollstundenAusProjekt == 0 && Gewerk.RechenbasisGewerk != null && Gewerk.RechenbasisGewerk.RechenbasisEnum == RechenbasisEnum.Standard)
            {
                return 0;
            }
            decimal abarbeitungsgradBeginn = 0;
            if (this.Gewerk.RechenbasisGewerk != null && this.Gewerk.RechenbasisGewerk.RechenbasisEnum != RechenbasisEnum.Standard && this.Parent.AuswertungHatBeginnZeitraum)
            {
                abarbeitungsgradBeginn = this.Gewerk.RechenbasisGewerk.Abarbeitungsgrad(this, this.Parent.Projekt, this.Parent.Context, this.Parent.AuswertungBeginn);
            }
            return this.Gewerk.RechenbasisGewerk.Abarbeitungsgrad(this, this.Parent.Projekt, this.Parent.Context, stichtag) - abarbeitungsgradBeginn;
        }
        public string AbarbeitungsgradString
        {
            get
            {
                // A Standard basis without planned hours shows "n.a.". Negative progress, which
                // the period-start subtraction can produce, is shown as "0%".
                if (SollstundenAusProjekt == 0 && Gewerk.RechenbasisGewerk != null &&
                    Gewerk.RechenbasisGewerk.RechenbasisEnum == RechenbasisEnum.Standard)
                {
                    return "n.a.";
                }
                if (this.Abarbeitungsgrad < 0)
                {
                    return "0%";
                }
                return this.Abarbeitungsgrad.ToString() + "%";
            }
            set { }
        }
        public string AbarbeitungsgradFremdleistungenString
        {
            get
            {
                if (this.AbarbeitungsgradFremdleistungen < 0)
                {
                    return "0%";
                }
                return this.AbarbeitungsgradFremdleistungen.ToString() + "%";
            }
            set { }
        }
        public decimal AbarbeitungsgradFremdleistungen
        {
            get
            {
                // Without planned external hours the overall progress is used. On the other paths,
                // unlike Abarbeitungsgrad, no value at AuswertungBeginn is subtracted.
                if (SollstundenFremdleistungenAusProjekt == 0)
                {
                    return Abarbeitungsgrad;
                }

                if (Parent.AuswertungZum != null)
                {
                    //es soll der Abarbeitungsstatus zu einem bestimmten Datum ausgewertet werden

                    return this.AbarbeitungsgradStichtagFremdleistungen((DateTime)Parent.AuswertungZum);
                }
                if (Gewerk == null || Gewerk.RechenbasisGewerk == null)
                {
                    return 100;
                }
                if (SollstundenFremdleistungenAusProjekt == 0 && Gewerk.RechenbasisGewerk != null && Gewerk.RechenbasisGewerk.RechenbasisEnum == RechenbasisEnum.Standard)
                {
                    return 0;
                }
                return this.Gewerk.RechenbasisGewerk.AbarbeitungsgradFremdleistungen(this, this.Parent.Projekt, this.Parent.Context);

            }
        }
        /// <summary>
        /// External progress at a date, with the same fallbacks: 100 without a basis and 0 for a
        /// Standard basis without external hours.
        /// </summary>
        public decimal AbarbeitungsgradStichtagFremdleistungen(DateTime stichtag)
        {
            if (Gewerk.RechenbasisGewerk == null)
            {
                return 100;
            }
            if (SollstundenFremdleistungenAusProjekt == 0 && Gewerk.RechenbasisGewerk != null && Gewerk.RechenbasisGewerk.RechenbasisEnum == RechenbasisEnum.Standard)
            {
                return 0;
            }
            return this.Gewerk.RechenbasisGewerk.AbarbeitungsgradFremdleistungen(this, this.Parent.Projekt, this.Parent.Context, stichtag);
        }

        public decimal LeistungBisHeuteErloes
        {
            // Earned revenue as the progress share of the contract sum, rounded: 40 % of 10000
            // gives 4000.
            get => Math.Round(this.Abarbeitungsgrad * SollBetragSumme / 100, 0);
            set { }
        }

        public decimal LeistungBisHeuteErloesStichtag(DateTime stichtag) => Math.Round(this.AbarbeitungsgradStichtag(stichtag) * SollBetragSumme / 100, 0);

        public decimal LeistungBisHeuteSollkosten
        {
            // Target cost of work done, based on the amount after margin: 40 % of 8500 gives 3400.
            get => Math.Round(this.Abarbeitungsgrad * SollBetragSummeNachDeckungsbeitrag / 100, 0);
            set { }
        }

        private bool AufwandSollBerechnet { get; set; }
        private decimal _AufwandSoll;
        /// <summary>
        /// Planned own-work effort for this Gewerk, summed from Taetigkeiten flagged
        /// IstEigenleistung across all Projektobjekte of the parent's project. It is computed on
        /// the first read and then cached in this instance, so later database changes are not
        /// picked up. Needs Parent.Context, Parent.Projekt and Gewerk.
        /// </summary>
        private decimal AufwandSoll
        {
            get
            {
                if (!AufwandSollBerechnet)
                {
                    _AufwandSoll = 0;
                    // Runs one query per Projektobjekt of the project.
                    foreach (var po in Parent.Context.Projektobjekte.Where(c => c.Projekt.ID == Parent.Projekt.ID).ToList())
                    {
                        var aufwand = Parent.Context.Taetigkeiten.Where(c => c.IstEigenleistung == true && c.Projektobjekt.ID == po.ID && c.Gewerk != null && c.Gewerk.ID == this.Gewerk.ID).Select(c => c.AufwandSoll).ToList();
                        if (aufwand != null)
                        {
                            _AufwandSoll += (decimal)aufwand.Sum();
                        }
                    }
                    AufwandSollBerechnet = true;
                }
                return _AufwandSoll;
            }
        }



        public decimal SollkostenArbeit
        {
            // Target labour cost of work done: 40 % of an effort of 200 at a MittellohnSoll of 50
            // gives 4000.
            get => Math.Round((this.Abarbeitungsgrad / 100) * AufwandSoll * Parent.Kostenrechnung.MittellohnSoll, 0);
            set { }
        }

        public decimal SollkostenMaterial
        {
            // Material is what remains of the target cost after external and labour costs: 3400 -
            // 1000 - 2000 = 400. It can go negative.
            get => LeistungBisHeuteSollkosten - IstkostenFremdleistung - SollkostenArbeit;
            set { }
        }

        public decimal KostenSummePrognose
        {
            // Forecast as the external cost share plus the five recorded actual cost amounts,
            // rounded to whole units.
            get => Math.Round((IstkostenFremdleistung + KostenSummeArbeitsleistung + KostenSummeLeistungsgeraete + KostenSummeMaterial + KostenSummeVorhaltegeraete + KostenSummeArbeitsleistungUnproduktiv), 0);
            set { }
        }
    }
}
