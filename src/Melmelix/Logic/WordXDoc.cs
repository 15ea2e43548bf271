/*
 * Fills Word .docx templates through the Xceed DocX library. Placeholders written as <Key> are
 * replaced by dictionary values, table rows are appended from nested string lists, and the result
 * is saved under a new name. The saved file can then be opened with its associated program and
 * sent to a named printer. CheckPathes validates the names and creates the output folder before
 * any template is opened. Failures are reported through Message.Msg instead of being thrown, so
 * callers get no result value. Replacements builds the key dictionary from an object's properties,
 * and the picture helpers add images to a document that is already loaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Xceed.Document.NET;
using Xceed.Words.NET;


namespace Melmelix.Logic
{
    /// <summary>
    /// Quelle: https://xceed.com/serve/docx4jdocumentation/Word%20Processing%20for.NET/Samples/ReplacetextinWorddocuments/index.html#
    /// </summary>
    class WordXDoc
    {
        /// <summary>
        /// Ersetzt Felder in einem Dokument ueber ein Directory, welches Feldname <-> Ersetzungstext enthaelt. Achtung, die Feldnamen muessen in Trennzeichen eingebaut werden (default '<' und '>').
        /// Die Ersetzung liefert bei jedem Auftreten das gleiche Dokument als Ergebnis.
        /// </summary>
        public static void Print(Dictionary<string, string> fields, string sourceFile, string outputPath, string outputFile, bool showFile = true)
        {
            // A trailing backslash is appended before plain concatenation, so "C:\out" and
            // "a.docx" give "C:\out\a.docx". An empty outputPath stays empty and CheckPathes
            // rejects it.
            try
            {
                if (!string.IsNullOrEmpty(outputPath) && !outputPath.EndsWith("\\"))
                {
                    outputPath = outputPath + "\\";
                }

                if (!CheckPathes(sourceFile, outputPath, outputFile))
                {
                    return;
                }

                // This FileStream constructor opens the template for reading and writing, so a
                // read-only or locked template fails and ends in the catch below. The template
                // itself is not changed, because the result goes to SaveAs.
                using (FileStream fs = new FileStream(sourceFile, FileMode.Open))
                {
                    DocX document = DocX.Load(fs);


                    // loop durch den replace Wert Container
                    foreach (var item in fields)
                    {
                        // Each key is wrapped in angle brackets, so "Kunde.Name" replaces
                        // "<Kunde.Name>". The false argument turns off tracked changes.
                        document.ReplaceText("<" + item.Key + ">", item.Value, false, new RegexOptions());
                    }

                    document.SaveAs(outputPath + outputFile);
                }

                if (showFile)
                {
                    Show(outputPath + outputFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure, during load, replacement or save, ends in this message, and the
                // file is then neither shown nor saved.
                Message.Msg("Beim Druck ist ein Fehler aufgetreten." + System.Environment.NewLine + "Details: ", ex);
            }
        }

        /// <summary>
        /// Befuellung einer Tabelle. die erste Zeile dient als Vorlage. Fuer die Vorlage gelten die Formatierungen der ersten Zelle in der jeweiligen Spalte
        /// </summary>
        public static void Print(List<List<string>> replaceValuesList, Dictionary<string, string> fields, string sourceFile, string outputPath, string outputFile, int tableNr = 0, bool showFile = true, string printer = "")
        {
            // Wraps the single table's rows in a one-element list, so only the table at tableNr is
            // filled.
            Print(new List<List<List<string>>>()
            {
                replaceValuesList
            }, fields, sourceFile, outputPath, outputFile, tableNr, showFile, printer);
        }

        /// <summary>
        /// Befuellung mehrerer Tabellen. Die Tabellenvorlage wird aufsteigend ab der Tabelle an Stelle tableNr gelesen. 
        /// Die erste Zeile dient als Vorlage. Fuer die Vorlage gelten die Formatierungen vom ersten Feld in der jeweiligen Spalte.
        /// </summary>
        public static void Print(List<List<List<string>>> replaceValuesListMultipleTables, Dictionary<string, string> fields, string sourceFile, string outputPath, string outputFile, int tableNr = 0, bool showFile = true, string printer = "")
        {
            // Here CheckPathes runs outside the try, and the output path is built with
            // Path.Combine instead of appending a backslash.
            if (!CheckPathes(sourceFile, outputPath, outputFile))
            {
                return;
            }

            string outputFullpath = Path.Combine(outputPath, outputFile);
            try
            {
                using (FileStream fs = new FileStream(sourceFile, FileMode.Open))
                {
                    DocX document = DocX.Load(fs);

                    foreach (var item in fields)
                    {
                        document.ReplaceText("<" + item.Key + ">", item.Value, false, new RegexOptions());
                    }

                    // List t fills document.Tables[tableNr + t]. An index past the last table
                    // throws into the outer catch, and nothing is saved.
                    for (int t = 0; t < replaceValuesListMultipleTables.Count(); t++)
                    {
                        var replaceValuesList = replaceValuesListMultipleTables[t];
                        int currentTableNr = tableNr + t;

                        // Tabelle finden
                        var table = document.Tables[currentTableNr];
                        // Spaltenbreiten merken
                        List<double> columnWidths = new List<double>();
                        // Widths are read before any rows are inserted and restored after filling.
                        for (int i = 0; i < table.ColumnCount; i++)
                        {
                            columnWidths.Add(table.GetColumnWidth(i));
                        }

                        if (table != null)
                        {
                            // Filling starts at row 1, which is the template row. Its cells keep
                            // their text, and the new text is appended to it.
                            int nextRow = 1;

                            // loop durch den replace Wert Container
                            foreach (var row in replaceValuesList)
                            {
                                int col = 0;
                                foreach (var item in row)
                                {
                                    try
                                    {
                                        var text = "";
                                        if (item != null)
                                        {
                                            text = item.Replace("\r\n", "\n"); // wir verwenden LineFeed als Trenner und Befehl
                                        }
                                        // Each item goes into column col of the current row. A row
                                        // with more items than the table has columns throws here;
                                        // the error is reported for that cell and the loop
                                        // continues.
                                        var paragraph = table.Rows[nextRow].Cells[col]

                                            .Paragraphs
                                            .First()
                                            .Append(text);
                                        // Every filled cell takes its indentation, alignment and
                                        // style from the template row's cell in the same column.
                                        KopiereZellenformat(paragraph, table.Rows[1].Cells[col].Paragraphs.First());
                                    }
                                    catch (Exception e)
                                    {
                                        Message.Msg("Beim Befüllen der Word Vorlage trat ein Fehler auf." + System.Environment.NewLine + "Bitte versuchen Sie es erneut und wenn der Fehler weiter auftritt kontaktieren Sie den Hersteller.", e);
                                    }
                                    col++;
                                }

                                // After data row k, nextRow is k+1, and a row is inserted only
                                // while data rows remain. For 3 data rows, inserts happen after
                                // rows 1 and 2 but not after row 3. InsertRow adds at the table's
                                // end, so any template rows below row 1 are filled before the new
                                // ones.
                                nextRow++;
                                if (replaceValuesList.Count >= nextRow)
                                {
                                    table.InsertRow();
                                    // The new row gets the template row's height.
                                    table.Rows.Last().Height = table.Rows[1].Height;
                                }
                            }
                        }

                        // Spaltenbreiten setzen da sonst die Tabelle nicht mehr ordentlich formatiert ist -> Bearbietung die mit Tabelle arbeitet, muss die Spaltenbreiten gefixt in einem Array übergeben
                        for (int i = 0; i < table.ColumnCount; i++)
                        {
                            table.SetColumnWidth(i, columnWidths[i]);
                        }
                    }
                    // The document is saved once, after all tables are filled.
                    document.SaveAs(outputFullpath);
                }

                if (showFile)
                {
                    Show(Path.Combine(outputPath, outputFile));
                }

                // Printing happens after the optional show; SendToPrinter checks again that the
                // file exists.
                if (!string.IsNullOrEmpty(printer))
                {
                    SendToPrinter(outputFullpath, printer);
                }
            }
            catch (Exception ex)
            {
                Message.Msg("Der Zugriff auf die Dokumentvorlage ist nicht möglich: ", ex);
            }
        }

        /// <summary>
        /// Unlike Textreplacements.Replacements, the base class Object is not excluded, so a class
        /// deriving directly from Object gets the prefix "Object.". There is also no try/catch, so
        /// a duplicate key or an indexer property throws to the caller. Int32 and Decimal values
        /// use "N0": group separators and no decimals, so 1234567 becomes "1.234.567" under German
        /// culture and 12.6 becomes "13". A DateTime is written as a short date without time.
        /// </summary>
        public static Dictionary<string, string> Replacements(object obj, Dictionary<string, string> values, bool happyFormatting = false)
        {
            if(obj == null) return values;
            var properties = obj.GetType().GetProperties();
            string baseTypeName = obj.GetType().Name;
            if (obj.GetType().BaseType.Name != "ModelBase" && obj.GetType().BaseType.Name != "KundeBase") baseTypeName = obj.GetType().BaseType.Name;
            foreach (var prop in properties)
            {
                string name = prop.Name;
                string value = ToString(prop.GetValue(obj, null));
                switch (prop.PropertyType.Name)
                {
                    case "DateTime":
                        values.Add(baseTypeName + "." + name, ((DateTime)prop.GetValue(obj)).ToShortDateString());
                        break;
                    case "Int32":
                        values.Add(baseTypeName + "." + name, ((int)prop.GetValue(obj)).ToString("N0"));
                        break;
                    case "Decimal":
                        values.Add(baseTypeName + "." + name, ((decimal)prop.GetValue(obj)).ToString("N0"));
                        break;
                    default:
                        values.Add(baseTypeName + "." + name, value);
                        break;
                }
 
            }

            return values;
        }

        private static string ToString(object o)
        {
            if (o == null) return "";
            return o.ToString();
        }

        /// <summary>
        /// Kopiert wichtige Zell-/Absatzeinstellungen
        /// </summary>
        /// <param name="ziel">Zielzelle, deren Paragraph formatiert wird</param>
        /// <param name="quelle">Zelle, aus welcher die Einstellungen extrahiert werden</param>
        private static void KopiereZellenformat(Paragraph ziel, Paragraph quelle)
        {
            // Indentation values are rounded to quarter units. Alignment and style name are
            // copied, and the paragraph's lines are kept together on one page.
            ziel.IndentationHanging = RundenAufViertel(quelle.IndentationHanging);
            ziel.IndentationFirstLine = RundenAufViertel(quelle.IndentationFirstLine);
            ziel.IndentationBefore = RundenAufViertel(quelle.IndentationBefore);
            ziel.Alignment = quelle.Alignment;
            ziel.StyleName = quelle.StyleName;
            ziel.KeepLinesTogether(true);
        }

        /// <summary>
        /// Uses Math.Round's default round-half-to-even. For example, 1.3 gives 5.2, then 5, then
        /// 1.25; 0.625 gives 2.5, which rounds to 2, then 0.5.
        /// </summary>
        private static float RundenAufViertel(float value)
        {
            return ((float)Math.Round(value * 4, 0))/4f;
        }

        /// <summary>
        /// With UseShellExecute, the operating system opens the file with the program registered
        /// for its extension. The call does not wait for that program.
        /// </summary>
        private static void Show(string filename)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = filename;
            process.StartInfo.UseShellExecute = true;
            process.Start();
        }

        /// <summary>
        /// Returns false after a message when a name is empty, the template is missing or the
        /// output folder cannot be created; otherwise creates the output folder if it is absent.
        /// </summary>
        private static bool CheckPathes(string sourceFile, string outputPath, string outputFile)
        {
            // The empty-name checks come before File.Exists, so a missing name is reported without
            // touching the disk. CreateDirectory also creates any missing parent folders, and an
            // invalid path or denied access ends in the catch with false.
            try
            {
                if (string.IsNullOrEmpty(sourceFile))
                {
                    Message.Msg("Die Vorlage für das Schreiben wurde nicht gefunden:" + sourceFile);
                    return false;
                }

                if (string.IsNullOrEmpty(outputPath) || string.IsNullOrEmpty(outputFile))
                {
                    Message.Msg("Die Parameter zu Ausgabe sind nicht korrekt: " + outputPath + outputFile);
                    return false;
                }

                if (!File.Exists(sourceFile))
                {
                    Message.Msg("Die Vorlage für das Schreiben wurde nicht gefunden:" + sourceFile);
                    return false;
                }

                if (!Directory.Exists(outputPath))
                {
                    Directory.CreateDirectory(outputPath);
                }
            }
            catch (Exception ex)
            {
                Message.Msg("Bei der Prüfung der Druckverzeichnisse trat ein Fehler auf. Detail:" + System.Environment.NewLine + ex.ToString());
                return false;
            }
            return true;
        }

        // Helper function that inserts an image into a paragraph.
        public static void AddPicture(DocX document, String imagePath)
        {
            // Adds a 150 by 150 picture in a new paragraph at the end of the document, leaves 30
            // after that paragraph, and then saves the document.
            Image img = document.AddImage(imagePath);
            Picture pic = img.CreatePicture(150, 150);
            Paragraph paragraph = document.InsertParagraph("Here is a simple picture added from disk:");

            // Picture is an object that encapsulate an image, once it is inserted it can be manipulated
            // inside the document
            paragraph.AppendPicture(pic);
            // Set the spacing after this paragraph to 30 pixels.
            // 72 pixels = 29.997 mm = 1 inchs
            paragraph.SpacingAfter(30);

            document.Save();
        }

        // helper function that insert an image from a stream
        public static void AddPictureFromStream(DocX document, Stream imageStream)
        {
            // The stream is registered as "image/jpeg". Unlike AddPicture, this does not save the
            // document.
            Image img = document.AddImage(imageStream, "image/jpeg");
            Picture pictStream = img.CreatePicture(150, 150);
            Paragraph imgStreamParagraph = document.InsertParagraph("Here is the same picture added from a stream:");
            imgStreamParagraph.AppendPicture(pictStream);
        }

        /// <summary>
        /// Uses the file type's "PrintTo" shell verb, with the printer name in quotes as the
        /// argument, and runs hidden.
        /// </summary>
        public static void SendToPrinter(string file, string printername, int nrCopies = 1)
        {
            if (!File.Exists(file))
            {
                Message.Msg("Datei zum Drucken nicht gefunden. Details: " + file);
                return;
            }

            try
            {
                ProcessStartInfo fileToPrint = new ProcessStartInfo(file);


                fileToPrint.CreateNoWindow = true;
                fileToPrint.WindowStyle = ProcessWindowStyle.Hidden;
                fileToPrint.Verb = "PrintTo";
                fileToPrint.Arguments = "\"" + printername + "\"";

                // Each copy starts a separate process, and none is awaited. With nrCopies at 0 or
                // below, nothing is started, yet the log entry below is still written.
                for (int i = 0; i < nrCopies; i++)
                {
                    System.Diagnostics.Process.Start(fileToPrint);
                }
                Logging.Log("Datei '"+file+"' gedruckt.", LogLevel.Message, null);
            }
            catch (Exception ex)
            {
                Message.Msg("Kann Datei '" + file + "' nicht drucken.", ex);
            }
        }
    }
}
