/*
 * Lets the user search projects by name, pick one from the result list and act on it: open it for
 * editing, show its charts, daily performance or cost calculation, create a new project, or delete
 * it. Searching fills lstProjekte from Model.Projekt.Search using the text in txtBezeichnung.
 * Every action except creation reads the selected Model.Projekt and does nothing when there is no
 * selection. Most actions pass only the project ID on to MainWindow. Cost calculation and deletion
 * open their own DBContext for the lookup or the removal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bauplanung.Views.Projekte
{
    /// <summary>
    /// Interaktionslogik für SucheProjekte.xaml
    /// </summary>
    public partial class SucheProjekte : UserControl
    {        
        public SucheProjekte()
        {
            InitializeComponent();
        }

        private void lstProjekte_KeyDown(object sender, KeyEventArgs e)
        {
            
        }

        private void lstProjekte_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click does the same as the Anzeigen button: the selected project's ID goes
            // to MainWindow.EditProjekt.
            var projekt = lstProjekte.SelectedItem as Model.Projekt;
            if (projekt != null)
                MainWindow.EditProjekt(projekt.ID);
        }

        private void Suchen_Click(object sender, RoutedEventArgs e)
        {
            // The list is cleared before the new result is assigned. The result is a LINQ query
            // ordered by Bezeichnung, and it is enumerated when the list binds to it.
            lstProjekte.ItemsSource = null;
            lstProjekte.ItemsSource = Model.Projekt.Search(txtBezeichnung.Text).OrderBy(c => c.Bezeichnung);
        }

        private void Neu_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.NewProjekt();
        }

        private void Anzeigen_Click(object sender, RoutedEventArgs e)
        {
            var projekt = lstProjekte.SelectedItem as Model.Projekt;
            if (projekt != null)
                MainWindow.EditProjekt(projekt.ID);
        }

        private void Diagramm_Click(object sender, RoutedEventArgs e)
        {
            var projekt = lstProjekte.SelectedItem as Model.Projekt;
            if (projekt != null)
                MainWindow.ShowProjektdiagramm(projekt.ID);
        }

        private void Verlauf_Click(object sender, RoutedEventArgs e)
        {
            var projekt = lstProjekte.SelectedItem as Model.Projekt;
            if (projekt != null)
                MainWindow.ShowSKurve(projekt.ID);
        }

        private void Kostenrechnung_Click(object sender, RoutedEventArgs e)
        {
            var projekt = lstProjekte.SelectedItem as Model.Projekt;
            if (projekt != null)
            {
                using (var context = new Model.DBContext())
                {
                    // A project is expected to have at most one cost calculation, so only the
                    // first match is used. Without one, the user must first pick a cost template
                    // in a modal dialog for this project. With one, its ID is handed to
                    // MainWindow. The context is disposed once the lookup is done.
                    var kostenrechnung = context.Kostenrechnungen.Where(c => c.Projekt.ID == projekt.ID).FirstOrDefault();
                    if (kostenrechnung == null)
                    {
                        var wvw = new Kostenrechnungen.WaehleKostenvorlage(projekt.ID);
                        wvw.ShowDialog();
                    }
                    else
                    {
                        MainWindow.ShowKostenrechnung(kostenrechnung.ID);
                    }                        
                }
            }
        }

        private void Leistungsstand_Click(object sender, RoutedEventArgs e)
        {
            var projekt = lstProjekte.SelectedItem as Model.Projekt;
            if (projekt != null)
                MainWindow.ShowLeistungsstand(projekt.ID);
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var projekt = lstProjekte.SelectedItem as Model.Projekt;
                if (projekt != null && MessageBox.Show("Wollen Sie das ausgewählte Projekt " + projekt.Bezeichnung + " wirklich löschen?", "Achtung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The wait indicator is switched off again after the try/catch, whether the
                    // deletion succeeded, failed or was declined.
                    MainWindow.ShowWait(true);
                    using (var context = new Model.DBContext())
                    {
                        // The selected item came from an earlier search. The project is read again
                        // through this context so that the entities removed below are tracked by
                        // the context that saves the removal.
                        projekt = Model.Projekt.DeepRead(context, projekt.ID);

                        //7.10.2013 zuerst die Vorgänger- und Nachfolgerbeziehungen löschen
                        foreach (var po in projekt.Projektobjekte.ToList()) 
                        {                            
                            // The loop runs over a copy of the project objects, so removing each
                            // one does not change the collection being enumerated. Predecessor and
                            // successor links are cleared first. Then its activities, TaetigkeitHT
                            // rows and ProjektobjekteHT rows are removed, and finally the object
                            // itself.
                            if (po.Vorgaenger != null)
                                po.Vorgaenger.Clear();
                            if (po.Nachfolger != null)
                                po.Nachfolger.Clear();
                            context.Taetigkeiten.RemoveRange(context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID));
                            context.TaetigkeitHT.RemoveRange(context.TaetigkeitHT.Where(c => c.Projektobjekt.ID == po.ID));
                            //10.3.2021 ProjektobjekteHT wurde noch nicht gelöscht. Führte zu Fehler, wenn das Abrechnungs-Bauteil neu angelegt wurde.
                            context.ProjektobjekteHT.RemoveRange(context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID));
                            context.Projektobjekte.Remove(po);
                        }
                        foreach (var bericht in context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID).OrderByDescending(c => c.Datum))
                        {
                            // Daily reports are removed newest first, each one through
                            // SucheTagesbericht using the same context.
                            Tagesberichte.SucheTagesbericht.RemoveTagesbericht(bericht.ID, context);                                  
                        }
                        var kostenrechnung = context.Kostenrechnungen.Where(c => c.Projekt.ID == projekt.ID).FirstOrDefault();
                        if (kostenrechnung != null)
                        {
                            // The trades linked to the cost calculation are removed before the
                            // calculation itself.
                            context.GewerkeInProjekten.RemoveRange(context.GewerkeInProjekten.Where(c => c.Kostenrechnung.ID == kostenrechnung.ID).ToList());
                            context.Kostenrechnungen.Remove(kostenrechnung);
                        }
                        context.ProjektKapaanpassungen.RemoveRange(context.ProjektKapaanpassungen.Where(c => c.Projekt.ID == projekt.ID));

                        context.Projekte.Remove(projekt);
                        // All the removals queued above are sent to the database in this one
                        // SaveChanges call.
                        context.SaveChanges();
                        // The log entry is written only once the deletion is saved.
                        Melmelix.Logic.Logging.Log("Das Projekt " + projekt.Bezeichnung + " wurde gelöscht.", Melmelix.Logic.LogLevel.Message, null);
                    }

                    //Automatische Suche
                    lstProjekte.ItemsSource = null;
                    // After a deletion, the list is refilled using the search text still in
                    // txtBezeichnung.
                    lstProjekte.ItemsSource = Model.Projekt.Search(txtBezeichnung.Text);
                }
            }
            catch (Exception ex)
            {
                // Any exception during the confirmation, the removal or the save is shown to the
                // user with its full details. The exception is not thrown on.
                Melmelix.Logic.Message.Msg("Beim Löschen ist ein Fehler aufgetreten: " + Environment.NewLine + "Details: " + ex.ToString());
            }
            MainWindow.ShowWait(false);
        }
    }
}
