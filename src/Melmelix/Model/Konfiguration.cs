/*
 * Stores configuration as key/value rows of the Konfiguration table and reads them through a
 * process-wide cache. Readers such as Setting and DBSetting load a key from the database once and
 * keep its text, or an empty string if the key is missing or empty. The text stays until
 * SetDBSetting(string, string) overwrites that entry or ClearCache drops the whole cache. The
 * typed readers (int, long, bool, path) and the semicolon-list reader DBSetting(key, inner) all
 * build on that cached text. Writers open their own DBContext and save immediately, while
 * DefaultConfiguration seeds missing keys with descriptions on the caller's context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Melmelix.Logic;
using Bauplanung.Model;

namespace Melmelix.Model
{
	[Table("Konfiguration")]
	public class Konfiguration : ModelBase
	{
        public string Schluessel { get; set; }
        public string Wert { get; set; }
        public string Beschreibung { get; set; }
        public byte[] Content { get; set; }

        /// <summary>
        /// Keyed by the exact key string with the dictionary's default case-sensitive comparison,
        /// unlike CheckAndSet's case-insensitive database match. An entry of "" means the key was
        /// looked up and found missing or empty, which stops repeated queries and repeated warnings
        /// for it.
        /// </summary>
        static Dictionary<string, string> ValueCache = new Dictionary<string, string>();

        /// <summary>
        /// Updates the first row with this key or adds one, saves, and only then refreshes the
        /// cache, so a failed save throws before the cache changes. A null wert is stored as null
        /// but cached as "".
        /// </summary>
        public static void SetDBSetting(string schluessel, string wert)
        {
            using(DBContext context = new DBContext())
            {
                var zw = context.Konfiguration.Where(c => c.Schluessel == schluessel).FirstOrDefault();
                if (zw != null)
                {
                    zw.Wert = wert;
                }
                else
                {
                    Konfiguration neu = new Konfiguration() { Schluessel = schluessel, Wert = wert };
                    context.Konfiguration.Add(neu);
                }
                context.SaveChanges();
                ValueCache[schluessel] = wert ?? "";
            }
        }

        /// <summary>
        /// Always inserts a new row, even when the key already exists; AllSettings returns all such
        /// values. The cache is not touched, so Setting keeps returning the text it cached earlier.
        /// </summary>
        public static void AppendDBSetting(string schluessel, string wert)
        {
            using (DBContext context = new DBContext())
            {
                Konfiguration neu = new Konfiguration() { Schluessel = schluessel, Wert = wert };
                context.Konfiguration.Add(neu);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Writes only the binary Content column and leaves Wert as it is; the cache holds Wert
        /// text only and is therefore not updated. DBContent reads this value back.
        /// </summary>
        public static void SetDBSetting(string schluessel, byte[] wert)
        {
            using (DBContext context = new DBContext())
            {
                var zw = context.Konfiguration.Where(c => c.Schluessel == schluessel).FirstOrDefault();
                if (zw != null)
                {
                    zw.Content = wert;
                }
                else
                {
                    Konfiguration neu = new Konfiguration() { Schluessel = schluessel, Content = wert };
                    context.Konfiguration.Add(neu);
                }
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Key of a per-user list that DBSetting(schluessel, innerSchluessel) parses; the help text
        /// below gives the pair format.
        /// </summary>
        public static string StandardAuswahlStatus = "StandardAuswahlStatus";
        public static string StandardAuswahlStatusHelp = 
            "Legt fest, welche Statusgruppe für welchen Anwender als Standard verwendet wird."
            + Environment.NewLine
            + "Format: Eine Folge von Paaren Kennung, Status;"
            + Environment.NewLine
            + "Mit 'default, Status' kann der Standard für alle festgelegt werden, wobei die Festlegung für die Kennung eine höhere Priorität hat."
            + Environment.NewLine
            + "Beispiel: <anna,Kosten; bernd,Umsatz; default, Auftrag";

        /// <summary>
        /// Directory key that Logging.InitLog reads through SettingAsPath; DefaultConfiguration
        /// seeds it with an empty value.
        /// </summary>
        public static string LoggingZielverzeichnis = "LoggingZielverzeichnis";
        private static string LoggingZielverzeichnisHelp = 
            "Bei Problemen werden unter Umständen Informationen zum Problem in einer Datei gespeichert."
            + Environment.NewLine
            + "In diesem Verzeichnis wird diese Datei abgelegt."
            + Environment.NewLine
            + @"Beispiel: C:\Logging\";

        public static string ReportZielverzeichnis = "ReportZielverzeichnis";
        private static string ReportZielverzeichnisHelp =
            @"Verzeichnis, in dem alle erzeugten Reports abgelegt werden."
            + Environment.NewLine
            + @"Beispiel: C:\Reports\";
    
        public static string BackupZielverzeichnis = "BackupZielverzeichnis";
        private static string BackupZielverzeichnisHelp = 
            "Verzeichnis, in dem Datenbanksicherungen abgelegt werden."
            + Environment.NewLine
            + "Dieses Verzeichnis muss von dem Rechner erreichbar sein, auf dem die Datenbank installiert ist."
            + Environment.NewLine
            + @"Beispiel: C:\DBBackup\";

        public static string MitAnmeldung = "MitAnmeldung";
        public static string MitAnmeldungHelp = 
            "Schlüssel, der angibt, ob sich Anwender anmelden müssen oder nicht."
            + Environment.NewLine
            + "Mögliche Werte sind ja und nein."
            + Environment.NewLine
            + "Beispiel: nein";

        /// <summary>
        /// These phase keys are full sentences stored as Schluessel and are not seeded by
        /// DefaultConfiguration; their help texts call for whole-number percentages.
        /// </summary>
        public static string VorarbeitenStartPhase = "Dauer der Startphase bei den Vorarbeiten";
        public static string VorarbeitenStartPhaseHelp =
            "Dauer in Prozent, bis die Vorarbeiten mit voller Geschwindigkeit laufen."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag erhöht. Z.B. '5'";
        public static string VorarbeitenEndePhase = "Dauer des Abbaus bei den Vorarbeiten";
        public static string VorarbeitenEndePhaseHelp =
            "Dauer in Prozent, in denen die vorhandene Baugeschwindigkeit reduziert wird."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag verringert. Z.B. '5'";
        public static string RohbauStartPhase = "Dauer der Startphase beim Rohbau";
        public static string RohbauStartPhaseHelp =
            "Dauer in Prozent, bis der Rohbau mit voller Geschwindigkeit läuft."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag erhöht. Z.B. '5'";
        public static string RohbauEndePhase = "Dauer des Abbaus beim Rohbau";
        public static string RohbauEndePhaseHelp =
            "Dauer in Prozent, in denen die vorhandene Baugeschwindigkeit reduziert wird."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag verringert. Z.B. '5'";
        public static string InnenStartPhase = "Dauer der Startphase beim Innenausbau";
        public static string InnenStartPhaseHelp =
            "Dauer in Prozent, bis der Innenausbau mit voller Geschwindigkeit läuft."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag erhöht. Z.B. '5'";
        public static string InnenEndePhase = "Dauer des Abbaus beim Innenausbau";
        public static string InnenEndePhaseHelp =
            "Dauer in Prozent, in denen die vorhandene Baugeschwindigkeit reduziert wird."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag verringert. Z.B. '5'";
        public static string AussenStartPhase = "Dauer der Startphase beim Außenausbau";
        public static string AussenStartPhaseHelp =
            "Dauer in Prozent, bis der Außenausbau mit voller Geschwindigkeit läuft."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag erhöht. Z.B. '5'";
        public static string AussenEndePhase = "Dauer des Abbaus beim Außenausbau";
        public static string AussenEndePhaseHelp =
            "Dauer in Prozent, in denen die vorhandene Baugeschwindigkeit reduziert wird."
            + Environment.NewLine
            + "In dieser Phase wird die Geschwindigkeit jeden Arbeitstag verringert. Z.B. '5'";

        /// <summary>
        /// Both buffer keys are seeded with "5" by DefaultConfiguration.
        /// </summary>
        public static string PufferAussen = "Puffer Außen vor Projektende";
        public static string PufferAussenHelp = "Vorschlagswert für die Dauer in Tagen, wann die Außenarbeiten vor Projektende enden sollen." + Environment.NewLine + "Z.B. '5'";
        public static string PufferInnen = "Puffer Innenausbau vor Projektende";
        public static string PufferInnenHelp = "Vorschlagswert für die Dauer in Tagen, wann die Innenarbeiten vor Projektende enden sollen." + Environment.NewLine + "Z.B. '5'";


        public static string SchluesselKundenlogo = "HIDDEN_Kundenlogo";
        public static string SchluesselHerstellerlogo = "HIDDEN_SLEJHG";

        /// <summary>
        /// Template and output-path keys seeded by DefaultConfiguration: the templates start empty
        /// and the output path gets a non-empty default.
        /// </summary>
        public static string VorlageTagesberichtAusfuehrlich = "Vorlage Auswertung im Zeitraum";
        public static string VorlageTagesberichtKurz = "Vorlage Tagesbericht";
        public static string VorlageLeistungsstand = "Vorlage Leistungsstand";
        public static string VorlageKostenrechnung = "Vorlage Kostenrechnung";
        public static string VorlageUebersicht = "Vorlage Projektübersicht";
        public static string Ausgabepfad = "Pfad Druckausgaben";

        /// <summary>
        /// Seeded with "55"; its description asks for whole euros, so it can be read with
        /// SettingAsInt.
        /// </summary>
        public static string StundensatzDirekterfassung = "Mittlerer Stundensatz";

        /// <summary>
        /// Replaces the whole cache, so the next read of every key queries the database again. This
        /// is needed when rows were changed by any route other than SetDBSetting(string, string).
        /// </summary>
        public static void ClearCache()
        {
            ValueCache = new Dictionary<string, string>();
        }

        /// <summary>
        /// Seeds defaults into the caller's context and saves once at the end. Existing rows keep
        /// their Wert, so a second run only fills descriptions that are still empty.
        /// </summary>
        public static void DefaultConfiguration(DBContext context)
        {
            CheckAndSet(context, LoggingZielverzeichnis, LoggingZielverzeichnisHelp, "");
            CheckAndSet(context, PufferAussen, PufferAussenHelp, "5");
            CheckAndSet(context, PufferInnen, PufferInnenHelp, "5");
            CheckAndSet(context, VorlageTagesberichtAusfuehrlich, 
                "Druckvorlage für einen Tagesbericht für einen Zeitraum, z.B. C:\\Dimes8\\Auswertung_Zeitraum.docx", "");

            CheckAndSet(context, VorlageTagesberichtKurz, "Druckvorlage für einen Tagesbericht für einen Tag, z.B. C:\\Dimes8\\Tagesbericht.docx", "");
            CheckAndSet(context, VorlageLeistungsstand, "Druckvorlage für einen Lesitungsstandbericht, z.B. C:\\Dimes8\\LeistungsstandErweitert.docx", "");
            CheckAndSet(context, VorlageKostenrechnung, "Druckvorlage für eine Kostenrechnung, z.B. C:\\Dimes8\\Kostenrechnung.docx", "");
            CheckAndSet(context, VorlageUebersicht, "Druckvorlage für die Projektübersicht, z.B. C:\\Dimes8\\Uebersicht.docx", "");
            CheckAndSet(context, Ausgabepfad, "Pfad, in dem alle Druckausgaben abgelegt werden, z.B. C:\\Dimes8\\", "C:\\Dimes8\\");
            CheckAndSet(context, StundensatzDirekterfassung, "Polier bei Direkterfassung entweder in  Mittellohn oder Bauleitung. Wert in vollen Euro.", "55");

            context.SaveChanges();
        }

        /// <summary>
        /// Looks the key up case-insensitively, so an existing "puffer außen vor projektende" row
        /// counts as present and is not duplicated. A missing key is added with the help text and
        /// default value; an existing one only gets the help text when its description is empty.
        /// Nothing is saved here.
        /// </summary>
        private static void CheckAndSet(DBContext context, string key, string hilfe, string value = "")
        {
            var eintrag = context.Konfiguration.Where(c => c.Schluessel.ToLower() == key.ToLower()).FirstOrDefault();
            if (eintrag == null)
            {
                context.Konfiguration.Add(new Konfiguration() { Schluessel = key, Beschreibung = hilfe ,  Wert = value });
            }
            else
            {
                if (string.IsNullOrEmpty(eintrag.Beschreibung))
                {
                    eintrag.Beschreibung = hilfe;
                }
            }
        }

        /// <summary>
        /// True when at least one row has this key, even if its Wert is empty; the check reads the
        /// database directly and bypasses the cache.
        /// </summary>
        public static bool DBSettingExistiert(string schluessel)
        {
            using(DBContext context = new DBContext())
            {
                var erg = context.Konfiguration.Where(c => c.Schluessel == schluessel).FirstOrDefault();
                if (erg != null)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns Content of the first row with this key, or null when there is no row or its
        /// Content is null; the result is not cached.
        /// </summary>
        public static byte[] DBContent(string schluessel)
        {
            using (DBContext context = new DBContext())
            {
                var zw = context.Konfiguration.Where(c => c.Schluessel == schluessel).FirstOrDefault();
                if (zw != null)
                {
                    return zw.Content;
                }
            }
            return null;
        }


        /// <summary>
        /// Reads a semicolon-separated list of "name,value" pairs and returns the value for
        /// innerSchluessel, falling back to the "default" pair. Example: cached text "anna,Kosten;
        /// bernd,Umsatz; default, Auftrag" yields "Umsatz" for "BERND" and "Auftrag" for "carl". A
        /// missing key or an empty list yields "".
        /// </summary>
        public static string DBSetting(string schluessel, string innerSchluessel, bool mitWarnung = true)
        {
            // Same cache fill as Setting: the warning appears only on the first lookup of a
            // missing key, because "" is cached afterwards.
            if (!ValueCache.ContainsKey(schluessel))
            {
                string zw = SettingFromDB(schluessel);
                if (!string.IsNullOrEmpty(zw))
                {
                    ValueCache[schluessel] = zw;
                }
                else
                {
                    if (mitWarnung)
                    {
                        Message.Msg("Bitte füllen Sie die Systemkonfiguration " + schluessel);
                    }
                    ValueCache[schluessel] = "";
                }
            }

            string value = ValueCache[schluessel];
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

           
            var args = value.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            if(args == null || args.Count() == 0)
            {
                return "";
            }

            foreach(var arg in args)
            {
                // Each pair must split into exactly two non-empty comma parts, so "anna,Kosten,x"
                // or "anna" is skipped. Names are compared lower-cased after trimming spaces only,
                // so tabs or line breaks around a name prevent a match.
                var localArgs = arg.Split(new[]{","}, StringSplitOptions.RemoveEmptyEntries);
                if(localArgs != null && localArgs.Length == 2)
                {
                    if (localArgs[0].Trim(' ').ToLower().Equals(innerSchluessel.ToLower()))
                    {
                        return localArgs[1].Trim(' ');
                    }
                }
            }

            // A second pass keeps a named match ahead of "default" wherever the default pair sits
            // in the list.
            foreach (var arg in args)
            {
                var localArgs = arg.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (localArgs != null && localArgs.Length == 2)
                {
                    if (localArgs[0].Trim(' ').ToLower().Equals("default"))
                    {
                        return localArgs[1].Trim(' ');
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Plain cached lookup with the same behaviour as Setting.
        /// </summary>
        public static string DBSetting(string schluessel, bool mitWarnung = true)
        {
            if(!ValueCache.ContainsKey(schluessel))
            {
                string zw = SettingFromDB(schluessel);
                if(!string.IsNullOrEmpty(zw))
                {
                    ValueCache[schluessel] = zw;
                }
                else
                {
                    if(mitWarnung)
                    {
                        Message.Msg("Bitte füllen Sie die Systemkonfiguration " + schluessel);
                    }
                    ValueCache[schluessel] = "";
                }
            }
            return ValueCache[schluessel];
        }



        /// <summary>
        /// After lower-casing, accepts "true", "ja" or "1" as true and "false", "nein" or "0" as
        /// false, so "Ja" gives true. Anything else, including a missing key, gives false, with a
        /// message only when mitWarnung is set. Errors such as a failed database read become a
        /// message when mitWarnung is set and are otherwise written through Logging.Log.
        /// </summary>
        public static bool DBSettingAsBool(string schluessel, bool mitWarnung = true)
        {
            try
            {
                // DBSetting never returns null here, because every cache entry is stored as
                // non-null text.
                var zw = DBSetting(schluessel, mitWarnung).ToLower();
            
                if (zw == "true" || zw == "ja" || zw == "1")
                {
                    return true;
                }
                else if (zw == "false" || zw == "nein" || zw == "0")
                {
                    return false;
                }
                else
                {
                    if (mitWarnung)
                    {
                        Message.Msg("Der Eintrag '" + schluessel + "' in der Systemkonfiguration kann nicht in einen booleschen Wert umgewandelt werden.");
                        return false;
                    }
                }

            }
            catch (Exception ex)
            {
                if (mitWarnung)
                {
                    Message.Msg("Der Eintrag '" + schluessel + "' in der Systemkonfiguration kann nicht in einen booleschen Wert umgewandelt werden.");
                }
                else
                {
                    Logging.Log("Fehler beim Zugriff auf den Loggeintrag: " + schluessel, LogLevel.Error, ex);
                }
            }
            return false;

        }


        /// <summary>
        /// Returns the cached text for the key, loading it on first use. A missing row and an empty
        /// Wert both become "", and with mitWarnung they trigger one message per cache lifetime.
        /// </summary>
        public static string Setting(string schluessel, bool mitWarnung = true)
        {
            if (!ValueCache.ContainsKey(schluessel))
            {
                string zw = SettingFromDB(schluessel);
                if (!string.IsNullOrEmpty(zw))
                {
                    ValueCache[schluessel] = zw;
                }
                else
                {
                    if (mitWarnung)
                    {
                        Message.Msg("Bitte füllen Sie die Systemkonfiguration " + schluessel);
                    }
                    ValueCache[schluessel] = "";
                }
            }
            return ValueCache[schluessel];
        }


        /// <summary>
        /// Returns every Wert stored under the key straight from the database, bypassing the cache.
        /// This includes duplicates added by AppendDBSetting and null values.
        /// </summary>
        public static List<string> AllSettings(string schluessel, bool mitWarnung = true)
        {
            using (DBContext context = new DBContext())
            {
                return context.Konfiguration.Where(c => c.Schluessel == schluessel).Select(c => c.Wert).ToList();
            }
        }

        /// <summary>
        /// Returns the setting unchanged; when createPath is set and the text is non-empty, it
        /// first makes sure the directory exists. A failed creation is reported by a message and
        /// the path is still returned.
        /// </summary>
        public static string SettingAsPath(string schluessel, bool mitWarnung = true, bool createPath = true)
        {
            var zw = Setting(schluessel, mitWarnung);
            if (!string.IsNullOrEmpty(zw) & createPath)
            {
                CreatePathIfNotExists(zw);
            }

            return zw;
        }

        /// <summary>
        /// A missing or empty setting gives "", which Convert.ToInt32 rejects, so the result is 0.
        /// With mitWarnung, a first lookup of a missing key then shows two messages. Out-of-range
        /// text such as "3000000000" also falls back to 0.
        /// </summary>
        public static int SettingAsInt(string schluessel, bool mitWarnung = true)
        {
            try
            {
                return Convert.ToInt32(Setting(schluessel, mitWarnung));
            }
            catch
            {
                if (mitWarnung)
                {
                    Message.Msg("Der Eintrag '" + schluessel + "' in der Systemkonfiguration kann nicht in eine Zahl umgewandelt werden.");
                }
            }
            return 0;
        }

        /// <summary>
        /// Same fallback rules as SettingAsInt, but on the 64-bit range, where "3000000000"
        /// converts normally.
        /// </summary>
        public static long SettingAsLong(string schluessel, bool mitWarnung = true)
        {
            try
            {
                return Convert.ToInt64(Setting(schluessel, mitWarnung));
            }
            catch
            {
                if (mitWarnung)
                {
                    Message.Msg("Der Eintrag '" + schluessel + "' in der Systemkonfiguration kann nicht in eine Zahl umgewandelt werden.");
                }
            }
            return 0L;
        }

        /// <summary>
        /// Accepts the same words as DBSettingAsBool; without mitWarnung, an exception here is
        /// swallowed silently rather than logged.
        /// </summary>
        public static bool SettingAsBool(string schluessel, bool mitWarnung = true)
        {
            try
            {
                var zw = Setting(schluessel, mitWarnung).ToLower();

                if(zw == "true" || zw == "ja" || zw == "1")
                {
                    return true;
                }
                else if (zw == "false" || zw == "nein" || zw == "0")
                {
                    return false;
                }
                else
                {
                    if (mitWarnung)
                    {
                        Message.Msg("Der Eintrag '" + schluessel + "' in der Systemkonfiguration kann nicht in einen booleschen Wert umgewandelt werden.");
                        return false;
                    }
                }
               
            }
            catch
            {
                if (mitWarnung)
                {
                    Message.Msg("Der Eintrag '" + schluessel + "' in der Systemkonfiguration kann nicht in einen booleschen Wert umgewandelt werden.");
                }
            }
            return false;
        }

        /// <summary>
        /// Returns Wert of the first matching row, or null when no row exists. With duplicate keys
        /// the query sets no order, so the database decides which row comes first.
        /// </summary>
        private static string SettingFromDB(string schluessel)
        {
            using (DBContext context = new DBContext())
            {
                var zw = context.Konfiguration.Where(c => c.Schluessel == schluessel).FirstOrDefault();
                if (zw != null)
                {
                    return zw.Wert;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the directory along with any missing parent folders. Failures such as an invalid
        /// path or missing rights are shown as a message and not thrown.
        /// </summary>
        private static void CreatePathIfNotExists(string path)
        {
            try
            {
                if(!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch(Exception ex)
            {
                Message.Msg("Das Verzeichnis " + path + " kann nicht erzeugt werden.", ex);
            }
        }

    }
}
