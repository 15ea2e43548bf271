/*
 * Window reporting licence status, with two entry points. The parameterless constructor reads the
 * static licence data on RegisterPopup. It fills in the date, company and closing remark only when
 * the licence has expired or expires within 30 days. The string constructor instead shows the
 * no-licence header with the given message and collapses the licensed fields.
 */
using System;
using System.Windows;

namespace Bauplanung.Views.Verwaltung
{
    /// <summary>
    /// Interaction logic for LizenzGueltigWnd.xaml
    /// </summary>
    public partial class LizenzGueltigWnd : Window
    {
        public LizenzGueltigWnd()
        {
            InitializeComponent();
            this.ShowContent();
        }

        public LizenzGueltigWnd(string demoMessage)
        {
            InitializeComponent();
            this.ShowDemoContent(demoMessage);
        }

        private void ShowContent()
        {
            if (RegisterPopup.LizenzExistiert)
            {
                // Assumes LizenzValidTo has a value whenever LizenzExistiert is true; otherwise
                // Value throws InvalidOperationException.
                var validTo = RegisterPopup.LizenzValidTo.Value;
                // A licence ending today still counts as valid, because only dates before today
                // are expired.
                if (validTo < DateTime.Today)
                {
                    this.txtMitLizenzBisTxt.Text = validTo.ToString("dd.MM.yyyy");
                    this.txtMitLizenzFuerTxt.Text = RegisterPopup.LizenzCompany;
                    this.txtSchlussbemerkung.Content = "Der Lizenzzeitraum ist damit erloschen und Sie können die Software nur noch zur Lizenzanforderung verwenden.";
                }
                else if (validTo < DateTime.Today.AddDays(30))
                {
                    // A licence ending 10 days from today lands here. One ending 40 days out
                    // matches neither branch and leaves the text from the XAML unchanged.
                    this.txtMitLizenzBisTxt.Text = validTo.ToString("dd.MM.yyyy");
                    this.txtMitLizenzFuerTxt.Text = RegisterPopup.LizenzCompany;
                    this.txtSchlussbemerkung.Content = "Der Lizenzzeitraum wird bald erlöschen. Bitte erwerben Sie rechtzeitig eine neue Lizenz.";
                }
            }

        }

        private void ShowDemoContent(string demoMessage)
        {
            // The texts for the licensed case are not filled here, because they are collapsed.
            this.txtSchlussbemerkung.Content = demoMessage;
            this.txtKeineLizenzHeader.Visibility = Visibility.Visible;
            this.txtMitLizenzBisLbl.Visibility = Visibility.Collapsed;
            this.txtMitLizenzBisTxt.Visibility = Visibility.Collapsed;
            this.txtMitLizenzFuerLbl.Visibility = Visibility.Collapsed;
            this.txtMitLizenzFuerTxt.Visibility = Visibility.Collapsed;
            this.txtMitLizenzHeader.Visibility = Visibility.Collapsed;
        }


        private void Schliessen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
