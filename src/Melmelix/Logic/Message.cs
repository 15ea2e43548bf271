/*
 * Shows a modal message box to the user and then writes the same text to the log through
 * Logging.Log. The overloads differ only in caption and content: free text, a caption chosen from
 * a LogLevel, free text with exception details, a caller-supplied caption, or one of the fixed
 * German texts looked up by MessageClass. That last kind can be followed by the entity validation
 * errors from an exception. The caption and message box may vary, but every overload writes its
 * log entry at LogLevel.Message.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Melmelix.Logic
{
    class Message
    {
        public enum MessageClass
        {
            LadenGenerell, SpeichernGenerell, SpeichernTransaktion, NichtGespeicherteAenderungen
        }

        /// <summary>
        /// Maps each MessageClass to its user-facing text. All four enum values have an entry, so
        /// indexing with any defined value finds a text.
        /// </summary>
        static Dictionary<MessageClass, string> Messagetext = new Dictionary<MessageClass, string>() 
        { 
            { MessageClass.LadenGenerell, "Beim Datenzugriff ist ein Fehler aufgetreten. Bitte versuchen Sie erneut zu Laden und melden Sie sich bei einem Administrator wenn das nicht funktioniert." },
            { MessageClass.SpeichernGenerell, "Beim Speichern ist ein Fehler aufgetreten. Bitte versuchen Sie erneut zu Speichern und melden Sie sich bei einem Administrator wenn das nicht funktioniert." },
            { MessageClass.SpeichernTransaktion, "Ein anderer Mitarbeiter hat zwischenzeitich eine Änderung an diesem Objekt gespeichert. Bitte laden Sie neu und speichern Sie dann Ihre Änderungen." }, 
            { MessageClass.NichtGespeicherteAenderungen, "Speichern oder verwerfen Sie zuerst Ihre Änderungen." } 
        };

        public static void Msg(string msg)
        {
            System.Windows.MessageBox.Show(msg, "Hinweis");
            Logging.Log(msg, LogLevel.Message, null);
        }

        /// <summary>
        /// Error and FatalError get the error caption and every other level gets "Hinweis". The
        /// level changes only the caption, not the log level.
        /// </summary>
        public static void Msg(string msg, LogLevel level)
        {
            string caption = "Hinweis";
            if (level == LogLevel.Error || level == LogLevel.FatalError)
            {
                caption = "Es ist ein Fehler aufgetreten";
            }
            System.Windows.MessageBox.Show(msg, caption);
            Logging.Log(msg, LogLevel.Message, null);
        }

        public static void Msg(string msg, Exception ex)
        {
            // The box shows msg, a blank line, "Details zum Fehler", then the exception message
            // and stack trace. Both ex and its StackTrace are dereferenced here.
            System.Windows.MessageBox.Show(msg + System.Environment.NewLine + System.Environment.NewLine + "Details zum Fehler" + System.Environment.NewLine + ex.Message + System.Environment.NewLine + ex.StackTrace.ToString(), "Es ist ein Fehler aufgetreten");
            // The log gets ex.ToString(), which also carries the exception type and inner
            // exceptions. A failure while logging is swallowed, so the box already shown is the
            // only effect.
            try
            {
                Logging.Log(msg + System.Environment.NewLine + ex.ToString(), LogLevel.Message, null);
            }
            catch { }
        }

        public static void Msg(string msg, string caption)
        {
            System.Windows.MessageBox.Show(msg, caption);
            Logging.Log(msg, LogLevel.Message, null);
        }

        public static void Msg(MessageClass msg, Exception ex)
        {
            var innerText = "";
            // Only for Entity Framework validation exceptions: the ErrorMessage of every
            // validation error of every entity is joined with no separator, so "A" and "B" give
            // "AB". Any other exception adds no text, and ex itself is not shown.
            if (ex is System.Data.Entity.Validation.DbEntityValidationException)
            {
                foreach (var entityValidationErrors in ((System.Data.Entity.Validation.DbEntityValidationException)ex).EntityValidationErrors)
                {
                    foreach (var validationError in entityValidationErrors.ValidationErrors)
                    {
                        innerText += validationError.ErrorMessage ;
                    }
                }
            }

            System.Windows.MessageBox.Show(Messagetext[msg] + System.Environment.NewLine + innerText, "Es ist ein Fehler aufgetreten");
            Logging.Log(Messagetext[msg] + System.Environment.NewLine + innerText, LogLevel.Message, null);
        }

        public static void Msg(MessageClass msg)
        {
            System.Windows.MessageBox.Show(Messagetext[msg], "Es ist ein Fehler aufgetreten");
            Logging.Log(Messagetext[msg], LogLevel.Message, null);
        }
    }
}
