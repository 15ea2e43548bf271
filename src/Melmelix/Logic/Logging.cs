/*
 * Writes application error entries as rows of the ErrorLog table, using a fresh DBContext per
 * call. Separately, it manages one static file stream whose location comes from the configured
 * logging directory. That stream is opened lazily by the FileStream getter or explicitly by
 * InitLog, and closed by DisposeLog; Log itself never writes to it.
 */
using System;
using System.IO;
using Melmelix.Model;
using Bauplanung.Model;

namespace Melmelix.Logic
{
	class Logging
	{
        private static FileStream pFilestream;

        /// <summary>
        /// The getter opens the fixed-name file on first use, so DisposeLog opens a file before
        /// disposing it if none was opened yet.
        /// </summary>
        private static FileStream FileStream
        {
            get 
            { 
                if(pFilestream == null)
                    InitLog("NormaleArbeit.txt");
                return pFilestream;
            }
            set { pFilestream = value; }
        }
        

        /// <summary>
        /// The file path is the configured directory text plus "Log_" plus either the given name or
        /// a day.month.year and 12-hour hour-minute stamp, with no extension. The directory text
        /// must end with a separator: "C:\Logging" would give "C:\LoggingLog_...". SettingAsPath
        /// creates the directory first, and OpenOrCreate keeps an existing file without truncating
        /// it.
        /// </summary>
        public static void InitLog(string filename = null)
        {
            if(filename == null)
                FileStream = new FileStream(Konfiguration.SettingAsPath(Konfiguration.LoggingZielverzeichnis) + "Log_" + DateTime.Now.ToString("dd.MM.yyyy") + "_" + DateTime.Now.ToString("hh-mm"), FileMode.OpenOrCreate, FileAccess.Write);
            else
                FileStream = new FileStream(Konfiguration.SettingAsPath(Konfiguration.LoggingZielverzeichnis) + "Log_" + filename, FileMode.OpenOrCreate, FileAccess.Write);
        }

        /// <summary>
        /// Stores msg as one ErrorLog row, adding the exception's full text on a new line when one
        /// is given, stamped with the level name and local time. CurrentUser is left unset.
        /// </summary>
        public static void Log(string msg, LogLevel level, Exception ex = null)
        {
            try
            {
                using(DBContext context = new DBContext())
                {
                    string textMsg = msg;
                    if (ex != null)
                    {
                        textMsg = textMsg + Environment.NewLine + ex.ToString();
                    }
                    ErrorLog neu = new ErrorLog() { Level = level.ToString(), Message = textMsg, Zeitpunkt = DateTime.Now };
                    context.ErrorLog.Add(neu);
                    context.SaveChanges();
                }
            }
            catch
            {
                // Logging dürfen wir nicht melden, da sonst Endlosrekursion!!
            }
        }

        public static void DisposeLog()
        {
            FileStream.Dispose();
        }
	}
}
