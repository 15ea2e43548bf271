/*
 * Searches cost templates by name and opens, creates or deletes them. Each search and delete uses
 * its own short-lived DBContext. Opening by button, double-click or Enter all goes through
 * ShowSelected, which passes the template's ID to the editor, and the editor loads it itself.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bauplanung.Model;
using Melmelix.Logic;
using Bauplanung;

namespace Bauplanung.Views.Kostenrechnungen
{
    public partial class SucheKostenvorlage : UserControl
    {

        public SucheKostenvorlage()
        {
            InitializeComponent();
        }




        #region Buttons
        /// <summary>
        /// Lists templates whose BezeichnungVorlage contains the typed text, ignoring case; empty
        /// text lists every template. The emptiness check runs before Trim, so whitespace-only
        /// input becomes an empty string, which Contains matches for every template.
        /// </summary>
        private void Suchen_Click(object sender, RoutedEventArgs e)
        {
            using (DBContext context = new DBContext())
            {
                if (!string.IsNullOrEmpty(txtBezeichnung.Text))
                {
                    string suchtext = txtBezeichnung.Text.ToLower().Trim();
                    lstVorlagen.ItemsSource = context.Kostenrechnungen.Where(c => c.IstVorglage && c.BezeichnungVorlage.ToLower().Contains(suchtext)).ToList();
                }
                else
                {
                    lstVorlagen.ItemsSource = context.Kostenrechnungen.Where(c => c.IstVorglage).ToList();
                }
            }
        }

        private void Neu_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowBearbeiteKostenvorlage();
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Möchten Sie die gewählten Vorlagen wirklich löschen?", "Achtung", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {

                // Each selected template is removed together with its rows and saved on its own,
                // so templates handled before a failure stay deleted. Any exception ends the loop
                // and is reported as the template being in use.
                try
                {
                    using (DBContext ctx = new DBContext())
                    {
                        foreach (Kostenrechnung item in lstVorlagen.SelectedItems)
                        {
                            var vorlage = ctx.Kostenrechnungen.Where(c => c.ID == item.ID).FirstOrDefault();
                            var gewerke = ctx.GewerkeInProjekten.Where(c => c.Kostenrechnung.ID == vorlage.ID).ToList();
                            ctx.GewerkeInProjekten.RemoveRange(gewerke);
                            ctx.Kostenrechnungen.Remove(vorlage);
                            ctx.SaveChanges();
                        }
                    }
                }
                catch
                {
                    Message.Msg("Die Vorlage kann nicht gelöscht werden, da sie bereits verwendet wird.");
                }
                // Refreshes the list whether or not the deletion succeeded; the handler does not
                // use its arguments, so null is passed.
                Suchen_Click(null, null);
            }

        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            ShowSelected();
        }


        private void lstVorlage_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowSelected();
        }

        /// <summary>
        /// Enter opens the selected template.
        /// </summary>
        private void lstVorlage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ShowSelected();
            }
        }

        private void ShowSelected()
        {
            // Nothing opens without a selection.
            var selected = lstVorlagen.SelectedItem as Kostenrechnung;
            if (selected != null)
            {
                MainWindow.ShowBearbeiteKostenvorlage(selected.ID);
            }
        }
        #endregion

    }
}
