/*
 * Provides the license registration screen. It shows the current license state and loads the
 * single stored Kunde record into the form. From that record it builds an encrypted request key
 * that can be mailed out. It accepts a returned license key, stores a customer logo, and activates
 * a demo period from a promo code. The static properties LizenzCompany, LizenzValidTo and
 * LizenzExistiert decrypt the keys stored under LizenzKey with Cryo.Pepper, and other screens can
 * query them without an instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Bauplanung.Model;
using Melmelix.Logic;
using Melmelix.Model;
using Xceed.Words.NET;
using Bauplanung.Logic;

namespace Bauplanung.Views.Verwaltung
{
    /// <summary>
    /// Interaktionslogik für RegisterPopup.xaml
    /// </summary>
    public partial class RegisterPopup : UserControl
    {
        /// <summary>
        /// Setting name under which accepted license keys are stored; the Konfiguration calls below
        /// use it to append, read and enumerate those keys.
        /// </summary>
        private static string LizenzKey = "HIDDEN_LK";
        private Kunde Kunde { get; set; }

        public RegisterPopup() 
        {
            InitializeComponent();
            ShowLizenz();
        }

        private void ShowLizenz()
        {
            // The license text is set only when a stored key passes validation; otherwise the
            // label keeps whatever the XAML defines.
            if(LizenzExistiert)
            {
                string comp = "";
                string gVonVali = "";
                // If LizenzValidTo returns null, reading Value throws, the empty catch swallows
                // it, and the label is shown with an empty date.
                try
                {
                    comp = LizenzCompany;
                    gVonVali = LizenzValidTo.Value.ToString("dd.MM.yyyy");
                }
                catch { }

                txtLizenzIst.Content = $"Lizenziert für {comp}. Gültig bis {gVonVali}";
            }

            using (DBContext con = new DBContext())
            {
                // Only the first customer row is used; SchluesselErzeugen_Click keeps at most one
                // row in the table.
                Kunde = con.Kunde.FirstOrDefault();
            }

            // A fresh Kunde is bound when the table is empty, so the form always has an object to
            // edit.
            if (Kunde == null)
                Kunde = new Kunde();

            mainGrid.DataContext = Kunde;
        }

        private void SchluesselErzeugen_Click(object sender, RoutedEventArgs e)
        {
            // All six company fields must be filled, because each of them goes into the request
            // key.
            if (string.IsNullOrEmpty(Kunde.Name)
                || string.IsNullOrEmpty(Kunde.Telefon)
                || string.IsNullOrEmpty(Kunde.Strasse)
                || string.IsNullOrEmpty(Kunde.PLZ)
                || string.IsNullOrEmpty(Kunde.Ort)
                || string.IsNullOrEmpty(Kunde.Mail))
            {
                Melmelix.Logic.Message.Msg("Bitte erfassen Sie zunächst die Firmendaten.");
                return;
            }

            string cilIdent = Identification.GetID();
            // Plain request text is the machine identification followed by comma-separated
            // NAME=value pairs; the encrypted form is what the user sends.
            string key = $"{cilIdent},COM={Kunde.Name},STR={Kunde.Strasse},PLZ={Kunde.PLZ},ORT={Kunde.Ort},TEL={Kunde.Telefon},EML={Kunde.Mail}";
            string encrKey = Cryo.EncryptStringAES(key, Cryo.Pepper);
            string decrKey = Cryo.DecryptStringAES(encrKey, Cryo.Pepper);

            txtKey.Text = encrKey;

            using (DBContext con = new DBContext())
            {
                // Deletes every stored customer before adding the edited one, so the table ends up
                // with exactly this single record.
                con.Kunde.RemoveRange(con.Kunde);

                con.Kunde.Add(Kunde);

                con.SaveChanges();
            }
        }
        private void SchluesselSenden_Click(object sender, RoutedEventArgs e)
        {
            // Mails the text currently shown in txtKey, so a key should be generated first; an
            // empty field is sent as is.
            Melmelix.Logic.Mail.SendEMail($"Sehr geehrte Damen und Herren,{Environment.NewLine}Schlüssel zur Lizenzerstellung: {Environment.NewLine}{txtKey.Text}", "Anforderung neuer Lizenzschlüssel", "lizenz@vendor.example");
        }
        private void SchluesselUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            string key = txtAbgelegterSchluessel.Text;

            if(string.IsNullOrEmpty(key))
            {
                Melmelix.Logic.Message.Msg("Bitte tragen Sie den Schlüssel in das Feld ein.");
                return;
            }

            // The pasted key is decrypted with the same pepper used for generation, and the plain
            // text is validated against this machine.
            string pep = Cryo.DecryptStringAES(key, Cryo.Pepper);
            if(Identification.IsValidKey(pep))
            {
                // Appends rather than overwrites, so several license keys can coexist;
                // LizenzValidTo then picks the latest expiry among them.
                Konfiguration.AppendDBSetting(LizenzKey, key);

                Melmelix.Logic.Message.Msg("Der Lizenzschlüssel wurde übernommen. ");
            }
            else
            {
                Melmelix.Logic.Message.Msg("Der Schlüssel scheint nicht in Ordnung zu sein. Bitte versuchen Sie es erneut und wenden Sie sich an den Hersteller, wenn der Fehler weiter besteht.");
            }
        }
        private void SelectDocument_Click(object sender, RoutedEventArgs e)
        {
            // Custom logos are a licensed-only feature.
            if(!LizenzExistiert)
            {
                Melmelix.Logic.Message.Msg("Sie können erst ab dem Erwerb einer Lizenz ein eigenes Logo hinterlegen.");
                return;
            }

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Bilder|*.jpg";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;

            var dialogResult = openFileDialog.ShowDialog();
            if (dialogResult != true)
                return;

            txtPath.Text = openFileDialog.FileName;

            // The whole file is read before the size check, and the path is shown in txtPath even
            // when the image is then rejected.
            byte[] bytes = GetBytes(openFileDialog.FileName);
            // Images over 4000 bytes are rejected and nothing is saved; exactly 4000 bytes is
            // accepted.
            if(bytes.Count() > 4000)
            {
                Melmelix.Logic.Message.Msg("Das Bild ist zu groß (max. 4000 Bytes). Verwenden Sie bitte ein anderes Logo mit einer kleineren Größe oder Auflösung");
                return;
            }

            // Stores the raw JPEG bytes, replacing any previous logo.
            Konfiguration.SetDBSetting(Konfiguration.SchluesselKundenlogo, bytes);
        }
        /// <summary>
        /// Copies the file through a MemoryStream to get its full content as one array; both
        /// streams are disposed when the method returns.
        /// </summary>
        private static byte[] GetBytes(string filename)
        {
            using (FileStream fs = File.OpenRead(filename))
            using (MemoryStream ms = new MemoryStream())
            {
                fs.CopyTo(ms);

                return ms.ToArray();
            }
        }

        public static string LizenzCompany
        { 
            get
            {
                try
                {
                    // Reads a single value for LizenzKey, unlike the other two properties, which
                    // enumerate every stored key.
                    string pswd = Konfiguration.Setting(LizenzKey);

                    if(!string.IsNullOrEmpty(pswd))
                    {
                        string pepp = Cryo.DecryptStringAES(pswd, Cryo.Pepper);

                        // Takes the third comma-separated element of the decrypted key and drops
                        // its first four characters, the NAME= style prefix.
                        return pepp.Split(',')[2].Substring(4);
                    }
                }
                catch(Exception ex)
                {
                    Logging.Log("Fehler beim Auslesen des Lizenzschlüssel", LogLevel.Error, ex);
                }

                // An empty string means that no key is stored or that reading it failed.
                return "";
            }
        }
        public static DateTime? LizenzValidTo
        {
            get
            {
                try
                {
                    DateTime? validTo = null;

                    // Each stored key is decrypted and checked on its own, and invalid or empty
                    // entries are skipped.
                    foreach (string pswd in Konfiguration.AllSettings(LizenzKey))
                    {
                        if (string.IsNullOrEmpty(pswd))
                            continue;

                        string pepp = Cryo.DecryptStringAES(pswd, Cryo.Pepper);

                        if (Identification.IsValidKey(pepp, true) == false)
                            continue;

                        string[] elements = pepp.Split(',');
                        // Only keys with at least nine elements carry an expiry date, so shorter
                        // valid keys add nothing.
                        if (elements.Count() > 8)
                        {
                            // The ninth element holds a four-character prefix, the day at
                            // positions 4–5, the month at 7–8 and the year from position 10 on.
                            DateTime dtmpValidTo = new DateTime(Convert.ToInt32(elements[8].Substring(10)), Convert.ToInt32(elements[8].Substring(7, 2)), Convert.ToInt32(elements[8].Substring(4, 2)));

                            // Keeps the maximum, so the latest expiry among all valid keys is
                            // returned.
                            if (validTo != null)
                            {
                                if (validTo < dtmpValidTo)
                                    validTo = dtmpValidTo;
                            }
                            else
                            {
                                validTo = dtmpValidTo;
                            }
                        }
                    }

                    // The result is null when no valid key has a date; any exception is logged and
                    // also yields null.
                    return validTo;
                }
                catch (Exception ex)
                {
                    Logging.Log("Fehler beim Auslesen des Lizenzschlüssel", LogLevel.Error, ex);
                }

                return null;
            }
        }
        public static bool LizenzExistiert
        {
            get
            {
                try
                {
                    // True as soon as one stored key decrypts and validates; it stops at the first
                    // match.
                    foreach(string pswd in Konfiguration.AllSettings(LizenzKey))
                    {
                        if(string.IsNullOrEmpty(pswd))
                            continue;

                        string pepp = Cryo.DecryptStringAES(pswd, Cryo.Pepper);

                        if(Identification.IsValidKey(pepp, true) == true)
                            return true;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Log("Fehler beim Auslesen des Lizenzschlüssel", LogLevel.Error, ex);
                }

                // Reached when no key validates or reading fails, so errors count as unlicensed.
                return false;
            }
        }

        private void PromoCodeAktivieren_Click(object sender, RoutedEventArgs e)
        {
            string promo = txtPromoCode.Text;

            if (string.IsNullOrEmpty(promo))
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            // A code must have five dash-separated groups of exactly five characters each, and
            // four of the groups must also have fixed letters or digits at set positions; any
            // mismatch gives the same generic message.
            string[] abc = promo.Split('-');
            if(abc.Count() != 5)
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            if(abc[0].Count() != 5 || abc[0][0] != 'D' || abc[0][3] != 'I')
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            if (abc[1].Count() != 5 || abc[1][2] != 'M' || abc[1][3] != 'E')
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            if (abc[2].Count() != 5)
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            if (abc[3].Count() != 5 || abc[3][1] != 'S' || abc[3][3] != '8')
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            if (abc[4].Count() != 5 || abc[4][1] != 'K' || abc[4][2] != 'H')
            {
                Message.Msg("Bitte geben Sie einen gültigen Code ein.");
                return;
            }

            // Stores the demo length of 180 days in encrypted form under MainWindow.DemoDauerKey,
            // replacing any earlier value.
            Konfiguration.SetDBSetting(MainWindow.DemoDauerKey, Cryo.EncryptStringAES(180.ToString(), Cryo.Pepper));

            Message.Msg($"Ihre Testperiode für 180 Tage wurde aktiviert.");
        }
    }
}
