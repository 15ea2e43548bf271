/*
 * Builds a new construction project from user input and saves it. The constructor seeds a Projekt
 * with configured start and end phase values and an effort of 1000 for each of four phases, loads
 * users for the two staff pickers, and fills four template combo boxes. When the user generates,
 * EingabenOK validates the input. CreatePOs then expands each selected template into work packages
 * per section, or per floor and section, copies their activities, links predecessors and
 * successors, and schedules them through Projektverlauf. ProzentVerteilung and StockwerkeJeBauteil
 * come from the distribution dialog's callbacks and change the effort split and floor counts.
 * Saving adds everything to the shared context and calls SaveChanges twice.
 */
using Melmelix.Logic;
using Melmelix.Model;
using Bauplanung.Logic;
using Bauplanung.Model;
using Bauplanung.ViewModel;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bauplanung.Views.Projekte
{
    /// <summary>
    /// Interaction logic for NeuesProjekt.xaml
    /// </summary>
    public partial class NeuesProjekt : UserControl
    {
        /// <summary>
        /// One context serves the control's whole lifetime. It handles the template queries, the
        /// user lookup and the save, and the generated packages and activities reference template
        /// entities that were loaded through it.
        /// </summary>
        DBContext Context;
        /// <summary>
        /// Holds the Projekt that is bound to mainGrid. It also holds the flat list of generated
        /// packages (Projektobjekte) and the copied activities (Taetigkeiten) that are added to the
        /// context on save.
        /// </summary>
        ProjektVM Model;

        /// <summary>
        /// Re-entry guard for BeginnEnde_SelectedDateChanged. That handler sets SelectedDate on
        /// date pickers, which can raise the same event again, and the flag makes such nested calls
        /// return at once. Every exit path of the handler must reset it to false, or later date
        /// changes would be ignored.
        /// </summary>
        bool preventEvent = false;
        /// <summary>
        /// Percentages of a phase's effort, one row per section and one entry per floor, set by
        /// VerteilschluesselCallback. It is used only while its row count equals AnzahlBauteile;
        /// otherwise an even split applies. In per-section mode a row is summed, so a row of 10 and
        /// 15 gives that section 25 % of the phase effort.
        /// </summary>
        List<List<double>> ProzentVerteilung;
        /// <summary>
        /// Floor count per section, set by StockwerkeCallback or filled with AnzahlStockwerke for
        /// every section in btnVerteilschluessel_Click. Wherever it is read, it is ignored unless
        /// its count equals AnzahlBauteile.
        /// </summary>
        List<int> StockwerkeJeBauteil;

        public NeuesProjekt()
        {
            Context = new DBContext();
            Model = new ProjektVM()
            {
                Projekt = new Bauplanung.Model.Projekt()
                {
                    AussenausbauAufbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.AussenStartPhase, false),
                    AussenausbauAbbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.AussenEndePhase, false),
                    InnenausbauAufbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.InnenStartPhase, false),
                    InnenausbauAbbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.InnenEndePhase, false),
                    VorarbeitenAufbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.VorarbeitenStartPhase, false),
                    VorarbeitenAbbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.VorarbeitenEndePhase, false),
                    RohbauAufbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.RohbauStartPhase, false),
                    RohbauAbbau = Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.RohbauEndePhase, false),

                    AufwandAussenausbau = 1000,
                    AufwandDach = 1000,
                    AufwandRohbau = 1000,
                    AufwandInnenausbau = 1000
                },
                Projektobjekte = new List<Bauplanung.Model.Projektobjekt>()
            };
            // Init must run after InitializeComponent because it fills the combo boxes and hooks
            // the ListView created from XAML.
            InitializeComponent();
            Init();
            // Every user is offered as Polier. Project leaders exclude only users whose role is
            // Polier; users without a role are kept.
            Model.Projekt.AllePolier = Context.Benutzer.ToList();
            Model.Projekt.AlleProjektleiter = Context.Benutzer.Where(c => c.Rolle == null || c.Rolle != BenutzerRolle.Polier).ToList();

            // Both picker lists are assigned before the Projekt becomes the grid's DataContext.
            mainGrid.DataContext = Model.Projekt;

        }

        /// <summary>
        /// Repeats the same filter for each of the four template types. It loads templates with
        /// their packages and drops any template that has at least one package without activities;
        /// a template with no packages at all passes. The loop runs over a ToList copy, so removing
        /// from the list does not disturb enumeration. A template can be removed several times, and
        /// after the first removal List.Remove simply returns false.
        /// </summary>
        private void Init()
        {
            // Runs one count query per template package, so loading time grows with the total
            // number of template packages.
            List<Projektvorlage> vorlagenAussen = Context.Projektvorlagen.Include("Projektobjekte").Where(c => c.Typ.Typ == Projektvorlagetyp.Typen.AusbauAussen).ToList();
            foreach (Projektvorlage v in vorlagenAussen.ToList())
            {
                foreach (Projektobjekt vorgang in v.Projektobjekte)
                    if (Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID).Count() == 0)
                        vorlagenAussen.Remove(v);
            }
            cmbAußenausbau.ItemsSource = vorlagenAussen;
            cmbAußenausbau.DisplayMemberPath = "Bezeichnung";

            List<Projektvorlage> vorlagenInnen = Context.Projektvorlagen.Include("Projektobjekte").Where(c => c.Typ.Typ == Projektvorlagetyp.Typen.AusbauInnen).ToList();
            foreach (Projektvorlage v in vorlagenInnen.ToList())
            {
                foreach (Projektobjekt vorgang in v.Projektobjekte)
                    if (Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID).Count() == 0)
                        vorlagenInnen.Remove(v);
            }
            cmbInnenausbau.ItemsSource = vorlagenInnen;
            cmbInnenausbau.DisplayMemberPath = "Bezeichnung";

            List<Projektvorlage> vorlagenRohbau = Context.Projektvorlagen.Include("Projektobjekte").Where(c => c.Typ.Typ == Projektvorlagetyp.Typen.Rohbau).ToList();
            foreach (Projektvorlage v in vorlagenRohbau.ToList())
            {
                foreach (Projektobjekt vorgang in v.Projektobjekte)
                    if (Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID).Count() == 0)
                        vorlagenRohbau.Remove(v);
            }
            cmbRohbau.ItemsSource = vorlagenRohbau;
            cmbRohbau.DisplayMemberPath = "Bezeichnung";

            List<Projektvorlage> vorlagenVorarbeiten = Context.Projektvorlagen.Include("Projektobjekte").Where(c => c.Typ.Typ == Projektvorlagetyp.Typen.Vorarbeiten).ToList();
            foreach (Projektvorlage v in vorlagenVorarbeiten.ToList())
            {
                foreach (Projektobjekt vorgang in v.Projektobjekte)
                    if (Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID).Count() == 0)
                        vorlagenVorarbeiten.Remove(v);
            }
            cmbVorarbeiten.ItemsSource = vorlagenVorarbeiten;
            cmbVorarbeiten.DisplayMemberPath = "Bezeichnung";

            // ContainerStatusChanged colours the rows after the ListView has produced item
            // containers for a newly assigned ItemsSource.
            lstProjektobjekte.ItemContainerGenerator.StatusChanged += ContainerStatusChanged;
        }

        /// <summary>
        /// Fires on every generator status change but acts only on ContainersGenerated. For items
        /// with no realised container, ContainerFromItem returns null and the item is skipped.
        /// </summary>
        private void ContainerStatusChanged(object sender, EventArgs e)
        {
            if (lstProjektobjekte.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Cast throws InvalidCastException if any item is not a ProjektobjektVM.
                foreach (ProjektobjektVM poVM in lstProjektobjekte.Items.Cast<ProjektobjektVM>())
                {
                    ListViewItem container = lstProjektobjekte.ItemContainerGenerator.ContainerFromItem(poVM) as ListViewItem;
                    if (container != null)
                    {
                        container.Background = poVM.Color;
                        // Sets the opacity on the brush object taken from the view model, not on
                        // the row.
                        container.Background.Opacity = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Can be clicked repeatedly. Each run replaces the model's package and activity lists, and
        /// package numbering starts again at 1.
        /// </summary>
        private void ProjektobjekteErzeugen_Click(object sender, RoutedEventArgs e)
        {
            if (!EingabenOK())
                return;

            CreatePOs();
            // The ListView is bound to ProjektobjekteVM only after ProjektobjekteToVM has been
            // called on the newly generated model.
            Model.ProjektobjekteToVM();

            lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;

            // The three checkboxes become usable only after a first generation. Their Checked and
            // Unchecked handlers enable or disable the matching predecessor text boxes.
            chkAussen.IsEnabled = true;
            chkInnen.IsEnabled = true;
            chkRohbau.IsEnabled = true;
        }

        /// <summary>
        /// Checks inputs before generation. Sections and floors must be at least 1; each phase with
        /// a chosen template needs effort ≥ 1 and both dates. A distribution table whose row count
        /// no longer matches the section count only gives a notice.
        /// </summary>
        private bool EingabenOK()
        {
            // Checks run in a fixed order, and the first failure shows its message and returns
            // false, so the user sees one problem at a time.
            if (Model.Projekt.AnzahlBauteile < 1)
            {
                Melmelix.Logic.Message.Msg("Bitte geben Sie eine korrekte Anzahl an Bauteilen ein.");
                return false;
            }

            if (Model.Projekt.AnzahlStockwerke < 1)
            {
                Melmelix.Logic.Message.Msg("Bitte geben Sie eine korrekte Anzahl an Stockwerken ein.");
                return false;
            }

            if (cmbRohbau.SelectedItem != null)
            {
                // The end dates checked are the adjusted (Angepasst) ones, the same ones
                // BeginnEnde_SelectedDateChanged compares.
                if (Model.Projekt.AufwandRohbau < 1 || !Model.Projekt.BeginnRohbau.HasValue || !Model.Projekt.EndeRohbauAngepasst.HasValue)
                {
                    Melmelix.Logic.Message.Msg("Bitte geben Sie Aufwand, Beginn und Ende für den Rohbau ein.");
                    return false;
                }
            }

            if (cmbInnenausbau.SelectedItem != null)
            {
                if (Model.Projekt.AufwandInnenausbau < 1 || !Model.Projekt.BeginnInnenausbau.HasValue || !Model.Projekt.EndeInnenausbauAngepasst.HasValue)
                {
                    Melmelix.Logic.Message.Msg("Bitte geben Sie Aufwand, Beginn und Ende für den Innenausbau ein.");
                    return false;
                }
            }

            if (cmbAußenausbau.SelectedItem != null)
            {
                if (Model.Projekt.AufwandAussenausbau < 1 || !Model.Projekt.BeginnAussenausbau.HasValue || !Model.Projekt.EndeAussenausbauAngepasst.HasValue)
                {
                    Melmelix.Logic.Message.Msg("Bitte geben Sie Aufwand, Beginn und Ende für den Außenausbau ein.");
                    return false;
                }
            }

            // Vorarbeiten is checked against the Dach-named properties. CreatePOs and
            // ProjektSpeichern_Click use the same pairing.
            if (cmbVorarbeiten.SelectedItem != null)
            {
                if (Model.Projekt.AufwandDach < 1 || !Model.Projekt.BeginnDach.HasValue || !Model.Projekt.EndeDachAngepasst.HasValue)
                {
                    Melmelix.Logic.Message.Msg("Bitte geben Sie Aufwand, Beginn und Ende für die Vorarbeiten ein.");
                    return false;
                }
            }

            if (!Model.Projekt.Beginn.HasValue)
            {
                Melmelix.Logic.Message.Msg("Bitte geben Sie das Datum für den Projektbeginn ein.");
                return false;
            }

            if (!Model.Projekt.Ende.HasValue)
            {
                Melmelix.Logic.Message.Msg("Bitte geben Sie das Datum für das Projektende ein.");
                return false;
            }

            // CreatePOs falls back to the default distribution when the row count differs.
            if (ProzentVerteilung != null && ProzentVerteilung.Count() > 0 && Model.Projekt.AnzahlBauteile != ProzentVerteilung.Count())
            {
                Melmelix.Logic.Message.Msg("Sie haben nach der Verteilung des Aufwands auf die Bauteile die Anzahl an Bauteilen geändert." + Environment.NewLine
                    + "Wir werden deshalb beim Erzeugen der Tätigkeiten eine Standardverteilung verwenden.");
            }

            // A mismatched distribution table does not block generation.
            return true;
        }


        /// <summary>
        /// Clears ItemsSource first so the ListView does not show the old packages while the model
        /// lists are replaced. Phases are built in the fixed order Vorarbeiten, Rohbau, Außen,
        /// Innen. For each phase the template is expanded, then InitVonSoll, BeginnEndeInPOsSetzen
        /// and SollVonBerechnung run in that order on its packages.
        /// </summary>
        private void CreatePOs()
        {
            lstProjektobjekte.ItemsSource = null;
            Model.Projektobjekte = new List<Projektobjekt>();
            Model.Projekt.Projektobjekte = new List<Projektobjekt>();
            Model.Taetigkeiten = new List<Taetigkeit>();

            // Shared by reference across all phases, so Nummer runs on without gaps. For example,
            // a 3-package Vorarbeiten template with 2 sections takes numbers 1 to 6, and Rohbau
            // starts at 7.
            int currentNummer = 1;

            List<Projektobjekt> projektobjekteVorarbeiten = null;
            List<Projektobjekt> projektobjekteRohbau = null;
            List<Projektobjekt> projektobjekteAussen = null;
            List<Projektobjekt> projektobjekteInnen = null;

            #region Vorarbeiten

            // Vorarbeiten is always expanded per section only; this phase has no floor option. The
            // template name is stored in VorlageDach.
            if (cmbVorarbeiten.SelectedItem != null)
            {
                Model.Projekt.VorlageDach = ((Projektvorlage)cmbVorarbeiten.SelectedItem).Bezeichnung;
                // Returns null when the chosen template has no packages.
                projektobjekteVorarbeiten = ProjektobjekteJeBauteil(((Projektvorlage)cmbVorarbeiten.SelectedItem).ID, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandDach, Projektvorlagetyp.Typen.Vorarbeiten);
                Projektverlauf.InitVonSoll(projektobjekteVorarbeiten);
                Bauplanung.Model.Projektvorlagetyp.Typen typVorarbeiten = Bauplanung.Model.Projektvorlagetyp.Typen.Vorarbeiten;
                Bauplanung.Model.Projekt p = Model.Projekt;
                Projektverlauf.BeginnEndeInPOsSetzen(p, typVorarbeiten, projektobjekteVorarbeiten, p.BeginnDach,
                    p.AnzahlMitarbeiter(typVorarbeiten), p.Kapaanpassungen, p.LaengeStartphase(typVorarbeiten), 0, p.LaengeEndephase(typVorarbeiten), p.KapaProjektVolllast(typVorarbeiten));
                Projektverlauf.SollVonBerechnung(projektobjekteVorarbeiten);
            }

            #endregion

            #region Rohbau            

            if (cmbRohbau.SelectedItem != null)
            {
                Model.Projekt.VorlageRohbau = ((Projektvorlage)cmbRohbau.SelectedItem).Bezeichnung;
                // IsChecked is a nullable bool, and comparing with true treats the indeterminate
                // state as unchecked.
                if (chkStockwerkeInRohbau.IsChecked == true)
                {
                    projektobjekteRohbau = ProjektobjekteJeEtageJeBauteil(((Projektvorlage)cmbRohbau.SelectedItem).ID, this.Model.Projekt.AnzahlStockwerke, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandRohbau, Projektvorlagetyp.Typen.Rohbau);
                }
                else
                {
                    projektobjekteRohbau = ProjektobjekteJeBauteil(((Projektvorlage)cmbRohbau.SelectedItem).ID, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandRohbau, Projektvorlagetyp.Typen.Rohbau);
                }
                Projektverlauf.InitVonSoll(projektobjekteRohbau);
                Bauplanung.Model.Projektvorlagetyp.Typen typRohbau = Bauplanung.Model.Projektvorlagetyp.Typen.Rohbau;
                Bauplanung.Model.Projekt p = Model.Projekt;
                Projektverlauf.BeginnEndeInPOsSetzen(p, typRohbau, projektobjekteRohbau, p.BeginnRohbau,
                    p.AnzahlMitarbeiter(typRohbau), p.Kapaanpassungen, p.LaengeStartphase(typRohbau), 0, p.LaengeEndephase(typRohbau), p.KapaProjektVolllast(typRohbau));
                Projektverlauf.SollVonBerechnung(projektobjekteRohbau);
            }

            #endregion

            #region Aussen

            if (cmbAußenausbau.SelectedItem != null)
            {
                Model.Projekt.VorlageAussenausbau = ((Projektvorlage)cmbAußenausbau.SelectedItem).Bezeichnung;
                if (chkStockwerkeInAussen.IsChecked == true)
                {
                    projektobjekteAussen = ProjektobjekteJeEtageJeBauteil(((Projektvorlage)cmbAußenausbau.SelectedItem).ID, this.Model.Projekt.AnzahlStockwerke, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandAussenausbau, Projektvorlagetyp.Typen.AusbauAussen);
                }
                else
                {
                    projektobjekteAussen = ProjektobjekteJeBauteil(((Projektvorlage)cmbAußenausbau.SelectedItem).ID, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandAussenausbau, Projektvorlagetyp.Typen.AusbauAussen);
                }
                Projektverlauf.InitVonSoll(projektobjekteAussen);
                Bauplanung.Model.Projektvorlagetyp.Typen typAussen = Bauplanung.Model.Projektvorlagetyp.Typen.AusbauAussen;
                Bauplanung.Model.Projekt p = Model.Projekt;
                Projektverlauf.BeginnEndeInPOsSetzen(p, typAussen, projektobjekteAussen, p.BeginnAussenausbau,
                    p.AnzahlMitarbeiter(typAussen), p.Kapaanpassungen, p.LaengeStartphase(typAussen), 0, p.LaengeEndephase(typAussen), p.KapaProjektVolllast(typAussen));
                Projektverlauf.SollVonBerechnung(projektobjekteAussen);
            }

            #endregion

            #region Innen

            if (cmbInnenausbau.SelectedItem != null)
            {
                Model.Projekt.VorlageInnenausbau = ((Projektvorlage)cmbInnenausbau.SelectedItem).Bezeichnung;
                if (chkStockwerkeInInnen.IsChecked == true)
                {
                    projektobjekteInnen = ProjektobjekteJeEtageJeBauteil(((Projektvorlage)cmbInnenausbau.SelectedItem).ID, this.Model.Projekt.AnzahlStockwerke, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandInnenausbau, Projektvorlagetyp.Typen.AusbauInnen);
                }
                else
                {
                    projektobjekteInnen = ProjektobjekteJeBauteil(((Projektvorlage)cmbInnenausbau.SelectedItem).ID, this.Model.Projekt.AnzahlBauteile, ref currentNummer, this.Model.Projekt.AufwandInnenausbau, Projektvorlagetyp.Typen.AusbauInnen);
                }
                Projektverlauf.InitVonSoll(projektobjekteInnen);
                Bauplanung.Model.Projektvorlagetyp.Typen typInnen = Bauplanung.Model.Projektvorlagetyp.Typen.AusbauInnen;
                Bauplanung.Model.Projekt p = Model.Projekt;
                Projektverlauf.BeginnEndeInPOsSetzen(p, typInnen, projektobjekteInnen,
                    p.BeginnInnenausbau, p.AnzahlMitarbeiter(typInnen), p.Kapaanpassungen, p.LaengeStartphase(typInnen), 0, p.LaengeEndephase(typInnen), p.KapaProjektVolllast(typInnen));
                Projektverlauf.SollVonBerechnung(projektobjekteInnen);
            }

            #endregion
            
            // The combined list keeps the phase order and skips null or empty results.
            // Model.Projekt.Projektobjekte already received every package inside the creator
            // methods.
            if (projektobjekteVorarbeiten != null && projektobjekteVorarbeiten.Count() > 0)
                Model.Projektobjekte.AddRange(projektobjekteVorarbeiten);
            if (projektobjekteRohbau != null && projektobjekteRohbau.Count() > 0)
                Model.Projektobjekte.AddRange(projektobjekteRohbau);
            if (projektobjekteAussen != null && projektobjekteAussen.Count() > 0)
                Model.Projektobjekte.AddRange(projektobjekteAussen);
            if (projektobjekteInnen != null && projektobjekteInnen.Count() > 0)
                Model.Projektobjekte.AddRange(projektobjekteInnen);

            // Assigns Sortiernummer from 1 to n over the combined list, so display order follows
            // the phase order above.
            int nummer = 1;
            foreach (Projektobjekt po in Model.Projektobjekte)
            {
                po.Sortiernummer = nummer;
                nummer++;
            }
            
        }


        /// <summary>
        /// Loads the template packages sorted by Sortiernummer. The list overload's index
        /// arithmetic relies on every section repeating exactly this order. It returns null, not an
        /// empty list, when the template has no packages.
        /// </summary>
        private List<Projektobjekt> ProjektobjekteJeBauteil(long vorlageID, int bauteile, ref int nextNummer, double gesamtaufwand, Projektvorlagetyp.Typen typ, bool mitBezeichner = true)
        {
            IOrderedQueryable<Projektobjekt> vorlage = Projektobjekt.DeepRead(Context).Where(c => c.Projektvorlage.ID == vorlageID).OrderBy(c => c.Sortiernummer);
            if (vorlage != null && vorlage.Count() > 0)
                return ProjektobjekteJeBauteil(vorlage.ToList(), bauteile, ref nextNummer, gesamtaufwand, typ, mitBezeichner);
            else
                return null;
        }
        /// <summary>
        /// Makes one copy of every template package per section and sets each copy's planned effort
        /// to ProzentGesamtaufwand × total / 100 × the section share. For example, 20 % of 1000 h
        /// with two equal sections gives 20 × 1000 / 100 × 0.5 = 100 h. Template predecessor links
        /// are reproduced inside each section. From section 2 on, each copy also depends on the
        /// copy at the same template position in the previous section.
        /// </summary>
        private List<Projektobjekt> ProjektobjekteJeBauteil(List<Projektobjekt> vorlage, int bauteile, ref int nextNummer, double gesamtaufwand, Projektvorlagetyp.Typen typ, bool mitBezeichner = true)
        {
            List<Projektobjekt> result = new List<Projektobjekt>();
            bool abZweitemBauteil = false;

            for (int b = 1; b <= bauteile; b++)
            {
                // The even split is replaced by the row sum only when the distribution table has
                // exactly one row per section.
                double prozentDurchBauteile = 1.0 / bauteile;
                if (ProzentVerteilung != null && ProzentVerteilung.Count() == bauteile)
                    prozentDurchBauteile = ProzentVerteilung[b - 1].Sum() / 100.0;

                // Maps each template package to its copy in this section. It is rebuilt per
                // section so that template links connect copies in the same section. Every
                // template predecessor must be in vorlage, otherwise the lookup throws
                // KeyNotFoundException.
                Dictionary<Projektobjekt, Projektobjekt> erzeugt = new Dictionary<Projektobjekt, Projektobjekt>();
                foreach (Projektobjekt vorlageobjekt in vorlage)
                {
                    string bezeichnung = "";
                    if (mitBezeichner)
                        bezeichnung = " (Bauteil " + b.ToString() + ")";

                    Projektobjekt neuErzeugt = new Projektobjekt()
                    {
                        Bezeichnung = vorlageobjekt.Bezeichnung + bezeichnung,
                        Projekt = Model.Projekt,
                        Nummer = nextNummer++,
                        Bauteil = b,
                        Typ = typ,
                        Vorgaenger = new List<Projektobjekt>(),
                        Nachfolger = new List<Projektobjekt>(),
                        Vorlageobjekt = vorlageobjekt,
                        AufwandSoll = vorlageobjekt.ProzentGesamtaufwand * gesamtaufwand / 100.0 * prozentDurchBauteile
                    };
                    // Must come after the initializer, because the activities split the
                    // AufwandSoll that has just been set.
                    CreateTaetigkeitenFor(vorlageobjekt, neuErzeugt);
                    if (Model.Projekt.Projektobjekte == null)
                        Model.Projekt.Projektobjekte = new List<Projektobjekt>();
                    Model.Projekt.Projektobjekte.Add(neuErzeugt);
                    erzeugt.Add(vorlageobjekt, neuErzeugt);
                    // abZweitemBauteil is false only for section 1; from section 2 on, each new package
                    // depends on the package at the same template position in the previous
                    // section, found vorlage.Count entries back in result.
                    if (abZweitemBauteil)
                    {
                        // Works because result.Add comes after the linking. For example, with 3
                        // template packages, section 2's first copy sees result.Count 3 and links
                        // to index 0, and its second copy sees 4 and links to index 1.
                        neuErzeugt.Vorgaenger.Add(result[result.Count() - vorlage.Count()]);
                        result[result.Count() - vorlage.Count()].Nachfolger.Add(neuErzeugt);
                    }
                    // The dictionary entry is the same object as neuErzeugt.
                    result.Add(erzeugt[vorlageobjekt]);
                }
                // This second pass runs after all copies in the section exist, so a predecessor
                // that sorts later in the template can still be found.
                foreach (Projektobjekt vorlageobjekt in vorlage)
                {
                    foreach (var v in vorlageobjekt.Vorgaenger)
                    {
                        erzeugt[vorlageobjekt].Vorgaenger.Add(erzeugt[v]);
                        erzeugt[v].Nachfolger.Add(erzeugt[vorlageobjekt]);
                    }
                }
                abZweitemBauteil = true;
            }
            return result;
        }



        /// <summary>
        /// Same loading and null-on-empty behaviour as the per-section overload.
        /// </summary>
        private List<Projektobjekt> ProjektobjekteJeEtageJeBauteil(long vorlageID, int etagen, int bauteile, ref int nextNummer, double aufwandGesamt, Projektvorlagetyp.Typen typ, bool mitBezeichner = true)
        {
            IOrderedQueryable<Projektobjekt> vorlage = Projektobjekt.DeepRead(Context).Where(c => c.Projektvorlage.ID == vorlageID).OrderBy(c => c.Sortiernummer);
            if (vorlage != null && vorlage.Count() > 0)
                return ProjektobjekteJeEtageJeBauteil(vorlage.ToList(), etagen, bauteile, ref nextNummer, aufwandGesamt, typ, mitBezeichner);
            else
                return null;
        }

        /// <summary>
        /// Loops over floors on the outside and sections on the inside. The result order is
        /// therefore floor 1 of sections 1..n, then floor 2 of sections 1..n, and so on. When
        /// StockwerkeJeBauteil applies, the loop runs to the largest floor count and skips sections
        /// that have fewer floors. letzteInResult keeps, per section, the result index that
        /// ErzeugeInStockwerkInBauteil uses to link the next floor to the previous one.
        /// </summary>
        private List<Projektobjekt> ProjektobjekteJeEtageJeBauteil(List<Projektobjekt> vorlage, int etagen, int bauteile, ref int nextNummer, double aufwandGesamt, Projektvorlagetyp.Typen typ, bool mitBezeichner = true)
        {
            List<Projektobjekt> result = new List<Projektobjekt>();

            if (StockwerkeJeBauteil != null && StockwerkeJeBauteil.Count() == bauteile)
                etagen = StockwerkeJeBauteil.Max();
            
            Dictionary<int, int> letzteInResult = new Dictionary<int, int>(); // bauteil --> last index in result for this bauteil

            for (int st = 1; st <= etagen; st++)
            {
                for (int b = 1; b <= bauteile; b++)
                {
                    // Defaults to 0 for a section's first floor. That value is never used for
                    // linking, because the floor links require sw greater than 1.
                    int lastInResult = 0;

                    if (letzteInResult.ContainsKey(b))
                        lastInResult = letzteInResult[b];

                    if (StockwerkeJeBauteil != null && StockwerkeJeBauteil.Count() == bauteile)
                    {
                        if (StockwerkeJeBauteil[b-1] >= st)
                            result = ErzeugeInStockwerkInBauteil(st, b, bauteile, etagen, vorlage, mitBezeichner, ref nextNummer, typ, aufwandGesamt, result, ref lastInResult);
                    }
                    else
                        result = ErzeugeInStockwerkInBauteil(st, b, bauteile, etagen, vorlage, mitBezeichner, ref nextNummer, typ, aufwandGesamt, result, ref lastInResult);

                    // Written back even when the section was skipped on this floor, in which case
                    // it stays unchanged.
                    letzteInResult[b] = lastInResult;
                }
            }

            return result;
        }

        /// <summary>
        /// Creates one floor of one section and appends it to result as a contiguous block of
        /// vorlage.Count packages. The ref index is set to a package of this block, so the next
        /// floor of the same section can link to it. Which package it points to depends on the
        /// phase type.
        /// </summary>
        private List<Projektobjekt> ErzeugeInStockwerkInBauteil(int sw, int bt, int bauteile, int etagen, List<Projektobjekt> vorlage, bool mitBezeichner, ref int nextNummer, Projektvorlagetyp.Typen typ, double aufwandGesamt, List<Projektobjekt> result, ref int letztesPOinBauteilInResult)
        {

            // With no usable table, the share is 1 / sections / floors of this section. For
            // example, 2 sections with 3 floors in section 1 give 1/2/3 ≈ 0.167. With a table, the
            // entry for this section and floor is used, and each row must then have at least sw
            // entries, otherwise indexing throws.
            double prozentBauteile = 1.0 / bauteile / StockwerkeInBauteil(bt, etagen, bauteile);
            if (ProzentVerteilung != null && ProzentVerteilung.Count() == bauteile)
                prozentBauteile = ProzentVerteilung[bt-1][sw-1] / 100.0;

            // Maps template packages to their copies on this floor of this section, for the
            // template-link pass at the end.
            Dictionary<Projektobjekt, Projektobjekt> erzeugt = new Dictionary<Projektobjekt, Projektobjekt>(); // old --> new

            // isFirst is true only for the first template package. globalPOPos starts at the
            // stored index for this section's previous floor and advances by one per package, so
            // package k of this floor can find package k of that floor.
            bool isFirst = true;
            int globalPOPos = letztesPOinBauteilInResult;

            foreach (Projektobjekt vorlageobjekt in vorlage)
            {
                string bezeichnung = "";
                if (mitBezeichner)
                    bezeichnung = " (Bauteil " + bt.ToString() + ", Stockwerk " + sw.ToString() + ")";

                Projektobjekt neuErzeugt = new Projektobjekt()
                {
                    Bezeichnung = vorlageobjekt.Bezeichnung + bezeichnung,
                    Projekt = Model.Projekt,
                    Nummer = nextNummer++,
                    Bauteil = bt,
                    Stockwerk = sw,
                    Vorlageobjekt = vorlageobjekt,
                    Typ = typ,
                    Vorgaenger = new List<Projektobjekt>(),
                    Nachfolger = new List<Projektobjekt>(),
                    AufwandSoll = vorlageobjekt.ProzentGesamtaufwand * aufwandGesamt / 100.0 * prozentBauteile
                };
                CreateTaetigkeitenFor(vorlageobjekt, neuErzeugt);
                if (Model.Projekt.Projektobjekte == null)
                    Model.Projekt.Projektobjekte = new List<Projektobjekt>();
                Model.Projekt.Projektobjekte.Add(neuErzeugt);
                erzeugt.Add(vorlageobjekt, neuErzeugt);
                // Rohbau and Vorarbeiten: only the floor's first package depends on the previous
                // floor. The ref index is set to each package's own index, because result.Add
                // comes later, so after the loop it points to the floor's last package. As a
                // result, floor n's last package precedes floor n+1's first package in the same
                // section.
                if (typ == Projektvorlagetyp.Typen.Rohbau || typ == Projektvorlagetyp.Typen.Vorarbeiten)
                {
                    // On floor 1 every section has a block, so one template length back is the
                    // first package of the previous section's floor 1.
                    if (isFirst && sw == 1 && bt > 1) // first floor, bauteile
                    {
                        neuErzeugt.Vorgaenger.Add(result[result.Count() - vorlage.Count()]);
                        result[result.Count() - vorlage.Count()].Nachfolger.Add(neuErzeugt);
                    }
                    if (isFirst && sw > 1) // all floors above 1
                    {
                        neuErzeugt.Vorgaenger.Add(result[globalPOPos]);
                        result[globalPOPos].Nachfolger.Add(neuErzeugt);
                    }
                    letztesPOinBauteilInResult = result.Count();
                }
                else
                {
                    if (isFirst && sw == 1 && bt > 1) // first floor, bauteile
                    {
                        neuErzeugt.Vorgaenger.Add(result[result.Count() - vorlage.Count()]);
                        result[result.Count() - vorlage.Count()].Nachfolger.Add(neuErzeugt);
                    }
                    if (sw > 1) // all floors above 1
                    {
                        neuErzeugt.Vorgaenger.Add(result[globalPOPos]);
                        result[globalPOPos].Nachfolger.Add(neuErzeugt);
                    }
                    if (isFirst)
                    {
                        letztesPOinBauteilInResult = result.Count();
                    }
                }

                // From section 2 on, every type except Vorarbeiten links each package to the one a
                // template length back in result. This is the same position in the previous
                // section's block on this floor, provided that section has this floor. The
                // condition checks that whenever a floor table is set.
                if (typ != Projektvorlagetyp.Typen.Vorarbeiten && bt > 1)
                {
                    // dependency on the same box in the previous bauteil
                    bool stockwerkeJeBauteilGesetzt = (StockwerkeJeBauteil != null && StockwerkeJeBauteil.Count() == bauteile);
                    bool etageExistiertImVorherigenBauteil = stockwerkeJeBauteilGesetzt && StockwerkeJeBauteil[bt - 2] >= sw;

                    // The Contains check prevents a duplicate link for the floor-1 first package,
                    // which is already linked above.
                    if ((sw == 1 || !stockwerkeJeBauteilGesetzt || etageExistiertImVorherigenBauteil) &&
                        !neuErzeugt.Vorgaenger.Contains(result[result.Count() - vorlage.Count()]))
                    {
                        neuErzeugt.Vorgaenger.Add(result[result.Count() - vorlage.Count()]);
                        result[result.Count() - vorlage.Count()].Nachfolger.Add(neuErzeugt);
                        // Writes the new link to the console as "successor --> predecessor".
                        Console.WriteLine(neuErzeugt.Nummer.ToString() + " --> " + result[result.Count() - vorlage.Count()].Nummer.ToString());
                    }
                }

                // Appending after all linking keeps the offsets used above valid.
                result.Add(erzeugt[vorlageobjekt]);
                isFirst = false;
                globalPOPos++;
            }
            // Runs after all copies on this floor of this section exist, so template predecessors
            // in any order resolve. The lookup throws if a predecessor is not in vorlage.
            foreach (Projektobjekt vorlageobjekt in vorlage)
            {
                foreach (var v in vorlageobjekt.Vorgaenger)
                {
                    erzeugt[vorlageobjekt].Vorgaenger.Add(erzeugt[v]);
                    erzeugt[v].Nachfolger.Add(erzeugt[vorlageobjekt]);
                }
            }
            return result;
        }

        /// <summary>
        /// Takes the floor count of a 1-based section from the table when the table matches the
        /// section count; otherwise it returns the general floor count it was given.
        /// </summary>
        private int StockwerkeInBauteil(int bauteil, int stockwerke, int bauteile)
        {
            if (StockwerkeJeBauteil != null && StockwerkeJeBauteil.Count() == bauteile)
                return StockwerkeJeBauteil[bauteil - 1];
            else
                return stockwerke;
        }

        /// <summary>
        /// Copies the template package's activities in Sortiernummer order and assigns them to the
        /// new package. Each copy gets the package effort × Prozentsatz / 100, rounded to 2
        /// decimals; for example, a 100 h package and 35 % give 35. The efforts of own-work
        /// activities are summed into EigenSoll, and EigenSollRest starts equal to it. The copies
        /// are only collected in Model.Taetigkeiten; they reach the context on save.
        /// </summary>
        private void CreateTaetigkeitenFor(Projektobjekt quelle, Projektobjekt neuErzeugt)
        {
            var taetigkeitenQuelle = Context.Taetigkeiten.Include("GewaehltesMaterial").Include("Gewerk").Where(c => c.Projektobjekt.ID == quelle.ID).OrderBy(c => c.Sortiernummer).ToList();

            if (taetigkeitenQuelle == null || taetigkeitenQuelle.Count() == 0)
            {
                // Without template activities the package's EigenSoll and EigenSollRest are left
                // unset.
                return;
            }

            double aufwandEigen = 0.0;
            foreach (var t in taetigkeitenQuelle)
            {
                Taetigkeit neu = Utils.CopyFlat<Taetigkeit, Taetigkeit>(t);
                // The material and trade references are set to the same entities loaded by this
                // query.
                neu.GewaehltesMaterial = t.GewaehltesMaterial;
                neu.Gewerk = t.Gewerk;
                // Rounding is done per activity, so the activities' sum can differ slightly from
                // the package's AufwandSoll.
                neu.AufwandSoll = Math.Round(neuErzeugt.AufwandSoll * neu.Prozentsatz / 100.0, 2);
                if (neu.IstEigenleistung)
                    aufwandEigen += neu.AufwandSoll;
                neu.Projektobjekt = neuErzeugt;
                Model.Taetigkeiten.Add(neu);
            }

            neuErzeugt.EigenSoll = aufwandEigen;
            neuErzeugt.EigenSollRest = neuErzeugt.EigenSoll;
        }

        /// <summary>
        /// Sums the planned own-work hours of every generated package of one phase type. It is used
        /// for the phase summaries written on save.
        /// </summary>
        private double BerechneSummeEigenleistung(Projektvorlagetyp.Typen typ)
        {
            return Model.Projekt.Projektobjekte.Where(c => c.Typ == typ).Select(c => c.EigenSoll).Sum();
        }

        /// <summary>
        /// A phase summary is filled only when that phase's template name was stored during
        /// generation. It has the form "name (1000 h, 123.4h)": total effort rounded to whole
        /// hours, then own-work hours to one decimal.
        /// </summary>
        private void ProjektSpeichern_Click(object sender, RoutedEventArgs e)
        {

            Model.Projekt.VorarbeitenInfo = "";
            if (!string.IsNullOrEmpty(Model.Projekt.VorlageDach))
            {
                Model.Projekt.VorarbeitenInfo = Model.Projekt.VorlageDach + " (" + Model.Projekt.AufwandDach.ToString("0") + " h, " + BerechneSummeEigenleistung(Projektvorlagetyp.Typen.Vorarbeiten).ToString("F1") + "h)";
            }
            Model.Projekt.RohbauInfo = "";
            if (!string.IsNullOrEmpty(Model.Projekt.VorlageRohbau))
            {
                Model.Projekt.RohbauInfo = Model.Projekt.VorlageRohbau + " (" + Model.Projekt.AufwandRohbau.ToString("0") + " h, " + BerechneSummeEigenleistung(Projektvorlagetyp.Typen.Rohbau).ToString("F1") + "h)";
            }
            Model.Projekt.AussenausbauInfo = "";
            if (!string.IsNullOrEmpty(Model.Projekt.VorlageAussenausbau))
            {
                Model.Projekt.AussenausbauInfo = Model.Projekt.VorlageAussenausbau + " (" + Model.Projekt.AufwandAussenausbau.ToString("0") + " h, " + BerechneSummeEigenleistung(Projektvorlagetyp.Typen.AusbauAussen).ToString("F1") + "h)";
            }
            Model.Projekt.InnenausbauInfo = "";
            if (!string.IsNullOrEmpty(Model.Projekt.VorlageInnenausbau))
            {
                Model.Projekt.InnenausbauInfo = Model.Projekt.VorlageInnenausbau + " (" + Model.Projekt.AufwandInnenausbau.ToString("0") + " h, " + BerechneSummeEigenleistung(Projektvorlagetyp.Typen.AusbauInnen).ToString("F1") + "h)";
            }

            // The project, all generated packages and any copied activities are added to the
            // context. The template entities they reference were loaded through this same context.
            Context.Projekte.Add(Model.Projekt);
            Context.Projektobjekte.AddRange(Model.Projekt.Projektobjekte);

            if (Model.Taetigkeiten != null && Model.Taetigkeiten.Count() > 0)
            {
                Context.Taetigkeiten.AddRange(Model.Taetigkeiten);
            }

            // Packages without a project are reported one message each, but saving still
            // continues.
            foreach (Projektobjekt po in Model.Projekt.Projektobjekte.Where(c => c.Projekt == null))
            {
                Message.Msg("Achtung Fehler beim Speichern: Vorgang hat kein Projekt: " + po.Bezeichnung);
            }

            // The first save persists the new graph before the BearbeiteProjekt call works on the
            // packages, and the second save stores what that call changes.
            Context.SaveChanges();

            BearbeiteProjekt.AbhaengigkeitenFuerTrennungBauteileEinfuegen(Model.Projektobjekte, Model.Projekt);
            Context.SaveChanges();

            // After saving, MainWindow.Clear is called.
            MainWindow.Clear();
        }

        /// <summary>
        /// Recomputes the displayed worker averages after an effort field loses focus.
        /// </summary>
        private void Aufwand_LostFocus(object sender, RoutedEventArgs e)
        {
            DurchschnittlicheAnzahlMitarbeiter();
        }

        /// <summary>
        /// First validates each end/begin pair and stops at the first bad pair with a message. It
        /// then fills still-empty date pickers with defaults from dates already in the model, then
        /// refreshes the worker averages and the phase percentages. Setting SelectedDate here can
        /// raise this handler again, which preventEvent stops.
        /// </summary>
        private void BeginnEnde_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (preventEvent)
                return;

            preventEvent = true;

            // A lifted comparison on nullable DateTime is false when either side is null, so pairs
            // with a missing date pass these checks.
            if (Model.Projekt.Ende <= Model.Projekt.Beginn)
            {
                Melmelix.Logic.Message.Msg("Das Projektende muss nach dem Projektbeginn liegen");
                preventEvent = false;
                return;
            }

            if (Model.Projekt.EndeRohbauAngepasst <= Model.Projekt.BeginnRohbau)
            {
                Melmelix.Logic.Message.Msg("Das Ende beim Rohbau muss nach dem Beginn liegen");
                preventEvent = false;
                return;
            }

            if (Model.Projekt.EndeAussenausbauAngepasst <= Model.Projekt.BeginnAussenausbau)
            {
                Melmelix.Logic.Message.Msg("Das Ende beim Aussenausbau muss nach dem Beginn liegen");
                preventEvent = false;
                return;
            }

            if (Model.Projekt.EndeInnenausbauAngepasst <= Model.Projekt.BeginnInnenausbau)
            {
                Melmelix.Logic.Message.Msg("Das Ende beim Innenausbau muss nach dem Beginn liegen");
                preventEvent = false;
                return;
            }

            if (Model.Projekt.EndeDachAngepasst <= Model.Projekt.BeginnDach)
            {
                Melmelix.Logic.Message.Msg("Das Ende bei den Vorarbeiten muss nach dem Beginn liegen");
                preventEvent = false;
                return;
            }

            // For example, a project start on the 1st gives a Vorarbeiten start on the 8th.
            if (Model.Projekt.Beginn.HasValue && !BeginDach.SelectedDate.HasValue)
                BeginDach.SelectedDate = Model.Projekt.Beginn.Value.AddDays(7); // 1 Woche Puffer vor

            if (Model.Projekt.BeginnRohbau.HasValue && !EndeDach.SelectedDate.HasValue)
                EndeDach.SelectedDate = Model.Projekt.BeginnRohbau.Value;

            if (Model.Projekt.EndeDach.HasValue && !beginRohbau.SelectedDate.HasValue)
                beginRohbau.SelectedDate = Model.Projekt.EndeDach.Value;

            if (Model.Projekt.EndeRohbau.HasValue && !BeginAussen.SelectedDate.HasValue)
                BeginAussen.SelectedDate = Model.Projekt.EndeRohbau.Value.AddDays(-7.0); // 1 Woche Puffer vor

            // The configured outdoor buffer, in days, is subtracted from the project end.
            if (Model.Projekt.Ende.HasValue && !EndeAussen.SelectedDate.HasValue)
                EndeAussen.SelectedDate = Model.Projekt.Ende.Value.AddDays(-Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.PufferAussen, true)); // Puffer vor

            if (Model.Projekt.BeginnAussenausbau.HasValue && !BeginInnen.SelectedDate.HasValue)
                BeginInnen.SelectedDate = Model.Projekt.BeginnAussenausbau.Value.AddDays(7); // 1 Woche Puffer vor

            // The interior phase uses its own configured buffer, also subtracted from the project
            // end.
            if (Model.Projekt.Ende.HasValue && !EndeInnen.SelectedDate.HasValue)
                EndeInnen.SelectedDate = Model.Projekt.Ende.Value.AddDays(-Melmelix.Model.Konfiguration.SettingAsInt(Melmelix.Model.Konfiguration.PufferInnen, true)); // Puffer vor

            DurchschnittlicheAnzahlMitarbeiter();

            AufbauAbbau();

            preventEvent = false;
        }

        /// <summary>
        /// Shows each phase's average worker count, computed by the Projekt properties, to two
        /// decimals.
        /// </summary>
        private void DurchschnittlicheAnzahlMitarbeiter()
        {
            txtAnzahlMitarbeiterRohbau.Text = Model.Projekt.AnzahlMitarbeiterRohbau.ToString("0.00");
            txtAnzahlMitarbeiterAussenausbau.Text = Model.Projekt.AnzahlMitarbeiterAussenausbau.ToString("0.00");
            txtAnzahlMitarbeiterInnenausbau.Text = Model.Projekt.AnzahlMitarbeiterInnenausbau.ToString("0.00");
            txtAnzahlMitarbeiterDach.Text = Model.Projekt.AnzahlMitarbeiterDach.ToString("0.00");
        }

        /// <summary>
        /// Counts days from start (inclusive) up to end (exclusive), using the whole-day part of
        /// the span. It adds the working hours of every day not inside a free period and divides by
        /// 8 using integer division. Hours is the whole-hour component of the TimeSpan, so five
        /// days of 7:30 count 7 h each, and 35 / 8 gives 4. The free periods are loaded from the
        /// database on each call.
        /// </summary>
        private int AnzahlArbeitstage(DateTime start, DateTime ende)
        {
            List<Bauplanung.Model.Arbeitsfrei> arbeitsfrei = Bauplanung.Model.Arbeitsfrei.GetAll(Context);

            Tagesarbeitszeit tagesarbeitszeit = new Tagesarbeitszeit();

            int tageGesamt = ende.Subtract(start).Days;
            int stundenGesamt = 0;
            for (int i = 0; i < tageGesamt; i++)
            {
                if (!IstArbeitsfrei(start.AddDays(i), arbeitsfrei))
                    stundenGesamt += tagesarbeitszeit.ArbeitszeitFuerTag(start.AddDays(i).DayOfWeek).Hours;
            }
            return stundenGesamt / 8;
        }

        /// <summary>
        /// Both period bounds are inclusive. The comparison includes the time of day carried by
        /// datum.
        /// </summary>
        private bool IstArbeitsfrei(DateTime datum, List<Bauplanung.Model.Arbeitsfrei> arbeitsfreieTage)
        {
            foreach (Bauplanung.Model.Arbeitsfrei af in arbeitsfreieTage)
            {
                if (af.ErsterTag <= datum && af.LetzterTag >= datum)
                    return true;
            }
            return false;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        /// <summary>
        /// Opens the diagram for the current Projekt, whether or not it has been saved.
        /// </summary>
        private void ProjektDiagramm_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowProjektdiagramm(Model.Projekt);
        }

        /// <summary>
        /// The three checkbox pairs below only enable or disable the matching predecessor text box.
        /// </summary>
        private void chkRohbau_Unchecked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerRohbau.IsEnabled = false;
        }

        private void chkRohbau_Checked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerRohbau.IsEnabled = true;
        }

        private void chkAussen_Unchecked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerAussen.IsEnabled = false;
        }
        private void chkAussen_Checked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerAussen.IsEnabled = true;
        }
        private void chkInnen_Unchecked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerInnen.IsEnabled = false;
        }
        private void chkInnen_Checked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerInnen.IsEnabled = true;
        }

        /// <summary>
        /// The distribution dialog needs at least one section. With exactly one section a note is
        /// shown, but the dialog still opens. If the floor table is missing or its length differs,
        /// it is reset to AnzahlStockwerke for every section; for example, 3 sections with 4 floors
        /// give 4, 4, 4. Results come back through the two callbacks, not as a return value.
        /// </summary>
        private void btnVerteilschluessel_Click(object sender, RoutedEventArgs e)
        {
            double bauteile = this.Model.Projekt.AnzahlBauteile;
            if (bauteile < 1)
            {
                Message.Msg("Bitte geben Sie zuerst die Anzahl an Bauteilen an.");
                return;
            }

            if (bauteile == 1)
            {
                Message.Msg("Bei nur einem Bauteil kann die Verteilung des Aufwands nicht angepasst werden.");
            }

            if (StockwerkeJeBauteil == null || StockwerkeJeBauteil.Count() != bauteile)
            {
                StockwerkeJeBauteil = new List<int>();
                for (int b = 0; b < bauteile; b++)
                    StockwerkeJeBauteil.Add(this.Model.Projekt.AnzahlStockwerke);
            }

            ProzentVerteilung verteilung = new ProzentVerteilung(StockwerkeJeBauteil, VerteilschluesselCallback, StockwerkeCallback);
            verteilung.Show();
        }

        /// <summary>
        /// Replaces the distribution table; it takes effect at the next generation and is ignored
        /// there if its row count no longer matches.
        /// </summary>
        public void VerteilschluesselCallback(List<List<double>> werte)
        {
            ProzentVerteilung = werte;
        }

        /// <summary>
        /// Replaces the per-section floor counts; they take effect at the next generation.
        /// </summary>
        public void StockwerkeCallback(List<int> werte)
        {
            StockwerkeJeBauteil = werte;
        }

        /// <summary>
        /// Reruns the four selection handlers after a date change so the percentages and own-work
        /// shares are recomputed. The handlers never read their arguments, so null is passed.
        /// </summary>
        private void AufbauAbbau()
        {
            cmbVorarbeiten_Selected(null, null);
            cmbRohbau_Selected(null, null);
            cmbAussen_Selected(null, null);
            cmbInnen_Selected(null, null);
        }

        /// <summary>
        /// The percentage is (min(n, B) − 1) / (n + B − 1) × 100, where n is the template package
        /// count and B the section count. For example, n = 5 and B = 3 give 2 / 7 × 100 ≈ 28.6,
        /// stored as 28. With one section the result is 0, and the configured values are kept. A
        /// template without packages returns early and skips the own-work share as well.
        /// </summary>
        private void cmbVorarbeiten_Selected(object sender, RoutedEventArgs e)
        {
            Projektvorlage v = cmbVorarbeiten.SelectedItem as Projektvorlage;
            if(v != null)
            {
                if (Model.Projekt.AnzahlBauteile > 0)
                {
                    int anzahlVorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).Count();
                    if (anzahlVorgaenge == 0)
                        return;
                    double aufbauAbbauProzent = (double)(Math.Min(anzahlVorgaenge, Model.Projekt.AnzahlBauteile) - 1) / (double)(anzahlVorgaenge + Model.Projekt.AnzahlBauteile - 1) * 100.0;
                    if (aufbauAbbauProzent != 0)
                    {
                        txtVorarbeitenAbbau.Text = ((int)aufbauAbbauProzent).ToString();
                        txtVorarbeitenAufbau.Text = ((int)aufbauAbbauProzent).ToString();
                        Model.Projekt.VorarbeitenAufbau = (int)aufbauAbbauProzent;
                        Model.Projekt.VorarbeitenAbbau = (int)aufbauAbbauProzent;
                    }
                }

                // The own-work share sums ProzentGesamtaufwand × Prozentsatz over the own-work
                // activities, then divides by 100 and truncates. For example, a 20 % package with
                // a 50 % own activity gives 1000 / 100 = 10.
                List<Projektobjekt> vorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).ToList();
                double summeEigenanteil = 0.0;
                foreach (Projektobjekt po in vorgaenge)
                {
                    var taetigkeiten = Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID).ToList();
                    foreach(Taetigkeit t in taetigkeiten)
                    {
                        if(t.IstEigenleistung)
                        {
                            summeEigenanteil += po.ProzentGesamtaufwand * t.Prozentsatz;
                        }
                    }
                }
                txtEigenanteilVorarbeiten.Text = ((int)(summeEigenanteil / 100)).ToString();
            }
        }

        /// <summary>
        /// Same calculation as for Vorarbeiten, except that n is multiplied by AnzahlStockwerke
        /// whether or not the floor checkbox is set. For example, 4 packages, 3 floors and 2
        /// sections give n = 12 and (2 − 1) / 13 × 100 ≈ 7.7, stored as 7.
        /// </summary>
        private void cmbRohbau_Selected(object sender, SelectionChangedEventArgs e)
        {
            Projektvorlage v = cmbRohbau.SelectedItem as Projektvorlage;
            if (v != null)
            {
                if (Model.Projekt.AnzahlBauteile > 0)
                {
                    int anzahlVorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).Count() * Model.Projekt.AnzahlStockwerke;
                    if (anzahlVorgaenge == 0)
                        return;
                    double aufbauAbbauProzent = (double)(Math.Min(anzahlVorgaenge, Model.Projekt.AnzahlBauteile) - 1) / (double)(anzahlVorgaenge + Model.Projekt.AnzahlBauteile - 1) * 100.0;
                    if (aufbauAbbauProzent != 0)
                    {
                        txtRohbauAufbau.Text = ((int)aufbauAbbauProzent).ToString();
                        txtRohbauAbbau.Text = ((int)aufbauAbbauProzent).ToString();
                        Model.Projekt.RohbauAufbau = (int)aufbauAbbauProzent;
                        Model.Projekt.RohbauAbbau = (int)aufbauAbbauProzent;
                    }
                }

                List<Projektobjekt> vorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).ToList();
                double summeEigenanteil = 0.0;
                foreach (Projektobjekt po in vorgaenge)
                {
                    var taetigkeiten = Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID).ToList();
                    foreach (Taetigkeit t in taetigkeiten)
                    {
                        if (t.IstEigenleistung)
                        {
                            summeEigenanteil += po.ProzentGesamtaufwand * t.Prozentsatz;
                        }
                    }
                }
                txtEigenanteilRohbau.Text = ((int)(summeEigenanteil / 100)).ToString();
            }
        }

        /// <summary>
        /// Same percentage and own-work calculation as for Vorarbeiten, writing the outdoor fields.
        /// </summary>
        private void cmbAussen_Selected(object sender, SelectionChangedEventArgs e)
        {
            Projektvorlage v = cmbAußenausbau.SelectedItem as Projektvorlage;
            if (v != null)
            {
                if (Model.Projekt.AnzahlBauteile > 0)
                {
                    int anzahlVorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).Count();
                    if (anzahlVorgaenge == 0)
                        return;
                    double aufbauAbbauProzent = (double)(Math.Min(anzahlVorgaenge, Model.Projekt.AnzahlBauteile) - 1) / (double)(anzahlVorgaenge + Model.Projekt.AnzahlBauteile - 1) * 100.0;
                    if (aufbauAbbauProzent != 0)
                    {
                        txtAussenAufbau.Text = ((int)aufbauAbbauProzent).ToString();
                        txtAussenAbbau.Text = ((int)aufbauAbbauProzent).ToString();
                        Model.Projekt.AussenausbauAufbau = (int)aufbauAbbauProzent;
                        Model.Projekt.AussenausbauAbbau = (int)aufbauAbbauProzent;
                    }
                }

                List<Projektobjekt> vorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).ToList();
                double summeEigenanteil = 0.0;
                foreach (Projektobjekt po in vorgaenge)
                {
                    var taetigkeiten = Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID).ToList();
                    foreach (Taetigkeit t in taetigkeiten)
                    {
                        if (t.IstEigenleistung)
                        {
                            summeEigenanteil += po.ProzentGesamtaufwand * t.Prozentsatz;
                        }
                    }
                }
                txtEigenanteilAussen.Text = ((int)(summeEigenanteil / 100)).ToString();
            }
        }

        /// <summary>
        /// Same percentage and own-work calculation as for Vorarbeiten, writing the interior
        /// fields.
        /// </summary>
        private void cmbInnen_Selected(object sender, SelectionChangedEventArgs e)
        {
            Projektvorlage v = cmbInnenausbau.SelectedItem as Projektvorlage;
            if (v != null)
            {
                if (Model.Projekt.AnzahlBauteile > 0)
                {
                    int anzahlVorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).Count();
                    if (anzahlVorgaenge == 0)
                        return;
                    double aufbauAbbauProzent = (double)(Math.Min(anzahlVorgaenge, Model.Projekt.AnzahlBauteile) - 1) / (double)(anzahlVorgaenge + Model.Projekt.AnzahlBauteile - 1) * 100.0;
                    if (aufbauAbbauProzent != 0)
                    {
                        txtInnenAufbau.Text = ((int)aufbauAbbauProzent).ToString();
                        txtInnenAbbau.Text = ((int)aufbauAbbauProzent).ToString();
                        Model.Projekt.InnenausbauAufbau = (int)aufbauAbbauProzent;
                        Model.Projekt.InnenausbauAbbau = (int)aufbauAbbauProzent;
                    }
                }

                List<Projektobjekt> vorgaenge = Context.Projektobjekte.Where(c => c.Projektvorlage.ID == v.ID).ToList();
                double summeEigenanteil = 0.0;
                foreach (Projektobjekt po in vorgaenge)
                {
                    var taetigkeiten = Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID).ToList();
                    foreach (Taetigkeit t in taetigkeiten)
                    {
                        if (t.IstEigenleistung)
                        {
                            summeEigenanteil += po.ProzentGesamtaufwand * t.Prozentsatz;
                        }
                    }
                }
                txtEigenanteilInnen.Text = ((int)(summeEigenanteil / 100)).ToString();
            }
        }

        #region ignored

        private void AnzahlBauteile_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #endregion


    }
}
