/*
 * Opens a prefilled Outlook compose window through COM interop, with optional file attachments,
 * and shows a fallback instruction message if any step throws. Both overloads build the mail the
 * same way; the code never sends the mail itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;



namespace Melmelix.Logic
{
    class Mail
    {
        /// <summary>
        /// Each entry in doks is passed to Attachments.Add as a file path. An empty list gives a
        /// mail with no attachments. A null list throws inside the try, so the user sees the
        /// fallback message.
        /// </summary>
        public static void SendEMail(List<string> doks, string body, string subject, string to)
        {			
            try
            {
                // Creating the Application object starts or connects to Outlook. If that fails,
                // control jumps to the catch.
                Microsoft.Office.Interop.Outlook.Application oApp = new Microsoft.Office.Interop.Outlook.Application();
                Microsoft.Office.Interop.Outlook.MailItem oMsg = (Microsoft.Office.Interop.Outlook.MailItem)oApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                oMsg.Subject = subject;
                oMsg.Body = body;
                oMsg.To = to;
                foreach (string dok in doks)
                {
                    // If any attachment cannot be added, the remaining steps are skipped and no
                    // window appears.
                    oMsg.Attachments.Add(dok);
                }
                oMsg.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                // Passing true makes the window modal, so the call blocks until the user closes
                // it.
                oMsg.Display(true);
            }
            catch (Exception)
            {
                // Every exception type is caught here, so callers never learn of the failure. They
                // only see this message.
                Message.Msg("Outlook kann nicht zum Mailversand geöffnet werden. Bitte starten Sie Ihr Mailprogramm und kopieren Sie den Schlüssel in die Mail.\r\nSenden Sie die Mail dann an lizenz@vertrieb.example.");
            }
        }

        public static void SendEMail(string body, string subject, string to)
        {
            try
            {
                Microsoft.Office.Interop.Outlook.Application oApp = new Microsoft.Office.Interop.Outlook.Application();
                // This overload casts to the _MailItem interface, which exposes the members used
                // below.
                Microsoft.Office.Interop.Outlook._MailItem oMsg = (Microsoft.Office.Interop.Outlook._MailItem)oApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                oMsg.Subject = subject;
                oMsg.Body = body;
                oMsg.To = to;                
                oMsg.Importance = Microsoft.Office.Interop.Outlook.OlImportance.olImportanceNormal;
                oMsg.Display(true);
            }
            catch (Exception)
            {
                Message.Msg("Outlook kann nicht zum Mailversand geöffnet werden. Bitte starten Sie Ihr Mailprogramm und kopieren Sie den Schlüssel in die Mail.\r\nSenden Sie die Mail dann an lizenz@vertrieb.example.");
            }

        }

    }
}
