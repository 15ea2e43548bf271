/*
 * Start panel whose buttons forward to static navigation methods on MainWindow. Button
 * availability is decided once, in the constructor. The static FunktionenGesperrt flag disables
 * five buttons, then the signed-in user's role disables more. Both steps only set IsEnabled to
 * false, so a button disabled by either step stays disabled. Changing the flag later affects only
 * panels created afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Bauplanung.Views.Verwaltung
{
    public partial class Info : UserControl
    {
        /// <summary>
        /// The field is static, so it is shared by every Info instance and must be set before a
        /// panel is constructed to take effect.
        /// </summary>
        public static bool FunktionenGesperrt = false;

        public Info()
        {
            InitializeComponent();

            if (FunktionenGesperrt)
            {
                // The licence button is not in this list, so it stays usable while functions are
                // locked unless the role disables it.
                this.btnProjekt.IsEnabled = false;
                this.btnSystem.IsEnabled = false;
                this.btnTagesbericht.IsEnabled = false;
                this.btnVorlageKosten.IsEnabled = false;
                this.btnVorlage.IsEnabled = false;
            }

            // This runs after the lock check and never re-enables anything. For example, a Polier
            // with the lock set also loses Tagesbericht, through the flag.
            VisibilityByRole();

            this.txtInfo.Text = "Dimes 8 ist mein Experten System für lineare Ablaufplanung und Steuerung von Bauprojekten in 8 Dimensionen." + 
                                Environment.NewLine + Environment.NewLine + 
                                "Bei weiteren Fragen kontaktieren Sie uns gerne telefonisch unter +49 000 0000000 oder per E-Mail unter kontakt@produkt.example. " +
                                "Alle Informationen zum Programm finden Sie außerdem auf unserer Homepage www.produkt.example /support."; 


        }

        /// <summary>
        /// Role Gaeste keeps Tagesbericht and Projekt; Polier keeps only Tagesbericht; any other
        /// role keeps all buttons.
        /// </summary>
        private void VisibilityByRole()
        {
            // Reads the static signed-in user, so one must be set before the panel is built.
            switch (MainWindow.AngemeldeterBenutzer.Rolle)
            {
                case (Model.BenutzerRolle.Gaeste):
                    this.btnSystem.IsEnabled = false;
                    this.btnVorlageKosten.IsEnabled = false;
                    this.btnVorlage.IsEnabled = false;
                    this.btnLizenz.IsEnabled = false;
                    break;
                case (Model.BenutzerRolle.Polier):
                    this.btnProjekt.IsEnabled = false;
                    this.btnSystem.IsEnabled = false;
                    this.btnVorlageKosten.IsEnabled = false;
                    this.btnVorlage.IsEnabled = false;
                    this.btnLizenz.IsEnabled = false;
                    break;
                default:
                    break;
            }

        }

        private void Tagesbericht_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SucheTagesbericht();
        }

        private void Projekt_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SucheProjekt();
        }

        private void Lizenz_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowLizenz();
        }

        private void System_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowSystem();
        }

        private void Vorlage_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SucheVorlage();
        }

        private void VorlageKR_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.SucheVorlageKostenrechnung();
        }
    }
}
