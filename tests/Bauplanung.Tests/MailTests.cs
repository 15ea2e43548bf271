/*
 * Tests the mail text that Mail.SendEMail writes. Each call must leave exactly one new
 * Outlook-Mail_*.txt file in the temp folder. That file holds To, Subject and Importance lines,
 * one Attachment line per file, a blank line and then the body. GeoeffneteMail finds the file by
 * comparing the folder listing before and after the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melmelix.Logic;
using Xunit;

namespace Bauplanung.Tests
{
  public class MailTests
  {
    [Fact]
    public void LizenzanfrageOeffnetDieMailMitEmpfaengerBetreffUndSchluessel()
    {
      string body = $"Sehr geehrte Damen und Herren,{Environment.NewLine}Schlüssel zur Lizenzerstellung: {Environment.NewLine}SCHLUESSEL-AUS-DEM-TEST";

      string mail = GeoeffneteMail(() => Mail.SendEMail(body, "Anforderung neuer Lizenzschlüssel", "lizenz@vendor.example"));

      // The body passes through unchanged, line breaks included, after the blank line that ends
      // the headers.
      Assert.Equal(
        "To: lizenz@vendor.example" + Environment.NewLine
        + "Subject: Anforderung neuer Lizenzschlüssel" + Environment.NewLine
        + "Importance: olImportanceNormal" + Environment.NewLine
        + Environment.NewLine
        + body,
        mail);
    }

    [Fact]
    public void MailMitAnlagenFuehrtAlleDateienAuf()
    {
      string ordner = WordVorlage.Ordner();
      var anlagen = new List<string> { Path.Combine(ordner, "Tagesbericht.docx"), Path.Combine(ordner, "Leistungsstand.docx") };
      // The attachment files are written first, so the listed paths exist when the mail is built.
      anlagen.ForEach(a => File.WriteAllText(a, "Inhalt"));

      string mail = GeoeffneteMail(() => Mail.SendEMail(anlagen, "Anbei die Berichte.", "Berichte", "bauleitung@kunde.example"));

      // Attachment lines keep the order of the list and sit between Importance and the blank line.
      Assert.Equal(
        "To: bauleitung@kunde.example" + Environment.NewLine
        + "Subject: Berichte" + Environment.NewLine
        + "Importance: olImportanceNormal" + Environment.NewLine
        + "Attachment: " + anlagen[0] + Environment.NewLine
        + "Attachment: " + anlagen[1] + Environment.NewLine
        + Environment.NewLine
        + "Anbei die Berichte.",
        mail);
    }

    /// <summary>
    /// Runs the action and returns the one mail the Outlook stand-in wrote into the temp folder.
    /// </summary>
    private static string GeoeffneteMail(Action senden)
    {
      // Mail files already present are recorded first, so leftovers from earlier runs are not
      // taken for this one.
      var vorher = Directory.GetFiles(Path.GetTempPath(), "Outlook-Mail_*.txt").ToHashSet();

      senden();

      // Single throws if the call wrote no file or more than one, and that fails the test.
      string datei = Directory.GetFiles(Path.GetTempPath(), "Outlook-Mail_*.txt").Except(vorher).Single();
      string text = File.ReadAllText(datei);
      // The file is deleted after reading, so the temp folder does not fill up over repeated runs.
      File.Delete(datei);
      return text;
    }
  }
}
