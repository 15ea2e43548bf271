/*
 * Creates a new daily report (Tagesbericht) for one project and date, prefills it from the latest
 * earlier report, and saves it with all its rows through one DBContext. The constructor creates
 * Displayed, and Vorbelegungen then loads the previous report. From it Vorbelegungen fills the
 * staff, subcontractor and equipment lists and builds the progress rows with ErzeugeGeleistet.
 * Until the user saves, every edit stays in private lists. Speichern_Click validates those lists
 * and adds them to the context. It then runs SpeichereGeleistet, which derives per-row hours and
 * an efficiency factor, updates the live Projektobjekt and Taetigkeit entities and adds history
 * rows. The save is committed with one SaveChanges, and a failed save is rolled back in the
 * context.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melmelix.Logic;
using Bauplanung.Model;

namespace Bauplanung.Views.Tagesberichte
{
    /// <summary>
    /// Interaktionslogik für BearbeiteTagesbericht.xaml
    /// </summary>
    public partial class BearbeiteTagesbericht : UserControl
    {

        #region private fields 

        /// <summary>
        /// The report being created; it is never loaded from the database. Every row created or
        /// cloned in this control has its Tagesbericht set to this object, and mainGrid binds to
        /// it.
        /// </summary>
        private Tagesbericht Displayed { get; set; }

        /// <summary>
        /// Latest report of the same project with an earlier date, or null when this is the first
        /// one. Its running totals are the base that SetStundenProduktiv and
        /// SetStundenNichtProduktiv add today's hours to, so repeated recalculation never
        /// accumulates.
        /// </summary>
        private Tagesbericht LetzterBericht { get; set; }

        /// <summary>
        /// Plain lists raise no change notifications, so the add and delete handlers set the list
        /// view's ItemsSource to null and back to make it show the change.
        /// </summary>
        private List<PersonalTagesbericht> PersonalNichtProduktiv { get; set; } = new List<PersonalTagesbericht>();
        private List<PersonalTagesbericht> PersonalProduktiv { get; set; } = new List<PersonalTagesbericht>();
        private List<Fremdfirma> Fremdfirmen { get; set; } = new List<Fremdfirma>();
        /// <summary>
        /// Holds each Projektobjekt row followed by its Taetigkeit rows. ErzeugeGeleistet replaces
        /// the whole collection; it is never patched in place.
        /// </summary>
        private ObservableCollection<Geleistet> GeleisteteArbeiten { get; set; }
        /// <summary>
        /// An ObservableCollection, so the delete handlers for equipment only call Remove and the
        /// list view updates itself.
        /// </summary>
        private ObservableCollection<Geraet> Vorhaltegeraete { get; set; } = new ObservableCollection<Geraet>();
        private ObservableCollection<Leistungsgeraet> Leistungsgeraete { get; set; } = new ObservableCollection<Leistungsgeraet>();

        /// <summary>
        /// Every query, add and save in this control goes through this one context, so loaded
        /// lookups, modified entities and new rows share one change tracker.
        /// </summary>
        private DBContext Context { get; set; } = new DBContext();

        /// <summary>
        /// suppress selectall handler at beginning
        /// </summary>
        bool SuppressAction = true;

        #endregion

        /// <summary>
        /// Precondition: projektID must exist. Vorbelegungen reads Displayed.Projekt.ID, and
        /// FirstOrDefault would leave Projekt null.
        /// </summary>
        public BearbeiteTagesbericht(long projektID, DateTime datum)
        {
            InitializeComponent();

            var projekt = Context.Projekte.Where(c => c.ID == projektID).FirstOrDefault();

            this.Displayed = new Tagesbericht() { Projekt = projekt, Datum = datum };

            // Subscribed before Vorbelegungen assigns lstGeleistet.ItemsSource, so the row
            // colouring also runs for the first generation of containers.
            this.lstGeleistet.ItemContainerGenerator.StatusChanged += new EventHandler(ContainerStatusChanged);

            Vorbelegungen(); //Vorbelegung mit Daten des letzten Tagesberichts

            // Bound only after Vorbelegungen, so the bindings already see the totals that
            // SetStunden* wrote into Displayed.
            this.mainGrid.DataContext = Displayed;

            // Cleared last, so AlleTaetigkeiten_Checked ignores any Checked event raised while the
            // control is still being built.
            SuppressAction = false;
        }

        /// <summary>
        /// Copies the last report's lists into new rows for the new date, recomputes the running
        /// totals, and builds the progress rows. Both branches end with the totals and the progress
        /// list being set.
        /// </summary>
        private void Vorbelegungen()
        {
            // The comparison is strictly "earlier", so a report with the same date is never used
            // as the template. Of several earlier ones, the latest date wins.
            var letzterBericht = Context.Tagesberichte
                .Where(c => c.Projekt.ID == this.Displayed.Projekt.ID && c.Datum < Displayed.Datum)
                .OrderByDescending(c => c.Datum)
                .FirstOrDefault();

            this.LetzterBericht = letzterBericht;   

            if (letzterBericht != null)
            {
                // Non-productive rows also load Gewerk, because only they get a Gewerke selection
                // list below. Productive rows do not.
                var lastPersonalNichtProduktiv = Context.PersonalTagesberichte
                    .Include("PersonalTyp")
                    .Include("Gewerk")
                    .Where(c => c.IstProduktiv == false && c.Tagesbericht.ID == letzterBericht.ID)
                    .OrderBy(c => c.Name).ToList();
                var lastPersonalProduktiv = Context.PersonalTagesberichte
                    .Include("PersonalTyp")
                    .Where(c => c.IstProduktiv == true && c.Tagesbericht.ID == letzterBericht.ID)
                    .OrderBy(c => c.Name).ToList();
                var lastFremdfirmen = Context.Fremdfirmen
                    .Include("Gewerk")
                    .Where(c => c.Tagesbericht.ID == letzterBericht.ID)
                    .OrderBy(c => c.Name).ToList();
                var lastGeraete = Context.Geraete
                    .Include("VorhaltegeraetTyp")
                    .Include("Gewerk")
                    .Where(c => c.Tagesbericht.ID == letzterBericht.ID)
                    .OrderBy(c => c.VorhaltegeraetTyp.Bezeichnung).ToList();
                var lastLeistungsgeraete = Context.Leistungsgeraete
                    .Include("LeistungsgeraetTyp")
                    .Include("Gewerk")
                    .Where(c => c.Tagesbericht.ID == letzterBericht.ID)
                    .OrderBy(c => c.LeistungsgeraetTyp.Bezeichnung).ToList();

                // clone the rows as my in the dialog new ones, can't use the ones loaded because they would get added again
                PersonalNichtProduktiv = new List<PersonalTagesbericht>();
                lastPersonalNichtProduktiv.ForEach(c => { PersonalNichtProduktiv.Add(Utils.CloneDeep(c)); });
                PersonalProduktiv = new List<PersonalTagesbericht>();
                lastPersonalProduktiv.ForEach(c => { PersonalProduktiv.Add(Utils.CloneDeep(c)); });
                Fremdfirmen = new List<Fremdfirma>();
                lastFremdfirmen.ForEach(c => { Fremdfirmen.Add(Utils.CloneDeep(c)); });
                Vorhaltegeraete = new ObservableCollection<Geraet>();
                // Equipment and Leistungsgeraete go through CloneDeepMitGewerk, while staff and
                // subcontractors use CloneDeep.
                lastGeraete.ForEach(c => { Vorhaltegeraete.Add(Utils.CloneDeepMitGewerk(c)); });
                Leistungsgeraete = new ObservableCollection<Leistungsgeraet>();
                lastLeistungsgeraete.ForEach(c => { Leistungsgeraete.Add(Utils.CloneDeepMitGewerk(c)); });

                //SPEZIAL: Geräte- und Leistungslisten
                int deltaTage = Displayed.Datum.Subtract(letzterBericht.Datum).Days;

                // Listenrund herum initalisieren lassen
                List<PersonalTyp> personalTypen = Context.PersonalTypen.ToList();
                List<Gewerk> gewerke = Context.Gewerke.OrderBy(c => c.Kuerzel).ToList();


                // Only productive staff get their hours reset to Utils.AnzahlArbeitsstunden for
                // the new date. Non-productive staff keep the hours from the previous report.
                PersonalProduktiv.ForEach(c => { c.Arbeitszeit = Utils.AnzahlArbeitsstunden(Displayed.Datum); }); // vorgelegt mit gesetzlichen Arbeitszeiten
                // All rows share the same lookup list instances, so each lookup is queried once
                // rather than once per row.
                PersonalProduktiv.ForEach(c => { c.PersonalTypen = personalTypen; });
                PersonalProduktiv.ForEach(c => { c.Tagesbericht = Displayed; });
                PersonalNichtProduktiv.ForEach(c => { c.Tagesbericht = Displayed; });
                PersonalNichtProduktiv.ForEach(c => { c.PersonalTypen = personalTypen; });
                PersonalNichtProduktiv.ForEach(c => { c.Gewerke = gewerke; });
                Fremdfirmen.ForEach(c => { c.Tagesbericht = Displayed; });
                Fremdfirmen.ForEach(c => { c.Gewerke = gewerke; });

                //Vorhaltegeräte
                List<VorhaltegeraetTyp> vorhaltegeraetTypen = Context.VorhaltegeraetTypen.Include("Gewerk").Include("EinheitVorhaltegeraet").OrderBy(c => c.Bezeichnung).ToList();
                // ToList is needed because ObservableCollection has no ForEach. The lambdas change
                // properties of the rows, not the collection.
                Vorhaltegeraete.ToList().ForEach(c => { c.VorhaltegeraetTypen = vorhaltegeraetTypen; });
                Vorhaltegeraete.ToList().ForEach(c => { c.Gewerke = gewerke; });
                Vorhaltegeraete.ToList().ForEach(c => { c.Tagesbericht = Displayed; });
                // deltaTage is the whole-day distance to the last report. Example: last report on
                // the 10th and this one on the 13th give 3.
                Vorhaltegeraete.ToList().ForEach(c => { c.SummeVorhaltetage = deltaTage; });
                // Must run before the next line, which overwrites Bisher. Example: Bisher 10
                // becomes BisherLetzterBericht 10. With Menge 2 and deltaTage 3, Bisher then
                // becomes 10 + 3 * 2 = 16.
                Vorhaltegeraete.ToList().ForEach(c => { c.BisherLetzterBericht = c.Bisher; });
                Vorhaltegeraete.ToList().ForEach(c => { c.Bisher = c.Bisher + deltaTage * c.Menge; });

                //Leistungsgeraete               
                List<LeistungsgeraetTyp> leistungsgeraetTypen = Context.LeistungsgeraetTypen.Include("Gewerk").Include("EinheitLeistungsgeraet").OrderBy(c => c.Bezeichnung).ToList();
                Leistungsgeraete.ToList().ForEach(c => { c.Tagesbericht = Displayed; });
                Leistungsgeraete.ToList().ForEach(c => { c.LeistungsgeraetTypen = leistungsgeraetTypen; });
                Leistungsgeraete.ToList().ForEach(c => { c.Gewerke = gewerke; });


                // und die gelisteten Elemente muss ich natürlich an den Formausdruck binden, denn sonst erscheint nichts!
                lstPersonalNichtProduktiv.ItemsSource = PersonalNichtProduktiv;
                // ItemsSource is only assigned when a previous report exists. For a first report
                // the lists stay empty, and the add handlers bind them later.
                lstPersonalProduktiv.ItemsSource = PersonalProduktiv;
                lstFremdfirmen.ItemsSource = Fremdfirmen;
                lstGeraete.ItemsSource = Vorhaltegeraete;
                lstLeistungsGeraete.ItemsSource = Leistungsgeraete;
            }
            else
            {
                // Reached only for the project's first report. The totals below then contain only
                // today's hours, and the equipment lists start empty.
                Message.Msg("Sie erfassen den ersten Tagesbericht zu diesem Bauprojekt." + Environment.NewLine + "Bitte beachten Sie, dass bei nachträglichen Änderungen am Projekt die Tagesberichte nicht korrigiert werden." + Environment.NewLine + "Stellen Sie sicher, dass die  Soll Daten der zu erfassenden Tätigkeiten korrekt sind (für gesamtes Projekt nicht erforderlich).", "Achtung");
            }

            // With a null previous report, the totals are just today's sums, which are 0 for empty
            // lists.
            SetStundenNichtProduktiv(letzterBericht);
            SetStundenProduktiv(letzterBericht);

            // Projektobjekte
            this.GeleisteteArbeiten = ErzeugeGeleistet(this.Displayed.Projekt.ID, true);
            // The first build shows only objects with Abarbeitungsgrad below 100, because
            // nurOffene is passed as true.
            this.lstGeleistet.ItemsSource = this.GeleisteteArbeiten;

        }

        /// <summary>
        /// Sums today's productive hours, adds the previous report's running total and writes the
        /// result into Displayed. Example: rows of 8 and 7.5 hours give 15.5, and a previous total
        /// of 100 gives 115.5, both rounded to 2 decimals. The base is always letzterBericht, so
        /// calling this after every edit gives the same result as calling it once.
        /// </summary>
        private void SetStundenProduktiv(Tagesbericht letzterBericht)
        {
            double heuteProduktiv = Math.Round(PersonalProduktiv.Sum(c => c.Arbeitszeit), 2);
            double gesamtProduktiv = heuteProduktiv;
            if (letzterBericht != null)
            {
                gesamtProduktiv = Math.Round(heuteProduktiv + letzterBericht.AufwandProduktivSummeSeitBeginn, 2);
            }
            Displayed.AufwandProduktivSummeSeitBeginn = gesamtProduktiv;
            lblStundenProduktiv.Content = "Stunden heute: " + heuteProduktiv.ToString() + ", Stunden gesamt: " + gesamtProduktiv.ToString();
        }

        /// <summary>
        /// Same calculation as SetStundenProduktiv for the non-productive list, written to
        /// AufwandNichtProduktivSummeSeitBeginn.
        /// </summary>
        private void SetStundenNichtProduktiv(Tagesbericht letzterBericht)
        {
            double heuteNichtProduktiv = Math.Round(PersonalNichtProduktiv.Sum(c => c.Arbeitszeit), 2);
            double gesamtNichtProduktiv = heuteNichtProduktiv;
            if (letzterBericht != null)
            {
                gesamtNichtProduktiv = Math.Round(heuteNichtProduktiv + letzterBericht.AufwandNichtProduktivSummeSeitBeginn, 2);
            }
            Displayed.AufwandNichtProduktivSummeSeitBeginn = gesamtNichtProduktiv;
            lblStundenNichtProduktiv.Content = "Stunden heute: " + heuteNichtProduktiv.ToString() + ", Stunden gesamt: " + gesamtNichtProduktiv.ToString();
        }
        /// <summary>
        /// The validations run first and each returns before anything is added to the context. A
        /// rejected click therefore leaves no state behind, and the user can correct the input and
        /// click again.
        /// </summary>
        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // Eigensoll in den Vorgängen muss natürlich korrigiert werden (ohne Auswirkung auf Projektfortschritt!!)

            // Checken, ob man richtige Werte eingegeben hat
            if (this.GeleisteteArbeiten.Where(c => c.GeleistetHeute > 100).Count() > 0)
            {                
                // Checks only the GeleistetHeute values as entered. Parent values derived from
                // their Taetigkeit rows are computed later, in SpeichereGeleistet.
                Message.Msg("Der Abarbeitungsgrad 'Ist (Abend %)' darf maximal 100% betragen.");
                return;
            }

            // Checken, ob man Items im Listview nicht gewählt hat
            if (Leistungsgeraete.ToList().Where(c => c.LeistungsgeraetTyp == null).Count() > 0 )
            {
                // A newly added equipment row has no type until the user picks one, so an unchosen
                // selection blocks saving.
                Message.Msg("Bitte wählen Sie alle Leistungsgeräte aus.");
                return;
            }
            if (Vorhaltegeraete.ToList().Where(c => c.VorhaltegeraetTyp == null).Count() > 0)
            {
                Message.Msg("Bitte wählen Sie alle Vorhaltegeräte aus.");
                return;
            }
            if (PersonalNichtProduktiv.ToList().Where(c => c.PersonalTyp == null).Count() > 0)
            {
                Message.Msg("Bitte wählen Sie bei allen Mitarbeitern einen Beruf aus.");
                return;
            }
            if (PersonalProduktiv.ToList().Where(c => c.PersonalTyp == null).Count() > 0)
            {
                Message.Msg("Bitte wählen Sie bei allen Mitarbeitern einen Beruf aus.");
                return;
            }

            // Speichern und Datenbankaktionen
            this.Context.Tagesberichte.Add(this.Displayed);
            // The rows enter the context only here, so rows deleted earlier through the list
            // handlers are never saved.
            this.Context.PersonalTagesberichte.AddRange(this.PersonalNichtProduktiv);
            this.Context.PersonalTagesberichte.AddRange(this.PersonalProduktiv);
            this.Context.Fremdfirmen.AddRange(this.Fremdfirmen);
            this.Context.Geraete.AddRange(this.Vorhaltegeraete);
            this.Context.Leistungsgeraete.AddRange(this.Leistungsgeraete);
            // Runs after the adds and before SaveChanges. Its changes to the tracked Projektobjekt
            // and Taetigkeit entities and its history rows are committed together with the report
            // in one SaveChanges.
            this.SpeichereGeleistet();


            try
            {
                this.Context.SaveChanges();
                // Runs only after a successful save.
                MainWindow.SucheTagesbericht();
            }
            catch (Exception ex)
            {
                // Undo what this save applied to the context, so that saving again neither adds
                // the report twice nor adds today's values once more.
                foreach (var entry in this.Context.ChangeTracker.Entries().ToList())
                {
                    // Every new entity from this attempt is detached. That includes Displayed, its
                    // rows and the history clones, and the next click's Add and AddRange calls
                    // attach them again.
                    if (entry.State == System.Data.Entity.EntityState.Added)
                    {
                        entry.State = System.Data.Entity.EntityState.Detached;
                    }
                    else if (entry.State == System.Data.Entity.EntityState.Modified)
                    {
                        // Restores scalar values changed by SchreibeLeistungenInDBObjekte.
                        // Example: a Taetigkeit.Menge raised from 10 to 12 by today's 2 goes back
                        // to 10, so a retry adds the 2 only once.
                        entry.CurrentValues.SetValues(entry.OriginalValues);
                        entry.State = System.Data.Entity.EntityState.Unchanged;
                    }
                }
                Message.Msg("Der Tagesbericht konnte nicht gespeichert werden.", ex);
            }
        }

        /// <summary>
        /// The call order is required. SetzeProzentErledigtInVorgaengenAusTaetigkeiten derives
        /// parent percentages and change flags. SetzeAbgearbeiteteSollstunden must run before the
        /// nominal sum and the writes below, which read AbgearbeiteteSollstunden, and Eigensoll and
        /// EigensollRest must be set before the parent rows are written.
        /// </summary>
        private void SpeichereGeleistet()
        {
            // 1. . Effizienz (Erbr. ST (nominell) / Erbr.ST (real)) 
            // hier muss ich das über das Aufmaß machen, weil das Ganze völlig unsinnig ist
            // bzw. ich weiss gar nicht ob sich das Teil lohnt, weil die ausgeführte Arbeitszeit
            // bei uns sowieso schon von der Anzahl Arbeitern und Stunden abhängt
            // d.h. es ist ein bisschen unsinnig zu sagen, dass wir mehr Arbeit nominell schaffen als wirklich
            // Komplizierter wird es sowieso durch interne Nachweise der Mitarbeiter

            SetzeProzentErledigtInVorgaengenAusTaetigkeiten(GeleisteteArbeiten);
            SetzeAbgearbeiteteSollstunden(GeleisteteArbeiten);
            SetzeEigensoll(GeleisteteArbeiten);
            SetzeEigensollRest(GeleisteteArbeiten);

            // Example: 12 nominal hours from Eigenleistung rows against 16 worked productive hours
            // gives effizienz 0.75. A row's 6 Sollstunden are then booked as 6 / 0.75 = 8 actual
            // hours. With 0 worked hours effizienz stays 0, and no actual hours are added
            // anywhere.
            double HeuteNominellGeleisteteStunden = HeuteNominellGeleisteteStundenInSumme(GeleisteteArbeiten);
            double HeuteGeleisteteStunden = HeuteGeleisteteStundenInSumme(PersonalProduktiv);
            double effizienz = 0;
            if (HeuteGeleisteteStunden != 0) effizienz = (HeuteNominellGeleisteteStunden / HeuteGeleisteteStunden);

            this.SchreibeLeistungenInDBObjekte(GeleisteteArbeiten, effizienz, Displayed);            
        }

        /// <summary>
        /// Works in two passes over the rows. The first updates the live entities and adds HT
        /// snapshots. The second adds full history clones. Parent rows come before their children
        /// in the list, so a parent's CloneForSave is set before its Taetigkeit rows read it in the
        /// second pass.
        /// </summary>
        private void SchreibeLeistungenInDBObjekte(ObservableCollection<Geleistet> geleisteteArbeiten, double effizienz, Tagesbericht tagesbericht)
        {
            foreach (var geleistet in geleisteteArbeiten)
            {
                if (geleistet.Taetigkeit == null)
                {
                    // A Projektobjekt row is only updated when its integer percentage changed.
                    // GeleistetGestern is stored as a string and converted back for the
                    // comparison.
                    if (Convert.ToInt32(geleistet.GeleistetGestern) != Convert.ToInt32(geleistet.GeleistetHeute))
                    {
                        // The Vorher_ fields keep the values from before today's update, taken
                        // before any of them is overwritten below.
                        geleistet.Projektobjekt.Vorher_Abarbeitungsgrad = geleistet.Projektobjekt.Abarbeitungsgrad;
                        geleistet.Projektobjekt.Vorher_AufwandIst = geleistet.Projektobjekt.AufwandIst;
                        geleistet.Projektobjekt.Vorher_TB_Gesamtsoll = geleistet.Projektobjekt.TB_Gesamtsoll;
                        geleistet.Projektobjekt.Vorher_TB_ErbrachteStundenSoll = geleistet.Projektobjekt.TB_ErbrachteStundenSoll;
                        geleistet.Projektobjekt.Vorher_TB_Restsoll = geleistet.Projektobjekt.TB_Restsoll;
                        geleistet.Projektobjekt.Vorher_TB_ErbrachteStundenIst = geleistet.Projektobjekt.TB_ErbrachteStundenIst;
                        geleistet.Projektobjekt.Vorher_EigenSoll = geleistet.Projektobjekt.EigenSoll;
                        geleistet.Projektobjekt.Vorher_EigenSollRest = geleistet.Projektobjekt.EigenSollRest;

                        geleistet.Projektobjekt.Abarbeitungsgrad = geleistet.GeleistetHeute;
                        // AufwandIst accumulates across reports, adding today's Sollstunden
                        // divided by effizienz.
                        if (effizienz != 0) geleistet.Projektobjekt.AufwandIst = geleistet.Projektobjekt.AufwandIst + Math.Round((geleistet.AbgearbeiteteSollstunden / effizienz), 2);
                        geleistet.Projektobjekt.TB_Gesamtsoll = geleistet.Projektobjekt.AufwandSoll;
                        // Example: AufwandSoll 200 at Abarbeitungsgrad 40 gives TB_Restsoll 200 *
                        // 60 / 100 = 120.
                        geleistet.Projektobjekt.TB_Restsoll = Math.Round(geleistet.Projektobjekt.AufwandSoll * (100 - geleistet.Projektobjekt.Abarbeitungsgrad) / 100, 2);
                        geleistet.Projektobjekt.TB_ErbrachteStundenSoll = Math.Round(geleistet.AbgearbeiteteSollstunden, 2);
                        if (effizienz != 0) geleistet.Projektobjekt.TB_ErbrachteStundenIst = geleistet.Projektobjekt.TB_ErbrachteStundenIst + Math.Round((geleistet.AbgearbeiteteSollstunden / effizienz), 2);
                        geleistet.Projektobjekt.EigenSoll = geleistet.Eigensoll;
                        geleistet.Projektobjekt.EigenSollRest = geleistet.EigensollRest;

                        //HT
                        var ht = Utils.CopyFlat<Projektobjekt, ProjektobjektHT>(geleistet.Projektobjekt);
                        //Der IST-Aufwand (der natürlich immer von Effizienzen abhängen wird) soll
                        //auch im History Tagesbericht so korrekt sein => sonst müsste man bei jeder Rechnung die Effizienz herausrechnen
                        ht.AufwandIst = geleistet.Projektobjekt.AufwandIst;  
                        // The snapshot gets the just-updated values explicitly. It also gets the
                        // live ID and takes the report date as GueltigAb.
                        ht.Abarbeitungsgrad = geleistet.Projektobjekt.Abarbeitungsgrad;
                        ht.AufwandSoll = geleistet.Projektobjekt.AufwandSoll; // nicht ändern, wenn dann ist das eine Störung!                        
                        ht.ProjektobjektID = geleistet.Projektobjekt.ID;
                        ht.GueltigAb = tagesbericht.Datum;
                        ht.Tagesbericht = tagesbericht;
                        Context.ProjektobjekteHT.Add(ht);
                    }
                }
                else
                {
                    // Unlike Projektobjekt rows, every Taetigkeit row is updated on each save,
                    // whether it changed or not.
                    geleistet.Taetigkeit.Vorher_Geleistet = geleistet.Taetigkeit.Geleistet;
                    geleistet.Taetigkeit.Vorher_TB_Gesamtsoll = geleistet.Taetigkeit.TB_Gesamtsoll;
                    geleistet.Taetigkeit.Vorher_TB_Restsoll = geleistet.Taetigkeit.TB_Restsoll;
                    geleistet.Taetigkeit.Vorher_TB_ErbrachteStundenSoll = geleistet.Taetigkeit.TB_ErbrachteStundenSoll;
                    geleistet.Taetigkeit.Vorher_TB_ErbrachteStundenIst = geleistet.Taetigkeit.TB_ErbrachteStundenIst;

                    geleistet.Taetigkeit.GewaehltesMaterial = geleistet.Material;
                    // Menge accumulates. Example: 10 plus today's 2.348 gives 12.348 rounded to
                    // 12.35.
                    geleistet.Taetigkeit.Menge = geleistet.Taetigkeit.Menge + Math.Round(geleistet.Menge, 2);
                    geleistet.Taetigkeit.Geleistet = geleistet.GeleistetHeute;
                    geleistet.Taetigkeit.TB_Gesamtsoll = geleistet.Taetigkeit.AufwandSoll;
                    geleistet.Taetigkeit.TB_Restsoll = Math.Round(geleistet.Taetigkeit.AufwandSoll * (100 - geleistet.Taetigkeit.Geleistet) / 100, 2);
                    geleistet.Taetigkeit.TB_ErbrachteStundenSoll = Math.Round(geleistet.AbgearbeiteteSollstunden, 2);
                    // Only Eigenleistung activities accumulate actual hours, and only when
                    // effizienz is positive.
                    if (geleistet.IstEigenleistung && effizienz > 0) geleistet.Taetigkeit.TB_ErbrachteStundenIst = geleistet.Taetigkeit.TB_ErbrachteStundenIst + Math.Round((geleistet.AbgearbeiteteSollstunden / effizienz), 2);
                    
                    geleistet.Taetigkeit.Gewerk = geleistet.Gewerk;

                    // HT
                    var ht = Utils.CopyFlat<Taetigkeit, TaetigkeitHT>(geleistet.Taetigkeit);
                    // Links the snapshot to the live Taetigkeit, with the report date as
                    // GueltigAb.
                    ht.TaetigkeitID = geleistet.Taetigkeit.ID;
                    ht.GueltigAb = tagesbericht.Datum;
                    ht.Tagesbericht = tagesbericht;
                    Context.TaetigkeitHT.Add(ht);
                }                
            }

            // Und jetzt die klassischen alten Tagesberichte die zu jedem geänderten
            // Vorgang und jeder geänderten Tätigkeit geschrieben werden mussten
            // als Historie (vollständig)            
            foreach (var geleistet in geleisteteArbeiten)
            {
                // Second pass: history clones that stay attached to this report as their own
                // database rows.
                if (geleistet.Taetigkeit == null)
                {
                    // GeleistetHeuteGeaendertFuerVorgang catches parents whose rounded percentage
                    // stayed the same while a child changed, or while a child has a quantity.
                    if (Convert.ToInt32(geleistet.GeleistetGestern) != Convert.ToInt32(geleistet.GeleistetHeute)
                            || geleistet.GeleistetHeuteGeaendertFuerVorgang)
                    {
                        // The navigation references are cleared, so the added history row does not
                        // point to the project, neighbours or templates. It keeps only the link to
                        // the report.
                        var clone = Utils.CopyFlat<Projektobjekt, Projektobjekt>(geleistet.Projektobjekt);
                        clone.Projekt = null;
                        clone.Nachfolger = null;
                        clone.Vorgaenger = null;
                        clone.Vorlageobjekt = null;
                        clone.Projektvorlage = null;
                        // jetzt das zusätzliche hinzufügen, das nur die History kennt
                        clone.Tagesbericht = tagesbericht;
                        // Stores both yesterday's and today's integer percentage, so the row
                        // records the step taken on this date.
                        clone.TB_GeleistetVorher = Convert.ToInt32(geleistet.GeleistetGestern);
                        clone.Abarbeitungsgrad = Convert.ToInt32(geleistet.GeleistetHeute);
                        clone.TB_Quelle = geleistet.Projektobjekt.ID; // verweis auf das echte Projektobjekt
                        if (effizienz > 0) clone.TB_ErbrachteStundenIst = Math.Round((geleistet.AbgearbeiteteSollstunden / effizienz), 2);
                        // Kept on the row so that the Taetigkeit clones of this parent, created
                        // later in this pass, can reference it.
                        geleistet.CloneForSave = clone;
                        Context.Projektobjekte.Add(clone);
                    }
                }
                else
                {
                    if (Convert.ToInt32(geleistet.GeleistetGestern) != Convert.ToInt32(geleistet.GeleistetHeute)
                        || geleistet.Menge > 0) // Wenn man eine Tätigkeit anlegt, ohne dass Fortschritt, aber Material dabei ist, soll das auch gespeichert werden
                    {
                        var clone = Utils.CopyFlat<Taetigkeit, Taetigkeit>(geleistet.Taetigkeit);
                        clone.GewaehltesMaterial = geleistet.Material;
                        // The clone holds only today's quantity, while the live Taetigkeit.Menge
                        // holds the accumulated total.
                        clone.Menge = geleistet.Menge;
                        clone.Tagesbericht = tagesbericht;
                        clone.TB_GeleistetVorher = Convert.ToInt32(geleistet.GeleistetGestern);
                        clone.Geleistet = Convert.ToInt32(geleistet.GeleistetHeute);
                        clone.Gewerk = geleistet.Gewerk;
                        clone.TB_Quelle = geleistet.Taetigkeit.ID; // verweis auf die echte Tätigkeit
                        if (effizienz > 0) clone.TB_ErbrachteStundenIst = Math.Round((geleistet.AbgearbeiteteSollstunden / effizienz), 2);
                        // A child clone is only made when its percentage changed or its Menge is
                        // above 0. Either case also set its parent's change flag, so the parent
                        // clone exists by this point.
                        clone.Projektobjekt = geleistet.VorgangZuTaetigkeit.CloneForSave;
                        Context.Taetigkeiten.Add(clone);
                    }
                }
            }
        }

        /// <summary>
        /// 2. der abgearbeitete Aufwand, wobei man dass nicht bei Systemen
        /// verwenden sollte, wo Vorgänge automatisch auf den Projektfortschritt einmultipliziert werden
        /// macht man nämlich teilweise durch die Effizienz wieder weg
        /// auf den Vorgang bezogen musss man natürlich Äpfel mit Äpfeln vergleichen, daher verrechnet man normalerweise
        /// mit dem Vorgang 
        /// soll abgearbeitet
        /// </summary>
        private static void SetzeAbgearbeiteteSollstunden(ObservableCollection<Geleistet> leistungen)
        {
            // Und ggf. Gruppierungen in Vorgängen auch übertragen auf Tätigkeiten
            foreach (var leistung in leistungen)
            {
                // Parent without children: the difference in percentage times the parent's
                // AufwandSoll. Example: 30 to 45 percent with AufwandSoll 80 gives 0.15 * 80 = 12.
                if ((leistung.Taetigkeit == null) && (leistung.Editierbar))
                {
                    double abgearbeitet = (Convert.ToInt32(leistung.GeleistetHeute) - Convert.ToInt32(leistung.GeleistetGestern)) / (100.0);
                    leistung.AbgearbeiteteSollstunden = abgearbeitet * leistung.Projektobjekt.AufwandSoll;
                }
                else
                {
                    if ((leistung.Taetigkeit == null) && (!leistung.Editierbar))
                    {
                        // Reset before summing, so a parent whose children are not Eigenleistung
                        // ends at 0.
                        leistung.AbgearbeiteteSollstunden = 0;
                        foreach (var kind in leistungen.Where(c => c.Taetigkeit != null && c.Projektobjekt.ID == leistung.Projektobjekt.ID && c.IstEigenleistung))
                        {
                            leistung.AbgearbeiteteSollstunden = leistung.AbgearbeiteteSollstunden + NominellAbgearbeitetTaetigkeit(kind);
                        }
                    }
                    else
                    {
                        // A Taetigkeit row. The value becomes negative when the percentage was
                        // lowered.
                        leistung.AbgearbeiteteSollstunden = NominellAbgearbeitetTaetigkeit(leistung);
                    }
                }
            }
        }

        /// <summary>
        /// Precondition: Taetigkeit is not null. Example: 20 to 50 percent with AufwandSoll 40
        /// gives 0.3 * 40 = 12.
        /// </summary>
        private static double NominellAbgearbeitetTaetigkeit(Geleistet taetigkeit)
        {
            return (Convert.ToInt32(taetigkeit.GeleistetHeute) - Convert.ToInt32(taetigkeit.GeleistetGestern)) / (100.0) * taetigkeit.Taetigkeit.AufwandSoll;
        }

        /// <summary>
        /// 1. Im Vorgang werden alle Leistungen aus den Tätigkeiten aufsummiert
        /// Musss in diesem Ansatz sein, weil die Tätigleistungen in den Tagesberichten zwingend
        /// als Summe im Vorgang erfasst werden müssen
        /// ist daher ein gemischter Ansatz
        /// neue Leistungen werden halt in Tätigkeiten geschrieben
        /// (dafür würde es diesen zweiten Koeff "Projektfortschritt" gar nicht mehr brauchen, weil der immer
        ///  Projektfortschritt"= 1 wäre, da die Leistungs- und Berichtsdaten in den
        /// Tätigkeiten liegen. Nachteil: Es ist noch schwieriger zu verstehen)
        /// </summary>
        private static void SetzeProzentErledigtInVorgaengenAusTaetigkeiten(ObservableCollection<Geleistet> leistungen)
        {
            foreach (var leistung in leistungen)
            {
                // Parents without children keep the percentage the user entered.
                if ((leistung.Taetigkeit == null) && (leistung.Editierbar)) continue;

                if ((leistung.Taetigkeit == null) && (!leistung.Editierbar))
                {
                    double sum = 0;
                    bool changed = false;
                    foreach (var kind in leistungen.Where(c => c.Taetigkeit != null && c.Projektobjekt.ID == leistung.Projektobjekt.ID))
                    {
                        // Each child contributes its percentage weighted by Prozentsatz. Example:
                        // children with Prozentsatz 60 and 40, at 50 and 100 percent, give 30 + 40
                        // = 70.
                        double part = Convert.ToInt32(kind.GeleistetHeute) / (100.0) * kind.Taetigkeit.Prozentsatz;
                        sum = sum + part;
                        // A child counts as changed when its percentage moved or when it has a
                        // non-zero quantity.
                        if ((kind.GeleistetHeute != Convert.ToInt32(kind.GeleistetGestern)) || (kind.Menge != 0))
                        {
                            changed = true;
                        }
                    }
                    leistung.GeleistetHeuteGeaendertFuerVorgang = changed;
                    // Overwrites the parent's GeleistetHeute. Convert.ToInt32 rounds to the
                    // nearest integer, and halves go to the even number, so 70.5 becomes 70.
                    leistung.GeleistetHeute = Convert.ToInt32(sum);
                }              
            }
        }

        /// <summary>
        /// For each parent with children, sums the full AufwandSoll of its Eigenleistung children.
        /// Example: 40 and 25 give Eigensoll 65.
        /// </summary>
        private static void SetzeEigensoll(ObservableCollection<Geleistet> leistungen)
        {
            // Nominell ausgeführte Vorgänge (IstEigenleistung) werden in diesen Spalten hier extra ausgewiesen, damit man erkennen kann, wie viel davon nominell mit Effizienzen ausgeführt wurde

            foreach (var leistung in leistungen)
            {
                if ((leistung.Taetigkeit == null) && (leistung.Editierbar)) continue;
                if ((leistung.Taetigkeit == null) && (!leistung.Editierbar))
                {
                    double sum = 0;
                    foreach (var kind in leistungen.Where(c => c.Taetigkeit != null && c.Projektobjekt.ID == leistung.Projektobjekt.ID && c.IstEigenleistung))
                    {
                        double part = kind.Taetigkeit.AufwandSoll;
                        sum = sum + part;
                    }
                    leistung.Eigensoll = Math.Round(sum, 2);
                }
            }
        }

        /// <summary>
        /// For each parent with children, sums what remains of its Eigenleistung children. Example:
        /// AufwandSoll 40 at 25 percent leaves 40 - 10 = 30.
        /// </summary>
        private static void SetzeEigensollRest(ObservableCollection<Geleistet> leistungen)
        {
            // Nominell ausgeführte Vorgänge (IstEigenleistung) werden in diesen Spalten hier extra ausgewiesen, damit man erkennen kann, wie viel davon nominell mit Effizienzen ausgeführt wurde
            foreach (var leistung in leistungen)
            {
                if ((leistung.Taetigkeit == null) && (leistung.Editierbar)) continue;
                if ((leistung.Taetigkeit == null) && (!leistung.Editierbar))
                {
                    double sum = 0;
                    foreach (var kind in leistungen.Where(c => c.Taetigkeit != null && c.Projektobjekt.ID == leistung.Projektobjekt.ID && c.IstEigenleistung))
                    {
                        double part = kind.Taetigkeit.AufwandSoll - (kind.Taetigkeit.AufwandSoll * Convert.ToInt32(kind.GeleistetHeute) / (100.0));
                        sum = sum + part;
                    }
                    leistung.EigensollRest = Math.Round(sum, 2);
                }
            }
        }

        /// <summary>
        /// Only Taetigkeit rows can have IstEigenleistung set, because ErzeugeGeleistet sets it
        /// only for them. Parent rows therefore never add to this sum.
        /// </summary>
        private static double HeuteNominellGeleisteteStundenInSumme(ObservableCollection<Geleistet> leistungen)
        {
            // wird benötigt für den effizienzwert nominell / gearbeitet
            // die NomiellGeleisteten Stunden
            double summeAbgearbeiteterEigenleistungen = 0;            
            foreach (var leistung in leistungen.Where(c => c.IstEigenleistung))
            {
                summeAbgearbeiteterEigenleistungen = summeAbgearbeiteterEigenleistungen + leistung.AbgearbeiteteSollstunden;
            }

            return summeAbgearbeiteterEigenleistungen;
        }

        /// <summary>
        /// Unlike the label text in SetStundenProduktiv, this sum is not rounded.
        /// </summary>
        private static double HeuteGeleisteteStundenInSumme(List<PersonalTagesbericht> personalProduktiv)
        {
            // wird für den Effizienzwert nominell/gearbeitet benötigt
            // = die gearbeiteten Stunden
            // ich betrachte normalerweise Eigenleistungen
            double summeArbeitsstunden = 0;            
            foreach (PersonalTagesbericht person in personalProduktiv)
            {
                summeArbeitsstunden = summeArbeitsstunden + person.Arbeitszeit;
            }

            return summeArbeitsstunden;
        }

        /// <summary>
        /// The new row starts with the standard hours for the report date and fresh lookup lists.
        /// The totals label is recomputed afterwards.
        /// </summary>
        private void PersonalNichtProduktivNeuePerson_Click(object sender, RoutedEventArgs e)
        {
            lstPersonalNichtProduktiv.ItemsSource = null;
            PersonalNichtProduktiv.Add(new PersonalTagesbericht()
            {
                Arbeitszeit = Utils.AnzahlArbeitsstunden(Displayed.Datum),
                Tagesbericht = Displayed,
                PersonalTypen = Context.PersonalTypen.ToList(),
                Gewerke = Context.Gewerke.OrderBy(c => c.Kuerzel).ToList(),
                IstProduktiv = false
            });
            lstPersonalNichtProduktiv.ItemsSource = PersonalNichtProduktiv;
            SetStundenNichtProduktiv(LetzterBericht);
        }

        /// <summary>
        /// Does nothing when no row is selected.
        /// </summary>
        private void PersonalNichtProduktivLoeschen_Click(object sender, RoutedEventArgs e)
        {
            PersonalTagesbericht person = lstPersonalNichtProduktiv.SelectedItem as PersonalTagesbericht;
            if (person != null)
            {
                lstPersonalNichtProduktiv.ItemsSource = null;
                PersonalNichtProduktiv.Remove(person);
                lstPersonalNichtProduktiv.ItemsSource = PersonalNichtProduktiv;
                SetStundenNichtProduktiv(LetzterBericht);
            }
        }

        /// <summary>
        /// Same as the non-productive add, except that productive rows get no Gewerke list.
        /// </summary>
        private void PersonalProduktivNeuePerson_Click(object sender, RoutedEventArgs e)
        {
            lstPersonalProduktiv.ItemsSource = null;
            PersonalProduktiv.Add(new PersonalTagesbericht()
            {
                Arbeitszeit = Utils.AnzahlArbeitsstunden(Displayed.Datum),
                Tagesbericht = Displayed,
                PersonalTypen = Context.PersonalTypen.ToList(),
                IstProduktiv = true
            });
            lstPersonalProduktiv.ItemsSource = PersonalProduktiv;
            SetStundenProduktiv(LetzterBericht);
        }

        private void PersonalProduktivLoeschen_Click(object sender, RoutedEventArgs e)
        {
            PersonalTagesbericht person = lstPersonalProduktiv.SelectedItem as PersonalTagesbericht;
            if (person != null)
            {
                lstPersonalProduktiv.ItemsSource = null;
                PersonalProduktiv.Remove(person);
                lstPersonalProduktiv.ItemsSource = PersonalProduktiv;
                SetStundenProduktiv(LetzterBericht);
            }
        }

        /// <summary>
        /// Subscontractor rows carry no hours, so no totals are recalculated here or on delete.
        /// </summary>
        private void FremdfirmenNeueFirma_Click(object sender, RoutedEventArgs e)
        {
            lstFremdfirmen.ItemsSource = null;
            Fremdfirmen.Add(new Fremdfirma()
            {
                Tagesbericht = Displayed,
                Gewerke = Context.Gewerke.OrderBy(c => c.Kuerzel).ToList()
            });
            this.lstFremdfirmen.ItemsSource = Fremdfirmen;
        }

        private void FremdfirmenLoeschen_Click(object sender, RoutedEventArgs e)
        {
            Fremdfirma firma = this.lstFremdfirmen.SelectedItem as Fremdfirma;
            if (firma != null)
            {
                lstFremdfirmen.ItemsSource = null;
                Fremdfirmen.Remove(firma);
                lstFremdfirmen.ItemsSource = Fremdfirmen;
            }
        }

        /// <summary>
        /// A new device starts with one unit for one day, so Bisher starts at 1.
        /// </summary>
        private void GeraetNeu_Click(object sender, RoutedEventArgs e)
        {
            lstGeraete.ItemsSource = null;
            List<VorhaltegeraetTyp> vorhaltegeraetTypen = Context.VorhaltegeraetTypen.Include("EinheitVorhaltegeraet").OrderBy(c => c.Bezeichnung).ToList();
            List<Gewerk> gewerke = Context.Gewerke.OrderBy(c => c.Bezeichnung).ToList();

            Vorhaltegeraete.Add(new Geraet()
            {
                Tagesbericht = Displayed,
                VorhaltegeraetTypen = vorhaltegeraetTypen,
                Gewerke = gewerke,
                Menge = 1,
                SummeVorhaltetage = 1,
                Bisher = 1
            });
            this.lstGeraete.ItemsSource = Vorhaltegeraete;
        }

        /// <summary>
        /// The ObservableCollection updates the list view, so ItemsSource is not reset here.
        /// </summary>
        private void GeraetLoeschen_Click(object sender, RoutedEventArgs e)
        {
            Geraet geraet = lstGeraete.SelectedItem as Geraet;
            if (geraet != null)
            {
                Vorhaltegeraete.Remove(geraet);
            }
        }

        /// <summary>
        /// Recomputes Bisher only for rows whose ID is 0. Example: BisherLetzterBericht 10, Menge 3
        /// and SummeVorhaltetage 2 give 16. The change event is raised explicitly so that the bound
        /// field shows the new value.
        /// </summary>
        private void MengeVorhaltegeraet_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as TextBox;
            if (txt != null)
            {
                Geraet geraet = txt.DataContext as Geraet;
                if (geraet != null)
                {
                    if (geraet.ID == 0)
                    {
                        geraet.Bisher = geraet.BisherLetzterBericht + geraet.Menge * geraet.SummeVorhaltetage;
                        geraet.OnPropertyChanged("Bisher");
                    }
                }
            }
        }

        /// <summary>
        /// Fires on each status change. Only once all containers exist does it give every row its
        /// Color as the background at half opacity; Taetigkeit rows are white.
        /// </summary>
        private void ContainerStatusChanged(object sender, EventArgs e)
        {
            if (this.lstGeleistet.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in this.lstGeleistet.Items.Cast<Geleistet>())
                {
                    var lvi = this.lstGeleistet.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (lvi != null)
                    {
                        lvi.Background = item.Color;
                        lvi.Background.Opacity = 0.5;
                    }
                }
            }
        }

        /// <summary>
        /// The user must confirm, because rebuilding discards all edits in the progress list. The
        /// current state of chkNurOffene decides whether only open objects are loaded.
        /// </summary>
        private void AlleTaetigkeiten_Checked(object sender, RoutedEventArgs e)
        {
            if (SuppressAction == false)
            {
                if (MessageBox.Show("Durch diese Aktion werden die Vorgänge und Tätigkeiten neu aufgebaut und eventuelle Änderungen an diesen gehen verloren. Wollen Sie das?", "Achtung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    lstGeleistet.ItemsSource = null;
                    GeleisteteArbeiten = ErzeugeGeleistet(Displayed.Projekt.ID, (bool)chkNurOffene.IsChecked);
                    lstGeleistet.ItemsSource = GeleisteteArbeiten;
                }
            }
        }

        /// <summary>
        /// For each Projektobjekt, in Sortiernummer order, adds one row followed by one row per
        /// Taetigkeit. GeleistetGestern is kept as the string of the integer percentage, and
        /// GeleistetHeute starts at the same value. Each Projektobjekt needs its own query for its
        /// activities.
        /// </summary>
        private ObservableCollection<Geleistet> ErzeugeGeleistet(long projektID, bool nurOffene)
        {
            ObservableCollection<Geleistet> leistungen = new ObservableCollection<Geleistet>();

            List<Projektobjekt> projektobjekte = null;
            if (nurOffene)
            {
                // An open object is one with Abarbeitungsgrad below 100.
                projektobjekte = Context.Projektobjekte.Include("Projekt")
                    .Where(c => c.Projekt.ID == Displayed.Projekt.ID)
                    .Where(c => c.Abarbeitungsgrad < 100)
                    .OrderBy(c => c.Sortiernummer)
                    .ToList();
            }
            else
            {
                projektobjekte = Context.Projektobjekte.Include("Projekt")
                    .Where(c => c.Projekt.ID == Displayed.Projekt.ID)
                    .OrderBy(c => c.Sortiernummer)
                    .ToList();
            }

            List<Material> material = Context.Material.Include("EinheitMaterial").OrderBy(c => c.Bezeichnung).ToList();
            List<Gewerk> gewerke = Context.Gewerke.OrderBy(c => c.Bezeichnung).ToList();

            foreach (var vorgang in projektobjekte)
            {
                Geleistet geleisteterVorgang = new Geleistet()
                {
                    Bezeichnung = vorgang.Bezeichnung,
                    GeleistetGestern = Convert.ToInt32(vorgang.Abarbeitungsgrad).ToString(),
                    GeleistetHeute = Convert.ToInt32(vorgang.Abarbeitungsgrad),
                    Editierbar = true,
                    Materialien = material,
                    Color = vorgang.Color,
                    IstTaetigkeit = false,
                    Projektobjekt = vorgang
                };

                // Tätigkeiten
                var taetigkeiten = Context.Taetigkeiten.Include("GewaehltesMaterial")
                    .Include("Gewerk")
                    .Where(c => c.Projektobjekt.ID == vorgang.ID)
                    .OrderBy(c => c.Sortiernummer).ToList();
                if (taetigkeiten.Count() > 0)
                {
                    // A parent with activities becomes non-editable, and that flag decides which
                    // branch every Setze* helper takes for the row.
                    geleisteterVorgang.Editierbar = false;
                }

                leistungen.Add(geleisteterVorgang);

                foreach (var taetigkeit in taetigkeiten)
                {
                    // Child rows get leading spaces in Bezeichnung and a back reference to their
                    // parent row through VorgangZuTaetigkeit.
                    leistungen.Add(new Geleistet()
                    {
                        Bezeichnung = "     " + taetigkeit.Bezeichnung,
                        Editierbar = true,
                        GeleistetGestern = taetigkeit.Geleistet.ToString(),
                        GeleistetHeute = taetigkeit.Geleistet,
                        Material = taetigkeit.GewaehltesMaterial,
                        Materialien = material,
                        Gewerke = gewerke,
                        Gewerk = taetigkeit.Gewerk,
                        Color = new SolidColorBrush(Colors.White),
                        Taetigkeit = taetigkeit,
                        Kuerzel = taetigkeit.GewaehltesMaterial == null ? "" : taetigkeit.GewaehltesMaterial.Kuerzel,
                        IstTaetigkeit = true,
                        IstEigenleistung = taetigkeit.IstEigenleistung,
                        Projektobjekt = vorgang,
                        VorgangZuTaetigkeit = geleisteterVorgang
                    });
                }
            }

            return leistungen;
        }

        /// <summary>
        /// A row of the progress list, either a Projektobjekt or a Taetigkeit. Only Kuerzel,
        /// Material and Einheit raise PropertyChanged in their setters.
        /// </summary>
        private class Geleistet : INotifyPropertyChanged
        {
            public string Bezeichnung { get; set; }
            private string _kuerzel { get; set; }
            public string Kuerzel
            {
                get
                {
                    return this._kuerzel;
                }
                set
                {
                    this._kuerzel = value;
                    this.OnPropertyChanged(nameof(Kuerzel));
                }
            }
            /// <summary>
            /// Yesterday's percentage as text. Every calculation converts it back with
            /// Convert.ToInt32.
            /// </summary>
            public string GeleistetGestern { get; set; }
            /// <summary>
            /// This class does not check the range itself. Speichern_Click performs its own check
            /// for values above 100.
            /// </summary>
            [Range(0, 100)]
            public int GeleistetHeute { get; set; }
            private Material _material { get; set; }
            /// <summary>
            /// Picking a material also fills Kuerzel, and fills Einheit when the material has an
            /// EinheitMaterial. A null material leaves both unchanged.
            /// </summary>
            public Material Material
            {
                get
                {
                    return this._material;
                }
                set
                {
                    this._material = value;
                    if (this._material != null)
                    {
                        this.Kuerzel = this._material.Kuerzel;
                        if (this._material.EinheitMaterial != null)
                            this.Einheit = this._material.EinheitMaterial.Bezeichnung;
                    }
                    this.OnPropertyChanged(nameof(Material));
                }
            }
            public List<Material> Materialien { get; set; }
            [Range(0, double.MaxValue)]
            public decimal Menge { get; set; }
            private string _einheit { get; set; }
            public string Einheit
            {
                get
                {
                    return this._einheit;
                }
                set
                {
                    this._einheit = value;
                    this.OnPropertyChanged(nameof(Einheit));
                }
            }
            public Gewerk Gewerk { get; set; }
            public List<Gewerk> Gewerke { get; set; }
            public List<EinheitMaterial> Einheiten { get; set; }
            public bool Editierbar { get; set; }
            public Brush Color { get; set; }
            public double AbgearbeiteteSollstunden { get; set; }
            public bool IstEigenleistung { get; set; }
            public bool IstTaetigkeit { get; set; }
            public Projektobjekt Projektobjekt { get; set; }
            public Taetigkeit Taetigkeit { get; set; }
            public double Eigensoll { get; set; }
            public double EigensollRest { get; set; }

            /// <summary>
            /// Set only for parent rows, by SetzeProzentErledigtInVorgaengenAusTaetigkeiten. It
            /// also forces a history clone when the parent's own rounded percentage did not move.
            /// </summary>
            public bool GeleistetHeuteGeaendertFuerVorgang { get; set; } 
            public Projektobjekt CloneForSave { get; set; } //wird für den Vorgang benötigt, wenn in einer Tätigkeit geleistete Mengen geschrieben wurden (z.B. 3 von 7-10 erledigt)
            public Geleistet VorgangZuTaetigkeit { get; set; } //Zeiger von der Tätigkeit zurück zum Vorgang 

            /// <summary>
            /// Visible only for Taetigkeit rows. IstTaetigkeit is fixed at creation, so no change
            /// notification is needed.
            /// </summary>
            public Visibility Sichtbarkeit
            {
                get
                {
                    if (this.IstTaetigkeit)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName supplies the name when none is passed, but the setters here pass
            /// nameof explicitly.
            /// </summary>
            private void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                if (PropertyChanged != null)
                    PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Editing hours in the list does not notify the control, so the totals are recomputed when
        /// a field loses focus.
        /// </summary>
        private void PersonalNichtProduktiv_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SetStundenNichtProduktiv(LetzterBericht);
        }

        private void PersonalProduktiv_LostFocus(object sender, RoutedEventArgs e)
        {
            this.SetStundenProduktiv(LetzterBericht);
        }


        /// <summary>
        /// A new device starts without a type, and Speichern_Click refuses to save until one is
        /// chosen.
        /// </summary>
        private void LeistungsgeraetNeu_Click(object sender, RoutedEventArgs e)
        {
            lstLeistungsGeraete.ItemsSource = null;
            List<LeistungsgeraetTyp> leistungsgeraetTypen = Context.LeistungsgeraetTypen.Include("EinheitLeistungsgeraet").OrderBy(c => c.Bezeichnung).ToList();
            List<Gewerk> gewerke = Context.Gewerke.OrderBy(c => c.Bezeichnung).ToList();

            Leistungsgeraete.Add(new Leistungsgeraet()
            {
                Tagesbericht = Displayed,
                LeistungsgeraetTypen = leistungsgeraetTypen,
                Gewerke = gewerke
            });
            this.lstLeistungsGeraete.ItemsSource = Leistungsgeraete;
        }

        /// <summary>
        /// Does nothing when no row is selected.
        /// </summary>
        private void LeistungsgeraetLoeschen_Click(object sender, RoutedEventArgs e)
        {
            Leistungsgeraet leistungsgeraet = this.lstLeistungsGeraete.SelectedItem as Leistungsgeraet;
            if (leistungsgeraet != null)
            {
                Leistungsgeraete.Remove(leistungsgeraet);
            }
        }
    }
}
