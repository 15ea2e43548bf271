using Melmelix.Logic;
using Bauplanung.Model;
using System.Linq;
using System.Windows;

namespace Bauplanung.Views
{
    /// <summary>
    /// Login dialog shown by MainWindow before anything else. It closes with true only after
    /// MainWindow.AngemeldeterBenutzer has been set; Abbrechen (IsCancel) and the close button give
    /// false.
    /// </summary>
    public partial class Login : Window
    {
        public Login()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Passwords are stored as Utils.GetMD5Hash of the text. A user whose stored password is
        /// empty (new, or reset in BenutzerView) sets it here: the first OK shows the second box,
        /// the next OK stores the hash once both entries match.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            using (DBContext context = new DBContext())
            {
                string kennung = txtKennung.Text.Trim();
                Benutzer benutzer = context.Benutzer.Where(c => c.Kennung == kennung).FirstOrDefault();
                bool ohnePasswort = benutzer != null && string.IsNullOrEmpty(benutzer.PWD);

                if (benutzer == null || (!ohnePasswort && benutzer.PWD != Utils.GetMD5Hash(pwdPasswort.Password)))
                {
                    Message.Msg("Kennung oder Passwort ist falsch.");
                    return;
                }

                if (!benutzer.Aktiv)
                {
                    Message.Msg("Dieser Benutzer ist nicht aktiv und kann sich nicht anmelden.");
                    return;
                }

                if (ohnePasswort)
                {
                    if (pwdWiederholung.Visibility != Visibility.Visible)
                    {
                        lblNeuesPasswort.Visibility = Visibility.Visible;
                        lblWiederholung.Visibility = Visibility.Visible;
                        pwdWiederholung.Visibility = Visibility.Visible;
                        return;
                    }

                    if (string.IsNullOrEmpty(pwdPasswort.Password) || pwdPasswort.Password != pwdWiederholung.Password)
                    {
                        Message.Msg("Das Passwort darf nicht leer sein und muss in beiden Feldern gleich sein.");
                        return;
                    }

                    benutzer.PWD = Utils.GetMD5Hash(pwdPasswort.Password);
                    context.SaveChanges();
                }

                MainWindow.AngemeldeterBenutzer = benutzer;
            }
            DialogResult = true;
        }
    }
}
