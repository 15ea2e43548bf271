// Stand-in for Outlook (a host program): only the members Melmelix.Logic.Mail calls. Nothing is
// sent; Display writes the composed mail as a text file into the temp folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlImportance
    {
        olImportanceNormal = 1
    }

    public class Application
    {
        public object CreateItem(OlItemType ItemType)
        {
            return new Nachricht();
        }
    }

    public interface _MailItem
    {
        string Subject { get; set; }
        string Body { get; set; }
        string To { get; set; }
        OlImportance Importance { get; set; }
        Attachments Attachments { get; }
        void Display(object Modal);
    }

    public interface MailItem : _MailItem
    {
    }

    public class Attachments
    {
        internal readonly List<string> Dateien = new List<string>();

        internal Attachments()
        {
        }

        /// <summary>
        /// Attaches a file; a file that does not exist throws, as Outlook does.
        /// </summary>
        public void Add(object Source)
        {
            string datei = Path.GetFullPath((string)Source);
            if (!File.Exists(datei))
            {
                throw new FileNotFoundException("Die Anlage wurde nicht gefunden.", datei);
            }
            Dateien.Add(datei);
        }
    }

    internal class Nachricht : MailItem
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public string To { get; set; }
        public OlImportance Importance { get; set; }
        public Attachments Attachments { get; } = new Attachments();

        /// <summary>
        /// Writes the mail (recipient, subject, importance, attachments, body) to
        /// Outlook-Mail_[time].txt in the temp folder and returns at once.
        /// </summary>
        public void Display(object Modal)
        {
            var text = new StringBuilder();
            text.AppendLine("To: " + To);
            text.AppendLine("Subject: " + Subject);
            text.AppendLine("Importance: " + Importance);
            foreach (string datei in Attachments.Dateien)
            {
                text.AppendLine("Attachment: " + datei);
            }
            text.AppendLine();
            text.Append(Body);
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "Outlook-Mail_" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".txt"), text.ToString());
        }
    }
}
