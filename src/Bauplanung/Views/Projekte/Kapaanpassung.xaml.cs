/*
 * Edits one ProjektKapaanpassung record for a project, which holds a date range and a type. The
 * first constructor adds a new record to the control's own context, and the second loads an
 * existing one; both bind mainGrid to the record and fill the type combo. Saving rejects a range
 * whose start lies after its end, commits through that context and returns to the project editor,
 * while cancelling returns without saving. Choosing a type shows reported and planned output up to
 * yesterday, each divided by the working hours from the type's start until today.
 */
using Bauplanung.Model;
using Melmelix.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bauplanung.Views.Projekte
{
    /// <summary>
    /// Interaction logic for Kapaanpassung.xaml
    /// </summary>
    public partial class Kapaanpassung : UserControl
    {
        /// <summary>
        /// The record in Displayed is tracked by this context, so SaveChanges in Speichern_Click
        /// writes its edits.
        /// </summary>
        private DBContext Context = new DBContext();
        private long ProjektID;
        private ProjektKapaanpassung Displayed;

        public Kapaanpassung(long projektID)
        {
            InitializeComponent();
            ProjektID = projektID;
            Displayed = new ProjektKapaanpassung()
            {
                Projekt = Projekt.DeepRead(Context, projektID),
                Beginn = DateTime.Today,
                Ende = DateTime.Today,
            };
            // Adding the record here makes the later SaveChanges insert it; both dates start as
            // today, which passes the range check.
            Context.ProjektKapaanpassungen.Add(Displayed);
            mainGrid.DataContext = Displayed;
            cmbTyp.ItemsSource = Projektvorlagetyp.All(Context);
            cmbTyp.DisplayMemberPath = "Bezeichnung";
        }

        public Kapaanpassung(long projektID, long anpassungID)
        {
            InitializeComponent();
            var typen = Projektvorlagetyp.All(Context);
            cmbTyp.ItemsSource = typen;
            cmbTyp.DisplayMemberPath = "Bezeichnung";
            ProjektID = projektID;
            // Typ is loaded eagerly with the record; FirstOrDefault yields null when no record has
            // this ID.
            Displayed = Context.ProjektKapaanpassungen.Include("Typ").Where(c => c.ID == anpassungID).FirstOrDefault();
            Displayed.Projekt = Projekt.DeepRead(Context, projektID);
            mainGrid.DataContext = Displayed;
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // Only a start after the end is rejected, so equal dates are allowed; on rejection
            // nothing is saved.
            if(Displayed.Beginn > Displayed.Ende)
            {
                Message.Msg("Der Beginn des Zeitraums muss vor dem Ende des Zeitraums liegen.");
                return;
            }
            Context.SaveChanges();
            MainWindow.EditProjekt(ProjektID);
        }

        private void Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the project editor without calling SaveChanges.
            MainWindow.EditProjekt(ProjektID);
        }

        private void cmbTyp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbTyp.SelectedItem is Projektvorlagetyp typ)
            {
                var totalHours = Utils.AnzahlArbeitsstunden(Displayed.Projekt.BeginnVon(typ.Typ), DateTime.Today);
                // A zero hour count returns before the divisions below and leaves both labels
                // unchanged.
                if (totalHours == 0)
                {
                    return;
                }

                MainWindow.ShowWait(true);
                try
                {
                    // Vorarbeiten is passed here whatever type was chosen.
                    GanttProjekt.PreparePOs(Displayed.Projekt, Projektvorlagetyp.Typen.Vorarbeiten);
                    var planned = Logic.Projektverlauf.LeistungPlanJeTag(Displayed.Projekt, typ.Typ, null);
                    var reported = VerlaufProjekt.ComputeIstVerlauf(Displayed.Projekt, typ.Typ);

                    // No items of this type give no history: nothing reported yet.
                    var istgeleistet = reported == null ? 0 : Geleistet(reported);
                    var plangeleistet = Geleistet(planned);

                    // For example, 40 reported hours over 80 working hours shows "0.50".
                    lblIst.Content = (istgeleistet / totalHours).ToString("0.00");
                    lblPlan.Content = (plangeleistet / totalHours).ToString("0.00");
                }
                catch (Logic.EinplanungNichtMoeglichException)
                {
                    Message.Msg("Bitte prüfen Sie die Projektparameter, da so eine Planung nicht korrekt durchgeführt werden kann.");
                }
                // Reached after success or after the caught planning exception.
                MainWindow.ShowWait(false);
            }
        }

        /// <summary>
        /// Sums only entries dated before today, so today's entry is left out; an empty history
        /// gives 0. For example, entries of 3 yesterday and 5 today sum to 3.
        /// </summary>
        private double Geleistet(Dictionary<DateTime, double> verlauf)
        {
            double summe = 0;
            foreach (var eintrag in verlauf)
            {
                if (eintrag.Key < DateTime.Today)
                {
                    summe += eintrag.Value;
                }
            }
            return summe;
        }

        /// <summary>
        /// The decimal overload accumulates in decimal and converts to double only once, at the
        /// end.
        /// </summary>
        private double Geleistet(Dictionary<DateTime, decimal> verlauf)
        {
            decimal summe = 0;
            foreach (var eintrag in verlauf)
            {
                if (eintrag.Key < DateTime.Today)
                {
                    summe += eintrag.Value;
                }
            }
            return (double)summe;
        }
    }
}
