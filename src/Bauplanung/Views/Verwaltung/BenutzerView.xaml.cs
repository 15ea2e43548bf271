/*
 * Edits one user in a modal window that holds its own database context for its whole lifetime. The
 * constructor either loads the user by ID or, for ID 0, adds a new active user to the context. The
 * form binds to that object. Save and password reset both commit through the same context, while
 * cancel closes without committing.
 */
using Melmelix.Logic;
using Bauplanung.Model;
using System.Linq;
using System.Windows;

namespace Bauplanung.Views.Verwaltung
{
    public partial class BenutzerView : Window
    {
        DBContext Context { get; set; }
        Benutzer Benutzer { get; set; }

        public BenutzerView(long ID)
        {
            InitializeComponent();

            Context = new DBContext();

            if (ID == 0)
            {
                Benutzer = new Benutzer();
                Benutzer.Aktiv = true;
                // Because the user is added now, the next SaveChanges inserts the record,
                // including a save triggered by the password reset.
                Context.Benutzer.Add(Benutzer);
            }
            else
                Benutzer = Context.Benutzer.Where(c => c.ID == ID).FirstOrDefault();

            this.grdMain.DataContext = Benutzer;


        }


        private void ResetPWD_Click(object sender, RoutedEventArgs e)
        {
            // SaveChanges commits every pending change in the context, so edits already made in
            // the form are saved here too.
            Benutzer.PWD = "";
            Context.SaveChanges();
            Message.Msg("Das Passwort wurde zurück gesetzt.");


        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // The uniqueness check runs only for unsaved users and counts stored records whose
            // Kennung matches. It runs before the empty-Kennung check.
            if (Benutzer.ID == 0)
            {
                var anzahlMitKennung = Context.Benutzer.Where(c => c.ID != 0 && c.Kennung.Equals(Benutzer.Kennung)).Count();
                if (anzahlMitKennung > 0)
                {
                    Message.Msg("Jede Benutzerkennung darf nur einmal vergeben werden.");
                    return;
                }
            }

            if (string.IsNullOrEmpty(Benutzer.Kennung))
            {
                Message.Msg("Die Benutzerkennung muss gefüllt sein.");
                return;
            }

            Context.SaveChanges();
            this.Close();
        }

        private void Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
