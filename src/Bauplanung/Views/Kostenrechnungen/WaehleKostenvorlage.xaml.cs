/*
 * Lets the user pick a template cost calculation for a project. The constructor lists each
 * Kostenrechnung flagged IstVorglage, and the button passes the project ID and the chosen
 * template's ID to MainWindow.ShowKostenrechnung, then closes.
 */
using Melmelix.Logic;
using Bauplanung.Model;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bauplanung.Views.Kostenrechnungen
{
    /// <summary>
    /// Interaktionslogik für WaehleKostenvorlage.xaml
    /// </summary>
    public partial class WaehleKostenvorlage : Window
    {
        private long ProjektID { get; set; }
        public WaehleKostenvorlage(long projektID)
        {
            InitializeComponent();
            this.ProjektID = projektID;
            using (var context = new DBContext())
            {
                cmbVorlage.ItemsSource = context.Kostenrechnungen.Where(c => c.IstVorglage).ToList();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var vorlage = cmbVorlage.SelectedItem as Kostenrechnung;
            if (vorlage == null)
            {
                Message.Msg("Bitte wählen Sie eine Vorlage");
                return;
            }
            // The list items were loaded by a context the constructor already disposed; only their
            // ID is passed on.
            MainWindow.ShowKostenrechnung(ProjektID, vorlage.ID);
            Close();
        }
    }
}
