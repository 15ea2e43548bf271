/*
 * Lists user records and opens them for editing. A search reads the text box, queries the user
 * table in a short-lived database context and binds the result to the list. Double-click and the
 * open button pass the selected user's ID to the edit dialog. The new button passes 0, which makes
 * the dialog create a record.
 */
using Melmelix.Logic;
using Bauplanung.Model;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bauplanung.Views.Verwaltung
{
    public partial class BenutzerListe : UserControl
    {
        public BenutzerListe()
        {
            InitializeComponent();
        }

        private void Suchen_Click(object sender, RoutedEventArgs e)
        {
            using (DBContext con = new DBContext())
            {
                var kennung = this.txtBenutzer.Text;
                if (string.IsNullOrEmpty(kennung))
                {
                    // ToList loads the rows before the using block disposes the context, so the
                    // list binds to objects that are already loaded.
                    this.lstBenutzer.ItemsSource = con.Benutzer.ToList();
                }
                else
                {
                    // Lower-casing both the term and the fields makes the substring match
                    // case-insensitive; for example "ab" finds a Kennung "XABY".
                    kennung = kennung.ToLower();
                    this.lstBenutzer.ItemsSource = con.Benutzer.Where(c => c.Name.ToLower().Contains(kennung) ||
                                                                             c.Kennung.ToLower().Contains(kennung)).ToList();
                }
            }
        }

        private void lstBenutzer_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelected();
        }

        private void Oeffnen_Click(object sender, RoutedEventArgs e)
        {
            OpenSelected();
        }

        private void OpenSelected()
        {
            // Nothing happens when no row is selected or the item is not a Benutzer.
            var benutzer = this.lstBenutzer.SelectedItem as Benutzer;
            if (benutzer != null)
            {
                BenutzerView wnd = new BenutzerView(benutzer.ID);
                wnd.ShowDialog();
            }

        }

        private void Neu_Click(object sender, RoutedEventArgs e)
        {
            BenutzerView wnd = new BenutzerView(0);
            wnd.ShowDialog();

        }
    }
}
