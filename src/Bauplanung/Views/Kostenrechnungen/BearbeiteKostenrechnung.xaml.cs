/*
 * Edits a project's cost calculation through a KostenrechnungViewModel that is bound to mainGrid
 * and handles adding rows, supplements, saving and printing. Either constructor clears the
 * StandByDatum caches, builds the view model and then runs Init. Init recomputes the
 * representative average wage from productive daily-report hours and evaluates the rows up to
 * today. The evaluation button reruns that evaluation for a chosen period, detaching and
 * reattaching the data context around it. Rows in lstGewerke get their background from BGColor
 * once their containers have been generated.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Bauplanung.Logic;
using Bauplanung.Model;
using Bauplanung.ViewModel;

using Melmelix.Logic;



namespace Bauplanung.Views.Kostenrechnungen
{
    public partial class BearbeiteKostenrechnung : UserControl
    {

        /// <summary>
        /// Created by the constructor and set as mainGrid's DataContext only after Init has run, so
        /// the bindings first see the recomputed wage and the evaluated rows.
        /// </summary>
        private KostenrechnungViewModel Model { get; set; }






        /// <summary>
        /// Starts a new calculation for a project from a template; unlike the other constructor, it
        /// first shows the direct-recording notice when the project does not record through daily
        /// reports.
        /// </summary>
        public BearbeiteKostenrechnung(long projektID, long vorlageID)
        {
            InitializeComponent();
            // Both caches are cleared before the view model is built, so the first evaluation
            // starts from fresh data instead of data from a previously opened calculation.
            StandByDatum.ResetCache();
            StandByDatumFremdleistungen.ResetCache();
            Model = new KostenrechnungViewModel(projektID, vorlageID);
            WarningNoTagesbericht(projektID);
            Init();
            mainGrid.DataContext = Model;
        }



        /// <summary>
        /// Opens an existing calculation by its ID; no direct-recording notice is shown on this
        /// path.
        /// </summary>
        public BearbeiteKostenrechnung(long kostenrechnungID)
        {
            InitializeComponent();
            StandByDatum.ResetCache();
            StandByDatumFremdleistungen.ResetCache();
            Model = new KostenrechnungViewModel(kostenrechnungID);
            Init();
            mainGrid.DataContext = Model;
        }

        /// <summary>
        /// Must run after Model is assigned, since both the wage computation and the refresh read
        /// it.
        /// </summary>
        private void Init()
        {
            // Rows can only be coloured once their containers exist, so colouring is hooked to the
            // generator's status event rather than done here.
            lstGewerke.ItemContainerGenerator.StatusChanged += ContainerStatusChanged;

            // Runs before the refresh below, which is given tomorrow as its end: the same one-day
            // offset that the evaluation button adds to 'Auswerten bis'.
            ComputeMittellohnRep();
            // The view model evaluated the rows with the stored wage; evaluate them with the new one.
            Model.RefreshFromDate(null, DateTime.Today.AddDays(1));
        }

        /// <summary>
        /// Only for projects that record through daily reports: replaces MittellohnRep with the
        /// hour-weighted average unit cost of every productive daily-report staff entry in the
        /// project.
        /// </summary>
        private void ComputeMittellohnRep()
        {
            using (var ctx = new DBContext())
            {
                // FirstOrDefault yields false for an unknown project ID, so the stored wage is
                // then left untouched.
                bool erfassungMitTagesbericht = ctx.Projekte.Where(c => c.ID == Model.Projekt.ID).Select(c => c.ErfassungMitTagesbericht).FirstOrDefault();
                if (erfassungMitTagesbericht)
                {
                    // Das Projekt hat die ist-Stunden mit Tagesbericht erfasst und nur der Mittellohn wurde vorher fortgeschrieben.
                    // -> Daher den Mittellohn neu berechnen nach der Bewertung im Tagesbericht.

                    var personalvorgaben = ctx.PersonalTagesberichte.Include("PersonalTyp").Where(c => c.IstProduktiv && c.Tagesbericht.Projekt.ID == Model.Projekt.ID).ToList();
                    // && binds tighter than ||, so the label is set only when there are no entries
                    // and the stored wage is 0; without hours the stored wage is kept below.
                    if (personalvorgaben == null || personalvorgaben.Count() == 0 && Model.Kostenrechnung.MittellohnRep == 0)
                    {
                        Model.Kostenrechnung.MittellohnRepGUI = "o. Erfassung";
                    }

                    // Entries without a PersonalTyp are left out of both sums, so they neither add
                    // cost nor dilute the average with their hours.
                    var summeKosten = personalvorgaben.Where(c => c.PersonalTyp != null).Select(c => (decimal)c.Arbeitszeit * c.PersonalTyp.Einheitskosten).Sum();
                    var summeStunden = personalvorgaben.Where(c => c.PersonalTyp != null).Select(c => (decimal)c.Arbeitszeit).Sum();

                    // Hour-weighted average rounded to cents, e.g. 10 h at 40 and 30 h at 50 give
                    // 1900 / 40 = 47.50. With zero hours the stored wage is kept, avoiding a
                    // division by zero.
                    Model.Kostenrechnung.MittellohnRep = summeStunden > 0 ? Math.Round(summeKosten / summeStunden, 2) : Model.Kostenrechnung.MittellohnRep;
                }
            }
        }

        /// <summary>
        /// Shows the direct-recording notice when the project does not record through daily
        /// reports; an unknown project ID also reads as false and shows it.
        /// </summary>
        private void WarningNoTagesbericht(long projektID)
        {
            using (var ctx = new DBContext())
            {
                bool erfassungMitTagesbericht = ctx.Projekte.Where(c => c.ID == projektID).Select(c => c.ErfassungMitTagesbericht).FirstOrDefault();
                if (!erfassungMitTagesbericht)
                {
                    Message.Msg("Bei Direkterfassung werden die Ist - Kosten mittels Ist-Stunden x Mittellohn sowie Ist-Mengen x Kostenansatz ermittelt. Wird keine oder nur eine teilweise Aufwandserfassung durchgeführt, so müssen die Ist-Kosten für die keine Aufwandserfassung durchgeführt wird (z.B.Materialkosten, Arbeitskosten, Gerätekosten)  als 'Vergabe Fremdleistung' erfasst werden. Diese werden dann wie bei den echten Fremdleistungen zusammen mit den Sollkosten mit dem gleichen %-Wert aktiviert.");
                }
            }

        }



        private void NeueZeileEnde_Click(object sender, RoutedEventArgs e)
        {
            Model.NeueZeileInKosten();
        }

        private void NeueZeileVor_Click(object sender, RoutedEventArgs e)
        {
            // Passes the selected index to the view model, or 0 when nothing is selected.
            var index = lstGewerke.SelectedIndex;
            if (index == -1)
            {
                index = 0;
            }
            Model.NeueZeileInKosten(index);
        }

        private void NeueZeileNach_Click(object sender, RoutedEventArgs e)
        {
            // With no selection the row goes after index 0, i.e. at position 1, or is appended to
            // an empty list.
            var index = lstGewerke.SelectedIndex;
            if (index < 0)
            {
                index = 0;
            }
            Model.NeueZeileInKosten(Math.Min(index + 1, lstGewerke.Items.Count));
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            Model.Speichern();
        }


        private void NachOben_Click(object sender, RoutedEventArgs e)
        {
        }

        private void NachUnten_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Nachtrag_Click(object sender, RoutedEventArgs e)
        {
            // Supplements are added only to a trade row; with no selection, or with a selected
            // item that is not a GewerkMitKosten, nothing happens.
            var aktuellesGewerk = lstGewerke.SelectedItem as GewerkMitKosten;
            if (aktuellesGewerk != null)
            {
                if (aktuellesGewerk.GewerkInProjekt.IstNachtrag)
                {
                    Message.Msg("Bitte wählen Sie anstatt eines Eintrags ein Gewerk und fügen Sie dazu einen Nachtrag ein.");
                    return;
                }
                Model.NeuerNachtrag(aktuellesGewerk.GewerkInProjekt);
            }
        }


        /// <summary>
        /// Runs on every generator status change but acts only once containers are generated, so
        /// rows are recoloured each time the list regenerates them.
        /// </summary>
        private void ContainerStatusChanged(object sender, EventArgs e)
        {
            if (lstGewerke.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in lstGewerke.Items.Cast<GewerkMitKosten>())
                {
                    var listBoxItem = lstGewerke.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;

                    // Items that currently have no container are skipped.
                    if (listBoxItem != null)
                    {
                        listBoxItem.Background = item.BGColor;
                    }
                }
            }
        }



        /// <summary>
        /// Evaluates actual values for the period set in the two date pickers; 'Auswerten bis' is
        /// required and the start date is optional.
        /// </summary>
        private void btnIstWerteNeuBerechnen_Click(object sender, RoutedEventArgs e)
        {
            // Den Btn von der Bindung entkoppeln, damit der Datepicker sein Datum bereitstellen kann.
            mainGrid.DataContext = null;

            // Die Daten aus der GUI holen
            var von = dtAuswertenVon.SelectedDate;
            // Holds the same value as von; it decides whether a period start is set on the model,
            // while von is what the refresh receives.
            var vonDate = dtAuswertenVon.SelectedDate;

            if (!dtAuswertenZum.SelectedDate.HasValue)
            {
                Message.Msg("Bitte geben Sie vorher ein Datum in das Feld 'Auswerten bis' ein.");
                // The data context must be restored before returning, or the view stays unbound.
                mainGrid.DataContext = Model;
                return;
            }
            DateTime bis = dtAuswertenZum.SelectedDate.Value;

            //Zeitraum
            if (vonDate.HasValue)
            {
                // Without a start date, neither period property is changed here.
                Model.AuswertungHatBeginnZeitraum = true;
                Model.AuswertungBeginn = vonDate.Value;
            }

            // Cache der Tagesberichte leeren, dieser stammt ggf. aus dem letzten Lauf.
            StandByDatum.ResetCache();
            StandByDatumFremdleistungen.ResetCache();

            // Die Auswertungen starten
            Model.RefreshFromDate(von, bis.AddDays(1), true);

            // Rebinding makes the view read the values that the refresh recomputed.
            mainGrid.DataContext = Model;
        }

        private void Drucken_Click(object sender, RoutedEventArgs e)
        {
            Model.Print();
        }
    }
}
