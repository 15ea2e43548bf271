/*
 * Shows one construction daily report, or all of one project's reports in a date range merged into
 * one view, and prints either to a Word document from a template. The single-report constructor
 * binds each report list straight from the database, while the range constructor loads the reports
 * newest first and passes them to the ...Aggregiert methods. Each of those starts from the newest
 * report and folds older reports in by a matching key. The hour labels and the hour strings kept
 * for printing are computed from the bound staff lists, so the lists must be bound first. Printing
 * reads the bound lists back from their ItemsSource, turns them into positional string tables with
 * a replacement dictionary, and calls WordXDoc.Print; the template is chosen by whether the start
 * and end dates are equal.
 */
using Bauplanung.Model;
using System.Collections.Generic;
using Telerik.Windows.Controls;
using Xceed.Document.NET;
using Xceed.Words.NET;
using Melmelix.Logic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System;
using Melmelix.Model;
using System.Data.Entity;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Bauplanung.Views.Tagesberichte
{
    public partial class AnsichtTagesbericht : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Row model for lstGeleistet: one parent row per Projektobjekt followed by indented child
        /// rows for its Taetigkeiten. Every numeric value is kept as a preformatted string, so the
        /// list and the print tables can both use it without further formatting.
        /// </summary>
        private class Geleistet
        {
            public string Bezeichnung { get; set; }
            public string Kuerzel { get; set; }
            public string GeleistetGestern { get; set; }
            public string GeleistetHeute { get; set; }
            public string Material { get; set; }
            public string Menge { get; set; }
            public string Einheit { get; set; }
            /// <summary>
            /// For parent rows this is the Projektobjekt's own brush; child rows get a new white
            /// brush. ContainerStatusChanged later paints the row with it.
            /// </summary>
            public Brush Color { get; set; }
            /// <summary>
            /// Drives every ...Druck property below: for rows that are not Eigenleistung, those
            /// properties return an empty string, so the print columns stay blank for them.
            /// </summary>
            public bool IstEigenleistung { get; set; }
            /// <summary>
            /// Derived from ELSichtbar rather than IstEigenleistung. Parent rows set ELSichtbar to
            /// false and so hide the Eigenleistung element, while child rows keep the default of
            /// true.
            /// </summary>
            public Visibility ELVisibility
            {
                get
                {
                    if (ELSichtbar)
                        return Visibility.Visible;
                    else
                        return Visibility.Collapsed;
                }
            }
            /// <summary>
            /// Print cell for the Eigenleistung column: "X" when set, otherwise an empty cell.
            /// </summary>
            public string ELString
            {
                get { if (IstEigenleistung) return "X"; else return ""; }
            }
            public string TB_Gesamtsoll { get; set; }
            public string TB_Restsoll { get; set; }
            public Visibility GesamtVisibility { get; set; }
            public string TB_Eigensoll { get; set; }
            public string TB_EigensollRest { get; set; }
            public Visibility EigenVisibility { get; set; }
            /// <summary>
            /// Print-only copy of TB_Eigensoll, blank unless the row is Eigenleistung. Parent rows
            /// never set IstEigenleistung, so this is always blank for them.
            /// </summary>
            public string TB_EigensollDruck
            {
                get
                {
                    if (IstEigenleistung)
                        return TB_Eigensoll;
                    else
                        return "";
                }
            }
            public string TB_EigensollRestDruck
            {
                get
                {
                    if (IstEigenleistung)
                        return TB_EigensollRest;
                    else
                        return "";
                }
            }
            public string TB_ErbrachteStundenSoll { get; set; }
            public string TB_ErbrachteStundenIst { get; set; }
            public string TB_ErbrachteStundenSollDruck
            {
                get
                {
                    if (IstEigenleistung)
                        return TB_ErbrachteStundenSoll;
                    else
                        return "";
                }
            }
            public string TB_ErbrachteStundenIstDruck
            {
                get
                {
                    if (IstEigenleistung)
                        return TB_ErbrachteStundenIst;
                    else
                        return "";
                }
            }
            /// <summary>
            /// Ratio of target hours to actual hours for this row, rounded to two places. Example:
            /// Soll "12" and Ist "8" give 12 / 8 = 1.5. If Ist is "0", the result is an empty
            /// string instead of a division by zero.
            /// </summary>
            public string Effektivitaet
            {
                get
                {
                    if (String.IsNullOrEmpty(TB_ErbrachteStundenSoll) || String.IsNullOrEmpty(TB_ErbrachteStundenIst))
                        return "";

                    var soll = Convert.ToDouble(TB_ErbrachteStundenSoll);
                    var ist = Convert.ToDouble(TB_ErbrachteStundenIst);

                    // An exact comparison with 0 is enough here because the value was parsed from
                    // a string that the code itself wrote from a double.
                    if (ist == 0)
                        return "";
                    else
                        return Math.Round(soll / ist, 2).ToString();
                }
            }
            /// <summary>
            /// Print column for the row ratio, blank unless the row is Eigenleistung.
            /// </summary>
            public string EffektivitaetDruck
            {
                get
                {
                    if (IstEigenleistung)
                        return Effektivitaet;
                    else
                        return "";
                }
            }
            /// <summary>
            /// Set only by LeseLeistungen; the aggregated rows leave it null.
            /// </summary>
            public Gewerk Gewerk { get; set; }
            /// <summary>
            /// Defaults to true so that Taetigkeit rows show the Eigenleistung element. Only the
            /// Projektobjekt rows switch it off.
            /// </summary>
            public bool ELSichtbar { get; set; } = true;
        }

        /// <summary>
        /// Overall Soll/Ist ratio over all Eigenleistung Taetigkeiten, set by LeseLeistungen or
        /// VorgaengeAggregiert. It stays 0 when either sum is not positive, and is then printed as
        /// "0".
        /// </summary>
        private double Effektivitaet { get; set; }
        /// <summary>
        /// The four hour strings are written only by the SetStunden... methods and are read only by
        /// DruckenReplacements. NP holds the non-productive staff hours and P the productive staff
        /// hours.
        /// </summary>
        private string StundenZeitraumNP { get; set; }
        private string StundenGesamtNP { get; set; }
        private string StundenZeitraumP { get; set; }
        private string StundenGesamtP { get; set; }
        /// <summary>
        /// Needed for printing: DruckenReplacements and the output file name both dereference
        /// Tagesbericht.Projekt. The single-report constructor always sets it, but the range
        /// constructor sets it only when at least one report was found.
        /// </summary>
        private Tagesbericht Tagesbericht { get; set; }
        /// <summary>
        /// Stored as short-date strings. DruckenLang_Click compares them as strings, which means
        /// equal calendar days select the short template.
        /// </summary>
        private String DatumVon { get; set; }
        private String DatumBis { get; set; }

        /// <summary>
        /// Precondition: a Tagesbericht with this ID must exist. Otherwise FirstOrDefault yields
        /// null, and reading Datum a few lines later throws a NullReferenceException.
        /// </summary>
        public AnsichtTagesbericht(long tagesberichtID)
        {
            InitializeComponent();
            // Subscribed before any ItemsSource is assigned, so the handler already sees the first
            // container generation for lstGeleistet.
            lstGeleistet.ItemContainerGenerator.StatusChanged += ContainerStatusChanged;
            using (var context = new DBContext())
            {
                var tagesbericht = context.Tagesberichte.Include("Projekt")
                    .Where(c => c.ID == tagesberichtID)
                    .FirstOrDefault();

                Tagesbericht = tagesbericht;

                // DatumVon and DatumBis are identical for a single report, so printing from this
                // view always takes the short template.
                DatumVon = tagesbericht.Datum.ToShortDateString();
                DatumBis = tagesbericht.Datum.ToShortDateString();

                // The report entity itself becomes the data context of the grid. The range
                // constructor does not do this and fills txtDatum, txtProjekt and txtProjektnummer
                // by hand instead.
                mainGrid.DataContext = tagesbericht;
                // Each list is materialised with ToList before the context is disposed, and the
                // navigation properties the view needs are eagerly loaded by Include. The
                // SetStunden methods also cast ItemsSource back to List<PersonalTagesbericht>,
                // which only succeeds because of ToList.
                lstPersonalNichtProduktiv.ItemsSource = context.PersonalTagesberichte.Include("Gewerk").Include("PersonalTyp")
                    .Where(c => c.IstProduktiv == false && c.Tagesbericht.ID == tagesberichtID)
                    .OrderBy(c => c.Name).ToList();
                lstPersonalProduktiv.ItemsSource = context.PersonalTagesberichte.Include("PersonalTyp")
                    .Where(c => c.IstProduktiv == true && c.Tagesbericht.ID == tagesberichtID)
                    .OrderBy(c => c.Name).ToList();
                lstFremdfirmen.ItemsSource = context.Fremdfirmen.Include("Gewerk")
                    .Where(c => c.Tagesbericht.ID == tagesberichtID)
                    .OrderBy(c => c.Name).ToList();
                lstGeraete.ItemsSource = context.Geraete.Include("Gewerk").Include("VorhaltegeraetTyp").Include("VorhaltegeraetTyp.EinheitVorhaltegeraet")
                    .Where(c => c.Tagesbericht.ID == tagesberichtID)
                    .OrderBy(c => c.VorhaltegeraetTyp.Bezeichnung).ToList();
                lstLeistungsGeraete.ItemsSource = context.Leistungsgeraete.Include("Gewerk").Include("LeistungsgeraetTyp").Include("LeistungsgeraetTyp.EinheitLeistungsgeraet")
                    .Where(c => c.Tagesbericht.ID == tagesberichtID)
                    .OrderBy(c => c.LeistungsgeraetTyp.Bezeichnung).ToList();

                // Also sets Effektivitaet and lblEffektivitaet as a side effect.
                lstGeleistet.ItemsSource = LeseLeistungen(context, tagesberichtID);

                // Runs after both staff lists are bound, because the day hours are summed from
                // lstPersonalProduktiv and lstPersonalNichtProduktiv.
                SetStundenProduktiv(tagesbericht);
                SetStundenNichtProduktiv(tagesbericht);
            }
        }

        /// <summary>
        /// Builds the merged view for one project between datumVon and datumBis, with both days
        /// included in the range. An empty range leaves every list empty and Tagesbericht null.
        /// </summary>
        public AnsichtTagesbericht(long projektID, DateTime datumVon, DateTime datumBis)
        {
            InitializeComponent();

            DatumVon = datumVon.ToShortDateString();
            DatumBis = datumBis.ToShortDateString();

            lstGeleistet.ItemContainerGenerator.StatusChanged += ContainerStatusChanged;
            using (var context = new DBContext())
            {
                // Sorted newest first. Every aggregation method and both SetStunden overloads
                // treat First() as the newest report, so this ordering is needed.
                var berichte = context.Tagesberichte.Include("Projekt")
                    .Where(c => c.Projekt.ID == projektID && c.Datum >= datumVon && c.Datum <= datumBis)
                    .OrderByDescending(c => c.Datum)
                    .ToList();

                // The search opens this view only for a range that holds a report, so Tagesbericht
                // is set here; printing needs it and its Projekt.
                if (berichte != null && berichte.Count() > 0)
                {
                    Tagesbericht = berichte.FirstOrDefault();
                }

                // Each aggregation method receives the same list and context. Because the context
                // is still open, every query inside them runs before it is disposed.
                lstGeleistet.ItemsSource = VorgaengeAggregiert(berichte, context);
                lstPersonalProduktiv.ItemsSource = PersonalProduktivAggregiert(berichte, context);
                lstPersonalNichtProduktiv.ItemsSource = PersonalNichtProduktivAggregiert(berichte, context);
                lstGeraete.ItemsSource = GeraeteAggregiert(berichte, context);
                lstLeistungsGeraete.ItemsSource = LeistungsGeraeteAggregiert(berichte, context);
                lstFremdfirmen.ItemsSource = FremdfirmenAggregiert(berichte, context);

                // With no DataContext set in this constructor, the header labels are filled
                // directly. The project name and number come from two separate queries on the same
                // ID.
                txtDatum.Content = datumVon.ToShortDateString() + " - " + datumBis.ToShortDateString();
                txtProjekt.Content = context.Projekte.Where(c => c.ID == projektID).Select(c => c.Bezeichnung).FirstOrDefault();
                txtProjektnummer.Content = context.Projekte.Where(c => c.ID == projektID).Select(c => c.Nummer).FirstOrDefault();

                // Must follow the assignment of the staff ItemsSource lists above, because the
                // period hours are summed from those aggregated lists.
                SetStundenProduktiv(berichte);
                SetStundenNichtProduktiv(berichte);
            }
        }

        /// <summary>
        /// The period hours are the sum of Arbeitszeit over the aggregated productive staff list,
        /// rounded to two places. Example: two people with 8 and 7.5 hours give 15.5. The total
        /// comes from the newest report's running total since the start.
        /// </summary>
        private void SetStundenProduktiv(List<Tagesbericht> tagesberichte)
        {
            // An empty range leaves the label and both hour strings untouched, so the print
            // replacements for them stay null.
            if (tagesberichte == null || tagesberichte.Count() == 0)
                return;

            double zeitraum = 0;

            var personal = lstPersonalProduktiv.ItemsSource as List<PersonalTagesbericht>;
            if (personal != null)
                zeitraum = Math.Round(personal.Sum(c => c.Arbeitszeit), 2);

            // The running total is taken from the newest report only, because that report already
            // holds the sum since the start; adding up the reports would count hours more than
            // once.
            var gesamt = Math.Round(tagesberichte.First().AufwandProduktivSummeSeitBeginn, 2);
            lblStundenProduktiv.Content = "Stunden im Zeitraum: " + zeitraum + ", Stunden gesamt: " + gesamt;

            // Both values are stored as strings with the same rounding as the label, so the
            // printed figures match what is shown on screen.
            StundenGesamtP = gesamt.ToString();
            StundenZeitraumP = zeitraum.ToString();
        }

        /// <summary>
        /// Same calculation as the productive overload, using the non-productive staff list and
        /// AufwandNichtProduktivSummeSeitBeginn.
        /// </summary>
        private void SetStundenNichtProduktiv(List<Tagesbericht> tagesberichte)
        {
            if (tagesberichte == null || tagesberichte.Count() == 0)
                return;

            double zeitraum = 0;

            var personal = lstPersonalNichtProduktiv.ItemsSource as List<PersonalTagesbericht>;
            if (personal != null)
                zeitraum = Math.Round(personal.Sum(c => c.Arbeitszeit), 2);

            var gesamt = Math.Round(tagesberichte.First().AufwandNichtProduktivSummeSeitBeginn, 2);
            lblStundenNichtProduktiv.Content = "Stunden im Zeitraum: " + zeitraum + ", Stunden gesamt: " + gesamt;

            StundenGesamtNP = gesamt.ToString();
            StundenZeitraumNP = zeitraum.ToString();
        }

        /// <summary>
        /// Single-report version: the sum of that day's productive staff hours, next to the
        /// report's own running total. It has no empty check, because the constructor has already
        /// dereferenced the report.
        /// </summary>
        private void SetStundenProduktiv(Tagesbericht tagesbericht)
        {
            double tag = 0;

            var personal = lstPersonalProduktiv.ItemsSource as List<PersonalTagesbericht>;
            if (personal != null)
                tag = Math.Round(personal.Sum(c => c.Arbeitszeit), 2);

            // Rounded to two places like the day sum, and stored in StundenGesamtP so that the
            // printed value matches the label.
            var gesamt = Math.Round(tagesbericht.AufwandProduktivSummeSeitBeginn, 2);
            lblStundenProduktiv.Content = "Stunden am Tag: " + tag + ", Stunden gesamt: " + gesamt;

            StundenGesamtP = gesamt.ToString();
            StundenZeitraumP = tag.ToString();
        }

        /// <summary>
        /// Same as the productive single-report overload, using the non-productive list and the
        /// report's non-productive running total.
        /// </summary>
        private void SetStundenNichtProduktiv(Tagesbericht tagesbericht)
        {
            double tag = 0;

            var personal = lstPersonalNichtProduktiv.ItemsSource as List<PersonalTagesbericht>;
            if (personal != null)
                tag = Math.Round(personal.Sum(c => c.Arbeitszeit), 2);

            var gesamt = Math.Round(tagesbericht.AufwandNichtProduktivSummeSeitBeginn, 2);
            lblStundenNichtProduktiv.Content = "Stunden am Tag: " + tag + ", Stunden gesamt: " + gesamt;

            StundenGesamtNP = gesamt.ToString();
            StundenZeitraumNP = tag.ToString();
        }

        /// <summary>
        /// Merges Projektobjekte and their Taetigkeiten across reports, matching them by TB_Quelle.
        /// The instance seen first, which comes from the newest report, is kept, and the matches
        /// from older reports add their Soll and Ist hours (and for Taetigkeiten also their Menge)
        /// onto it. It then builds the same parent/child rows as LeseLeistungen and computes the
        /// overall Eigenleistung ratio.
        /// </summary>
        private List<Geleistet> VorgaengeAggregiert(List<Tagesbericht> tagesberichte, DBContext context)
        {
            var leistungen = new List<Geleistet>();

            if (tagesberichte == null || tagesberichte.Count() == 0)
                return leistungen;

            // Keeps one instance per TB_Quelle. The hour sums are added onto these loaded
            // instances.
            var aggregierteVorgaenge = new List<Projektobjekt>();
            // Maps a Projektobjekt's TB_Quelle to the merged Taetigkeiten listed under it.
            // Taetigkeiten are matched across all lists by their own TB_Quelle.
            var resTaetigkeiten = new Dictionary<long, List<Taetigkeit>>();

            foreach (var bericht in tagesberichte)
            {
                var vorgaenge = context.Projektobjekte.Where(c => c.Tagesbericht.ID == bericht.ID);

                // Reports arrive newest first, so a later match always comes from an older report.
                foreach (var vorgang in vorgaenge)
                {
                    // Aggregieren des Vorgangs
                    if (aggregierteVorgaenge.Where(c => c.TB_Quelle == vorgang.TB_Quelle).Count() == 0)
                        aggregierteVorgaenge.Add(vorgang);
                    else
                    {
                        // Example: Soll 4 on the newest day and 6 on an earlier day gives 10 on
                        // the kept instance.
                        var vorhandenerVorgang = aggregierteVorgaenge.Where(c => c.TB_Quelle == vorgang.TB_Quelle).FirstOrDefault();
                        vorhandenerVorgang.TB_ErbrachteStundenSoll += vorgang.TB_ErbrachteStundenSoll;
                        vorhandenerVorgang.TB_ErbrachteStundenIst += vorgang.TB_ErbrachteStundenIst;
                        // Overwritten on every match rather than summed. Since older reports come
                        // later, the value from the oldest report in the range is the one that
                        // remains, which is the progress reached before the range began.
                        vorhandenerVorgang.TB_GeleistetVorher = vorgang.TB_GeleistetVorher;
                    }


                    // Materialised with ToList, so the Taetigkeiten of this Projektobjekt are
                    // fully loaded before the merge loop below runs.
                    var taetigkeiten = context.Taetigkeiten
                        .Include("Gewerk").Include("GewaehltesMaterial").Include("GewaehltesMaterial.EinheitMaterial")
                        .Where(c => c.Projektobjekt.ID == vorgang.ID)
                        .OrderBy(c => c.Sortiernummer).ToList();

                    foreach (var taetigkeit in taetigkeiten)
                    {
                        // Flattens all groups so that a Taetigkeit is matched across every
                        // Projektobjekt key, not only under the current one. The list is rebuilt
                        // for each Taetigkeit, so Taetigkeiten added earlier in this loop are
                        // included too.
                        var alleTaetigkeiten = resTaetigkeiten.SelectMany(d => d.Value).ToList();

                        if (alleTaetigkeiten.Where(c => c.TB_Quelle == taetigkeit.TB_Quelle).Count() == 0)
                        {
                            // The list for a key is created on the first Taetigkeit under it. A
                            // Projektobjekt without Taetigkeiten never gets an entry, and the
                            // continue below skips it.
                            if (!resTaetigkeiten.ContainsKey(vorgang.TB_Quelle))
                                resTaetigkeiten.Add(vorgang.TB_Quelle, new List<Taetigkeit>());

                            resTaetigkeiten[vorgang.TB_Quelle].Add(taetigkeit);
                        }
                        else
                        {
                            // The match may sit under a different Projektobjekt key than the
                            // current one; the sums always go onto the instance that was stored
                            // first.
                            var vorhandeneTaetigkeit = alleTaetigkeiten.Where(c => c.TB_Quelle == taetigkeit.TB_Quelle).FirstOrDefault();
                            vorhandeneTaetigkeit.TB_ErbrachteStundenSoll += taetigkeit.TB_ErbrachteStundenSoll;
                            vorhandeneTaetigkeit.TB_ErbrachteStundenIst += taetigkeit.TB_ErbrachteStundenIst;
                            // As with the Projektobjekt, the oldest report's TB_GeleistetVorher
                            // remains, while Menge and both hour values are added up.
                            vorhandeneTaetigkeit.TB_GeleistetVorher = taetigkeit.TB_GeleistetVorher;
                            vorhandeneTaetigkeit.Menge += taetigkeit.Menge;
                               
                        }
                    }
                }
            }

            // Running Soll and Ist totals over the Eigenleistung Taetigkeiten only, used for the
            // overall ratio at the end.
            double soll = 0;
            double ist = 0;
            // Merged rows are shown by Sortiernummer, which is read from the instance of the
            // newest report.
            foreach (var vorgang in aggregierteVorgaenge.OrderBy(c => c.Sortiernummer))
            {
                // Parent row: ELSichtbar false hides the Eigenleistung element, and GeleistetHeute
                // is the Abarbeitungsgrad truncated toward zero by Convert.ToInt32 with banker's
                // rounding (so 62.5 shows 62).
                leistungen.Add(new Geleistet
                {
                    Bezeichnung = vorgang.Bezeichnung,
                    GeleistetGestern = vorgang.TB_GeleistetVorher.ToString(),
                    GeleistetHeute = Convert.ToInt32(vorgang.Abarbeitungsgrad).ToString(),
                    TB_Gesamtsoll = Math.Round(vorgang.TB_Gesamtsoll, 1).ToString(),
                    TB_ErbrachteStundenIst = vorgang.TB_ErbrachteStundenIst.ToString(),
                    TB_ErbrachteStundenSoll = vorgang.TB_ErbrachteStundenSoll.ToString(),
                    TB_Restsoll = vorgang.TB_Restsoll.ToString(),
                    TB_Eigensoll = vorgang.EigenSoll.ToString(),
                    TB_EigensollRest = vorgang.EigenSollRest.ToString(),
                    Color = vorgang.Color,
                    ELSichtbar = false,
                    GesamtVisibility = Visibility.Visible
                });

                // A Projektobjekt without Taetigkeiten gets only its parent row.
                if (!resTaetigkeiten.ContainsKey(vorgang.TB_Quelle))
                    continue;
                
                foreach (var unterpunkt in resTaetigkeiten[vorgang.TB_Quelle])
                {
                    string einheit = "";
                    if (unterpunkt.GewaehltesMaterial != null && unterpunkt.GewaehltesMaterial.EinheitMaterial != null)
                    {
                        einheit = unterpunkt.GewaehltesMaterial.EinheitMaterial.Bezeichnung;
                    }

                    
                    
                    // Child row, indented by five spaces in the name. A Menge of 0 is shown as an
                    // empty cell, and the rest value is AufwandSoll minus the achieved percentage
                    // of it, rounded to one place. Example: AufwandSoll 40 and Geleistet 25 give
                    // 40 - 10 = 30.
                    leistungen.Add(new Geleistet
                    {
                        Bezeichnung = "     " + unterpunkt.Bezeichnung,
                        GeleistetGestern = unterpunkt.TB_GeleistetVorher.ToString(),
                        GeleistetHeute = unterpunkt.Geleistet.ToString(),
                        Kuerzel = unterpunkt.GewaehltesMaterial == null ? "" : unterpunkt.GewaehltesMaterial.Kuerzel,
                        Menge = unterpunkt.Menge == 0 ? "" : unterpunkt.Menge.ToString(),
                        Material = unterpunkt.GewaehltesMaterial == null ? "" : unterpunkt.GewaehltesMaterial.Bezeichnung,
                        Einheit = einheit,
                        Color = new SolidColorBrush(Colors.White),
                        TB_Gesamtsoll = Math.Round(unterpunkt.TB_Gesamtsoll, 1).ToString(),
                        TB_ErbrachteStundenIst = unterpunkt.TB_ErbrachteStundenIst.ToString(),
                        TB_ErbrachteStundenSoll = unterpunkt.TB_ErbrachteStundenSoll.ToString(),
                        TB_Restsoll = unterpunkt.TB_Restsoll.ToString(),
                        IstEigenleistung = unterpunkt.IstEigenleistung,
                        TB_Eigensoll = unterpunkt.AufwandSoll.ToString(),
                        TB_EigensollRest = Math.Round(unterpunkt.AufwandSoll - unterpunkt.AufwandSoll * unterpunkt.Geleistet / 100, 1).ToString(),
                        EigenVisibility = unterpunkt.IstEigenleistung ? Visibility.Visible : Visibility.Collapsed
                    }); ;

                    // Only Eigenleistung Taetigkeiten count toward the overall ratio. Parent rows
                    // never add to it.
                    if (unterpunkt.IstEigenleistung)
                    {
                        soll += unterpunkt.TB_ErbrachteStundenSoll;
                        ist += unterpunkt.TB_ErbrachteStundenIst;
                    }
                }
            }

            // Both sums must be positive. Otherwise the label keeps its text and Effektivitaet
            // stays 0. Example: Soll 30 and Ist 24 give 1.25.
            if (soll > 0 && ist > 0)
            {
                this.lblEffektivitaet.Content = "Effektivität: " + (Math.Round(soll / ist, 2)).ToString();
                Effektivitaet = Math.Round(soll / ist, 2);
            }

            return leistungen;
        }

        /// <summary>
        /// Uses the newest report's subcontractors as the base and adds the AnzahlArbeiter of
        /// same-named firms from older reports. Firms that appear only in older reports are
        /// appended. Names are compared exactly, so a difference in case or spelling makes a
        /// separate row.
        /// </summary>
        private List<Fremdfirma> FremdfirmenAggregiert(List<Tagesbericht> tagesberichte, DBContext context)
        {
            List<Fremdfirma> result = new List<Fremdfirma>();

            if (tagesberichte == null || tagesberichte.Count() == 0)
                return result;

            // First() is the newest report, because the range constructor sorts by date
            // descending.
            var letzterBericht = tagesberichte.First();

            result = context.Fremdfirmen.Include("Gewerk")
                        .Where(c => c.Tagesbericht.ID == letzterBericht.ID)
                        .OrderBy(c => c.Name).ToList();

            // Excludes the base report by ID so that its firms are not counted twice.
            var berichte = tagesberichte.Where(c => c.ID != letzterBericht.ID);

            foreach (var bericht in berichte)
            {
                var fremdfirmen = context.Fremdfirmen.Include("Gewerk")
                           .Where(c => c.Tagesbericht.ID == bericht.ID)
                           .OrderBy(c => c.Name).ToList();

                foreach (var firma in fremdfirmen)
                {
                    // Example: "Firma A" with 3 workers in the newest report and 2 in an older one
                    // ends with 5.
                    if (result.Where(c => c.Name == firma.Name).Count() > 0)
                    {
                        var vorhandeneFirma = result.Where(c => c.Name == firma.Name).FirstOrDefault();
                        vorhandeneFirma.AnzahlArbeiter += firma.AnzahlArbeiter;
                    }
                    else
                        result.Add(firma);
                }
            }

            // Re-sorted by name because appended firms arrive in per-report order after the base
            // rows.
            return result.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Equipment is not summed. Each VorhaltegeraetTyp keeps only the entry from the newest
        /// report that contains it, and older entries of the same type are dropped.
        /// </summary>
        private List<Geraet> GeraeteAggregiert(List<Tagesbericht> tagesberichte, DBContext context)
        {
            List<Geraet> result = new List<Geraet>();

            if (tagesberichte == null || tagesberichte.Count() == 0)
                return result;

            var letzterBericht = tagesberichte.First();

            // The context is still open, so the Includes load every navigation that the print
            // table reads, including the unit of the equipment type.
            result = context.Geraete.Include("Gewerk").Include("VorhaltegeraetTyp").Include("VorhaltegeraetTyp.EinheitVorhaltegeraet")
                        .Where(c => c.Tagesbericht.ID == letzterBericht.ID).ToList();

            var berichte = tagesberichte.Where(c => c.ID != letzterBericht.ID);

            foreach (var bericht in berichte)
            {
                var geraete = context.Geraete.Include("Gewerk").Include("VorhaltegeraetTyp").Include("VorhaltegeraetTyp.EinheitVorhaltegeraet")
                                .Where(c => c.Tagesbericht.ID == bericht.ID)
                                .OrderBy(c => c.VorhaltegeraetTyp.Bezeichnung).ToList();

                foreach (var geraet in geraete)
                {
                    // Compares the VorhaltegeraetTyp objects by reference. Within one DBContext,
                    // Entity Framework returns a single instance per key, so equal types match.
                    // Example: an excavator type in the newest and an older report appears once,
                    // with the newest Menge.
                    if (result.Where(c => c.VorhaltegeraetTyp == geraet.VorhaltegeraetTyp).Count() <= 0)
                    {
                        result.Add(geraet);
                    }
                }
            }

            // Sorted by type name, because types found only in older reports are appended in
            // report order.
            return result.OrderBy(c => c.VorhaltegeraetTyp.Bezeichnung).ToList();
        }

        /// <summary>
        /// Merges performance equipment by LeistungsgeraetTyp.ID and adds up Menge. Types found
        /// only in older reports are appended.
        /// </summary>
        private List<Leistungsgeraet> LeistungsGeraeteAggregiert(List<Tagesbericht> tagesberichte, DBContext context)
        {
            var result = new List<Leistungsgeraet>();

            if (tagesberichte == null || tagesberichte.Count() == 0)
                return result;

            var letzterBericht = tagesberichte.First();

            result = context.Leistungsgeraete.Include("Gewerk").Include("LeistungsgeraetTyp")
                .Where(c => c.Tagesbericht.ID == letzterBericht.ID).ToList();

            var berichte = tagesberichte.Where(c => c.ID != letzterBericht.ID);

            foreach (var bericht in berichte)
            {
                var geraete = context.Leistungsgeraete.Include("Gewerk").Include("LeistungsgeraetTyp")
                    .Where(c => c.Tagesbericht.ID == bericht.ID)
                    .OrderBy(c => c.LeistungsgeraetTyp.Bezeichnung).ToList();

                foreach (var geraet in geraete)
                {
                    // Compared by ID rather than by reference. A LeistungsgeraetTyp of null would
                    // throw here, because .ID is read without a null check.
                    if (result.Where(c => c.LeistungsgeraetTyp.ID == geraet.LeistungsgeraetTyp.ID).Count() > 0)
                    {
                        var vorhandenesGeraet = result.Where(c => c.LeistungsgeraetTyp.ID == geraet.LeistungsgeraetTyp.ID).FirstOrDefault();
                        // Example: Menge 120 in the newest report and 80 in an older one gives
                        // 200.
                        vorhandenesGeraet.Menge += geraet.Menge;
                    }
                    else
                        result.Add(geraet);
                }
            }

            // Sorted by the LeistungsgeraetTypBezeichnung property of the entity, not by the
            // included type's Bezeichnung.
            return result.OrderBy(c => c.LeistungsgeraetTypBezeichnung).ToList();
        }

        /// <summary>
        /// Merges productive staff by Name and adds up Arbeitszeit. The sum of these merged hours
        /// is the period value that SetStundenProduktiv shows.
        /// </summary>
        private List<PersonalTagesbericht> PersonalProduktivAggregiert(List<Tagesbericht> tagesberichte, DBContext context)
        {
            var result = new List<PersonalTagesbericht>();

            if (tagesberichte == null || tagesberichte.Count() == 0)
                return result;

            // The newest report supplies the base rows and their loaded PersonalTyp and Gewerk.
            var letzterBericht = tagesberichte.First();

            result = context.PersonalTagesberichte.Include("PersonalTyp").Include("Gewerk")
                        .Where(c => c.IstProduktiv == true && c.Tagesbericht.ID == letzterBericht.ID).ToList();

            var berichte = tagesberichte.Where(c => c.ID != letzterBericht.ID);

            foreach (var bericht in berichte)
            {
                // Older reports are loaded without Includes. The rows appended from them carry
                // only what the query itself returns.
                var listPersonal = context.PersonalTagesberichte
                    .Where(c => c.IstProduktiv == true && c.Tagesbericht.ID == bericht.ID)
                    .OrderBy(c => c.Name).ToList();

                foreach (var person in listPersonal)
                {
                    // Example: one name with 8 hours in each of three reports ends as a single row
                    // with 24 hours.
                    if (result.Where(c => c.Name == person.Name).Count() > 0)
                    {
                        var vorhandenePerson = result.Where(c => c.Name == person.Name).FirstOrDefault();
                        vorhandenePerson.Arbeitszeit += person.Arbeitszeit;
                    }
                    else
                        result.Add(person);
                }
            }

            return result.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Non-productive counterpart of PersonalProduktivAggregiert: the same merge by Name over
        /// the rows with IstProduktiv false.
        /// </summary>
        private List<PersonalTagesbericht> PersonalNichtProduktivAggregiert(List<Tagesbericht> tagesberichte, DBContext context)
        {
            var result = new List<PersonalTagesbericht>();

            if (tagesberichte == null || tagesberichte.Count() == 0)
                return result;

            var letzterBericht = tagesberichte.First();

            result = context.PersonalTagesberichte.Include("PersonalTyp").Include("Gewerk")
                        .Where(c => c.IstProduktiv == false && c.Tagesbericht.ID == letzterBericht.ID).ToList();

            var berichte = tagesberichte.Where(c => c.ID != letzterBericht.ID);

            foreach (var bericht in berichte)
            {
                var listPersonal = context.PersonalTagesberichte
                    .Where(c => c.IstProduktiv == false && c.Tagesbericht.ID == bericht.ID)
                    .OrderBy(c => c.Name).ToList();

                foreach (var person in listPersonal)
                {
                    if (result.Where(c => c.Name == person.Name).Count() > 0)
                    {
                        var vorhandenePerson = result.Where(c => c.Name == person.Name).FirstOrDefault();
                        vorhandenePerson.Arbeitszeit += person.Arbeitszeit;
                    }
                    else
                        result.Add(person);
                }
            }

            return result.OrderBy(c => c.Name).ToList();
        }

        /// <summary>
        /// Builds the rows for a single report: each Projektobjekt by Sortiernummer, followed by
        /// its Taetigkeiten by Sortiernummer. Unlike the aggregated version, it also fills Gewerk.
        /// As a side effect it sets lblEffektivitaet and Effektivitaet.
        /// </summary>
        private List<Geleistet> LeseLeistungen(DBContext context, long tagesberichtID)
        {
            List<Geleistet> leistungen = new List<Geleistet>();
            // Not materialised: the query is enumerated by the foreach below, while a nested
            // Taetigkeiten query runs for each item.
            var projektobjekte = context.Projektobjekte.Where(c => c.Tagesbericht.ID == tagesberichtID).OrderBy(c => c.Sortiernummer);
            // Running Soll and Ist totals over the Eigenleistung Taetigkeiten only, used for the
            // overall ratio at the end.
            double soll = 0;
            double ist = 0;
            foreach (var vorgang in projektobjekte)
            {
                leistungen.Add(new Geleistet
                {
                    Bezeichnung = vorgang.Bezeichnung,
                    GeleistetGestern = vorgang.TB_GeleistetVorher.ToString(),
                    GeleistetHeute = Convert.ToInt32(vorgang.Abarbeitungsgrad).ToString(),
                    TB_Gesamtsoll = Math.Round(vorgang.TB_Gesamtsoll, 1).ToString(),
                    TB_Eigensoll = vorgang.EigenSoll.ToString(),
                    TB_EigensollRest = vorgang.EigenSollRest.ToString(),
                    TB_ErbrachteStundenIst = vorgang.TB_ErbrachteStundenIst.ToString(),
                    TB_ErbrachteStundenSoll = vorgang.TB_ErbrachteStundenSoll.ToString(),
                    TB_Restsoll = vorgang.TB_Restsoll.ToString(),
                    Color = vorgang.Color,
                    ELSichtbar = false,
                    GesamtVisibility = Visibility.Visible
                });

                foreach (var unterpunkt in context.Taetigkeiten
                                                .Include("Gewerk").Include("GewaehltesMaterial").Include("GewaehltesMaterial.EinheitMaterial")
                                                .Where(c => c.Projektobjekt.ID == vorgang.ID)
                                                .OrderBy(c => c.Sortiernummer))
                {
                    string einheit = "";
                    if (unterpunkt.GewaehltesMaterial != null && unterpunkt.GewaehltesMaterial.EinheitMaterial != null)
                        einheit = unterpunkt.GewaehltesMaterial.EinheitMaterial.Bezeichnung;
                    
                    // Same row layout and rest calculation as in VorgaengeAggregiert. Example:
                    // AufwandSoll 20 and Geleistet 50 give 20 - 10 = 10.
                    leistungen.Add(new Geleistet
                    {
                        Bezeichnung = "     " + unterpunkt.Bezeichnung,
                        GeleistetGestern = unterpunkt.TB_GeleistetVorher.ToString(),
                        GeleistetHeute = unterpunkt.Geleistet.ToString(),
                        Kuerzel = unterpunkt.GewaehltesMaterial == null ? "" : unterpunkt.GewaehltesMaterial.Kuerzel,
                        Menge = unterpunkt.Menge == 0 ? "" : unterpunkt.Menge.ToString(),
                        Material = unterpunkt.GewaehltesMaterial == null ? "" : unterpunkt.GewaehltesMaterial.Bezeichnung,
                        Einheit = einheit,
                        Gewerk = unterpunkt.Gewerk,
                        Color = new SolidColorBrush(Colors.White),
                        IstEigenleistung = unterpunkt.IstEigenleistung,
                        TB_Gesamtsoll = Math.Round(unterpunkt.TB_Gesamtsoll, 1).ToString(),
                        TB_Restsoll = unterpunkt.TB_Restsoll.ToString(),
                        EigenVisibility = unterpunkt.IstEigenleistung ? Visibility.Visible : Visibility.Collapsed,
                        TB_Eigensoll = unterpunkt.AufwandSoll.ToString(),
                        TB_EigensollRest = Math.Round(unterpunkt.AufwandSoll - unterpunkt.AufwandSoll * unterpunkt.Geleistet / 100, 1).ToString(),
                        TB_ErbrachteStundenIst = unterpunkt.TB_ErbrachteStundenIst.ToString(),
                        TB_ErbrachteStundenSoll = unterpunkt.TB_ErbrachteStundenSoll.ToString()
                    }); ;

                    if (unterpunkt.IstEigenleistung)
                    {
                        soll += unterpunkt.TB_ErbrachteStundenSoll;
                        ist += unterpunkt.TB_ErbrachteStundenIst;
                    }
                }
            }

            // The ratio is set only when both sums are positive. Otherwise the label is untouched
            // and the field stays 0.
            if (soll > 0 && ist > 0)
            {
                this.lblEffektivitaet.Content = "Effektivität: " + (Math.Round(soll / ist, 2)).ToString();
                Effektivitaet = Math.Round(soll / ist, 2);
            }

            return leistungen;
        }

        /// <summary>
        /// Paints each lstGeleistet row with the brush of its Geleistet item once the item
        /// containers exist. Rows without a generated container get null from ContainerFromItem and
        /// are skipped.
        /// </summary>
        private void ContainerStatusChanged(object sender, EventArgs e)
        {
            // The generator passes through several statuses; only ContainersGenerated guarantees
            // that the containers can be looked up.
            if (lstGeleistet.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // The cast assumes that every item is a Geleistet, which holds because ItemsSource
                // is always a List<Geleistet>.
                foreach (Geleistet rowData in lstGeleistet.Items.Cast<Geleistet>())
                {
                    System.Windows.Controls.ListViewItem item = lstGeleistet.ItemContainerGenerator.ContainerFromItem(rowData) as System.Windows.Controls.ListViewItem;
                    if (item != null)
                    {
                        item.Background = rowData.Color;
                        // The opacity is set on the brush object that the row refers to, not on a
                        // copy. Parent rows share the Projektobjekt's Color brush.
                        item.Background.Opacity = 0.5;
                    }
                }
            }
        }

        /// <summary>
        /// Leaves this view by calling MainWindow.SucheTagesbericht.
        /// </summary>
        private void Schliessen_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SucheTagesbericht();
        }

        /// <summary>
        /// Despite its name, this handler chooses the template: the short one when the start and
        /// end dates are the same day, and the long one for a real range.
        /// </summary>
        private void DruckenLang_Click(object sender, RoutedEventArgs e)
        {
            if (DatumVon.Equals(DatumBis))
                DruckenKurz();
            else
                DruckenLang();
        }

        /// <summary>
        /// Prints with the long template. Each Geleistet row becomes 14 columns, including the
        /// target, rest, Eigenleistung, hour and ratio columns. The Druck properties leave the
        /// Eigenleistung-only cells blank for other rows.
        /// </summary>
        private void DruckenLang()
        {
            var ersetzungen = DruckenReplacements();
            var tabellen = DruckenGemeinsameTabellen();

            // Read back from the list control rather than recomputed, so the printout matches what
            // the view shows.
            List<Geleistet> leistungen = lstGeleistet.ItemsSource as List<Geleistet>;

            var tleistungen = new List<List<string>>();
            foreach (var leistung in leistungen)
            {
                var zeile = new List<string>()
                    {
                        leistung.Bezeichnung,
                        leistung.ELString,
                        leistung.GeleistetGestern,
                        leistung.GeleistetHeute,
                        leistung.TB_Gesamtsoll,
                        leistung.TB_Restsoll,
                        leistung.TB_EigensollDruck,
                        leistung.TB_EigensollRestDruck,
                        leistung.TB_ErbrachteStundenSollDruck,
                        leistung.TB_ErbrachteStundenIstDruck,
                        leistung.EffektivitaetDruck,
                        leistung.Material,
                        leistung.Menge,
                        leistung.Einheit
                    };

                tleistungen.Add(zeile);
            }

            // Inserted at index 3, the tables end up in this order: non-productive staff,
            // productive staff, subcontractors, Leistungen, equipment, and, when present,
            // performance equipment.
            tabellen.Insert(3, tleistungen);

            // The file name joins the project name with DateTime.Now.ToFileTime(), a count of
            // 100-nanosecond ticks, so each print gets its own name. This dereferences
            // Tagesbericht.Projekt, which must therefore be set.
            WordXDoc.Print(
                tabellen,
                ersetzungen,
                Konfiguration.DBSetting(Konfiguration.VorlageTagesberichtAusfuehrlich, true),
                Konfiguration.DBSetting(Konfiguration.Ausgabepfad, true),
                "Tagesbericht_" + Tagesbericht.Projekt.Bezeichnung + DateTime.Now.ToFileTime().ToString() + ".docx");
        }

        /// <summary>
        /// Prints with the short template: seven columns per Geleistet row, without the target,
        /// rest and hour columns.
        /// </summary>
        private void DruckenKurz()
        {
            var ersetzungen = DruckenReplacements();
            var tabellen = DruckenGemeinsameTabellen();

            List<Geleistet> leistungen = lstGeleistet.ItemsSource as List<Geleistet>;

            var tleistungen = new List<List<string>>();
            foreach (var leistung in leistungen)
            {
                var zeile = new List<string>()
                {
                    leistung.Bezeichnung,
                    leistung.ELString,
                    leistung.GeleistetGestern,
                    leistung.GeleistetHeute,
                    leistung.Material,
                    leistung.Menge,
                    leistung.Einheit
                };

                tleistungen.Add(zeile);
            }

            // Uses the same index 3 as the long print, so both templates get the Leistungen table
            // in the same position.
            tabellen.Insert(3, tleistungen);

            WordXDoc.Print(
                tabellen,
                ersetzungen,
                Konfiguration.DBSetting(Konfiguration.VorlageTagesberichtKurz, true),
                Konfiguration.DBSetting(Konfiguration.Ausgabepfad, true),
                "Tagesbericht_" + Tagesbericht.Projekt.Bezeichnung + DateTime.Now.ToFileTime().ToString() + ".docx");
        }

        /// <summary>
        /// Fills the placeholders that come from this view, namely the ratio, the four hour strings
        /// and both dates. Textreplacements then adds the common values and those of the report and
        /// its project to the same dictionary.
        /// </summary>
        private Dictionary<string, string> DruckenReplacements()
        {
            var ersetzungen = new Dictionary<string, string>();
            // Effektivitaet is already rounded to two places; rounding it again does not change
            // it. When no ratio was computed, it prints "0".
            ersetzungen["Effektivitaet"] = Math.Round(Effektivitaet, 2).ToString();
            ersetzungen["StundenGesamtNP"] = StundenGesamtNP;
            ersetzungen["StundenZeitraumNP"] = StundenZeitraumNP;
            ersetzungen["StundenGesamtP"] = StundenGesamtP;
            ersetzungen["StundenZeitraumP"] = StundenZeitraumP;
            ersetzungen["DatumVon"] = DatumVon;
            ersetzungen["DatumBis"] = DatumBis;

            // The dictionary is passed through each step and reassigned, so values from this view
            // and from Textreplacements end up in one result.
            ersetzungen = Textreplacements.CommonReplacements(ersetzungen);
            ersetzungen = Textreplacements.Replacements(Tagesbericht, ersetzungen);
            ersetzungen = Textreplacements.Replacements(Tagesbericht.Projekt, ersetzungen);

            return ersetzungen;
        }

        /// <summary>
        /// Converts the four staff, subcontractor and equipment lists into positional string
        /// tables, and adds the performance equipment table when that list exists. The callers rely
        /// on the list positions when inserting the Leistungen table.
        /// </summary>
        private List<List<List<string>>> DruckenGemeinsameTabellen()
        {
            // Each list is cast back from ItemsSource. Both constructors assign List instances, so
            // the casts succeed.
            List<PersonalTagesbericht> unproduktivPersonal = lstPersonalNichtProduktiv.ItemsSource as List<PersonalTagesbericht>;
            List<PersonalTagesbericht> produktivPersonal = lstPersonalProduktiv.ItemsSource as List<PersonalTagesbericht>;
            List<Fremdfirma> fremdfirmen = lstFremdfirmen.ItemsSource as List<Fremdfirma>;
            List<Geraet> geraete = lstGeraete.ItemsSource as List<Geraet>;
            List<Leistungsgeraet> leistungsgeraete = lstLeistungsGeraete.ItemsSource as List<Leistungsgeraet>;

            // Outer list: one entry per table; middle list: rows; inner list: cells.
            var tabellen = new List<List<List<string>>>();

            var tunproduktivPersonal = new List<List<string>>();
            // Each staff row is name, type name and hours; for a date range, the hours are the
            // merged sum.
            foreach (var person in unproduktivPersonal)
            {
                var zeile = new List<string>()
                            {
                                person.Name,
                                person.PersonalTypBezeichnung,
                                person.Arbeitszeit.ToString()
                            };
                tunproduktivPersonal.Add(zeile);
            }

            // The non-productive staff table is added first, at index 0, ahead of the productive
            // one.
            tabellen.Add(tunproduktivPersonal);

            var tproduktivPersonal = new List<List<string>>();
            foreach (var person in produktivPersonal)
            {
                var zeile = new List<string>()
                            {
                                person.Name,
                                person.PersonalTypBezeichnung,
                                person.Arbeitszeit.ToString()
                            };
                tproduktivPersonal.Add(zeile);
            }

            tabellen.Add(tproduktivPersonal);

            var tfremdfirmen = new List<List<string>>();
            foreach (var fremdfirma in fremdfirmen)
            {
                var zeile = new List<string>()
                            {
                                fremdfirma.Name,
                                fremdfirma.Gewerk == null ? "" : fremdfirma.Gewerk.Bezeichnung,
                                fremdfirma.AnzahlArbeiter.ToString()
                            };
                tfremdfirmen.Add(zeile);
            }

            tabellen.Add(tfremdfirmen);

            // The equipment rows read VorhaltegeraetTyp and its unit without a null check, because
            // both were loaded by Include in either constructor.
            var tgeraete = new List<List<string>>();
            foreach (var geraet in geraete)
            {
                // Six cells per row: type name, type Kuerzel, Menge, unit, trade Kuerzel or empty,
                // and Bisher.
                var zeile = new List<string>()
                            {
                                geraet.VorhaltegeraetTyp.Bezeichnung,
                                geraet.VorhaltegeraetTyp.Kuerzel,
                                geraet.Menge.ToString(),
                                geraet.VorhaltegeraetTyp.EinheitVorhaltegeraet.Bezeichnung,
                                geraet.Gewerk == null ? "" : geraet.Gewerk.Kuerzel,
                                geraet.Bisher.ToString()
                            };
                tgeraete.Add(zeile);
            }

            tabellen.Add(tgeraete);

            var tleistungsgeraete = new List<List<string>>();
            // Only this list is checked for null. When it is null, no fifth table is added and the
            // result holds four tables.
            if (leistungsgeraete != null)
            {
                foreach (var leistungsgeraet in leistungsgeraete)
                {
                    var zeile = new List<string>()
                            {
                                leistungsgeraet.LeistungsgeraetTyp.Bezeichnung,
                                leistungsgeraet.LeistungsgeraetTyp.Kuerzel,
                                leistungsgeraet.Gewerk == null ? "" : leistungsgeraet.Gewerk.Kuerzel,
                                leistungsgeraet.Menge.ToString()
                            };
                    tleistungsgeraete.Add(zeile);
                }
                // The table is added inside the check, so an empty but existing list still
                // produces an empty table at this position.
                tabellen.Add(tleistungsgeraete);
            }

            // Both print methods insert the Leistungen table at index 3 of this result.
            return tabellen;
        }
    }
}
