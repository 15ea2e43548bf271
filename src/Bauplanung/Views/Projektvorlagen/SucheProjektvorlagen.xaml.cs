/*
 * Lists project templates (Projektvorlagen) filtered by name text and template type, and lets the
 * user create, open or delete them. Creating and opening are passed on to static MainWindow
 * methods. Deleting removes, for each selected template, its project objects together with their
 * tasks and history rows, then the template itself. A failure is shown as a message, and the list
 * is searched again afterwards.
 */
using Bauplanung.Model;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmelix.Logic;
using System.Data.Entity;

namespace Bauplanung.Views.Projektvorlagen
{
    public partial class SucheProjektvorlagen : System.Windows.Controls.UserControl
    {
        public SucheProjektvorlagen()
        {
            InitializeComponent();

            // The type list feeds the filter; an unselected box gives a null type to
            // Projektvorlage.Search.
            cmbTyp.ItemsSource = Projektvorlagetyp.All();
            cmbTyp.DisplayMemberPath = "Bezeichnung";
        }

        private void Neu_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.NewProjektvorlage();
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Möchten Sie die gewählten Projektvorlagen wirklich löschen?", "Achtung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                try
                {
                    // One context serves all selected templates, but SaveChanges runs once per
                    // template, so templates deleted before a failure stay deleted.
                    using (var db = new DBContext())
                    {
                        foreach (Projektvorlage item in lstVorlagen.SelectedItems.Cast<Projektvorlage>())
                        {
                            var vorlage = db.Projektvorlagen.Where(c => c.ID == item.ID).FirstOrDefault();

                            List<Projektobjekt> poList = db.Projektobjekte.Include(nameof(Projektobjekt.Nachfolger)).Include(nameof(Projektobjekt.Vorgaenger)).Where(c => c.Projektvorlage.ID == vorlage.ID).ToList();

                            foreach (var po in poList)
                            {
                                // Dependent task and history rows of each project object are
                                // queued for removal together with the objects themselves.
                                db.Taetigkeiten.RemoveRange(db.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID));
                                db.TaetigkeitHT.RemoveRange(db.TaetigkeitHT.Where(c => c.Projektobjekt.ID == po.ID));
                                db.ProjektobjekteHT.RemoveRange(db.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID));
                            }

                            db.Projektobjekte.RemoveRange(poList);
                            db.Projektvorlagen.Remove(vorlage);

                            db.SaveChanges();
                        }
                    }
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateException) { Melmelix.Logic.Message.Msg("Die Vorlage kann nicht gelöscht werden, da sie bereits in einem Projekt verwendet wird."); }
                catch (System.Exception ex) { Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex); }

                // The list is refreshed whether the deletion succeeded or not.
                this.Suchen();
            }
        }

        private void lstVorlage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lstVorlagen.SelectedItem is Projektvorlage vorlage)
                MainWindow.ShowProjektvorlage(vorlage.ID);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            if (lstVorlagen.SelectedItem is Projektvorlage vorlage)
                MainWindow.ShowProjektvorlage(vorlage.ID);
        }

        private void lstVorlage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the list opens the selected template, just like a double-click.
            if (e.Key == Key.Enter)
                lstVorlage_MouseDoubleClick(null, null);
        }

        private void Suchen_Click(object sender, RoutedEventArgs e)
        {
            this.Suchen();
        }

        private void Suchen()
        {
            // Clearing ItemsSource first makes the list rebind to the new search result.
            lstVorlagen.ItemsSource = null;
            lstVorlagen.ItemsSource = Projektvorlage.Search(txtBezeichnung.Text, (Projektvorlagetyp)cmbTyp.SelectedItem);
        }
    }
}
