/*
 * Binds one Tagesarbeitszeit to mainGrid and, on save, has that same object write itself to the
 * database, then resets the Utils cache.
 */
using System.Windows;
using Melmelix.Logic;
using Bauplanung.Model;

namespace Bauplanung.Views.Verwaltung
{
    /// <summary>
    /// Interaktionslogik für Tagesarbeitszeiten.xaml
    /// </summary>
    public partial class Tagesarbeitszeiten
    {
        Tagesarbeitszeit ArbeitszeitenViewModel;
        public Tagesarbeitszeiten(Tagesarbeitszeit arbeitszeiten)
        {
            InitializeComponent();
            mainGrid.DataContext = arbeitszeiten;
            ArbeitszeitenViewModel = arbeitszeiten;
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            ArbeitszeitenViewModel.SaveViewModelToDB();
            Utils.ResetCache();
        }
    }
}
