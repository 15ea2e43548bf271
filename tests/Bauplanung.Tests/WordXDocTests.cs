/*
 * Each test builds a template with WordVorlage.Erstelle in a fresh temp folder and fills it
 * through WordXDoc.Print with row lists and a placeholder dictionary. It then reopens the output
 * read-only and compares the header text, the non-empty body paragraphs and the cell texts. The
 * dictionaries come from WordXDoc.Replacements, or from Textreplacements chained the way the
 * reports chain them. Together the tests cover placeholders split across runs, line breaks in
 * values, null cells, empty tables, the template staying unchanged, and a start index that leaves
 * earlier tables alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bauplanung.Model;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Melmelix.Logic;
using Xunit;

namespace Bauplanung.Tests
{
  public class WordXDocTests
  {
    [Fact]
    public void DruckErsetztFelderAuchUeberRunsHinwegFuelltDieTabelleUndLaesstDieVorlageUnveraendert()
    {
      // Each test gets its own folder, so templates and outputs never collide.
      string ordner = WordVorlage.Ordner();
      string vorlage = Path.Combine(ordner, "Vorlage.docx");
      string[] spalten = { "Name", "Typ", "Stunden" };
      // The first paragraph splits the date placeholder over two runs with proofing marks between
      // them, so Print must match text across runs.
      WordVorlage.Erstelle(vorlage, "Bericht <Tagesbericht.ID>",
        new[]
        {
          new[] { "Tagesbericht vom <Tagesbe", "richt.Datum>" },
          new[] { "Produktiv <Tagesbericht.AufwandProduktivSumme> h, Wind <Tagesbericht.WindFrueh>" },
        },
        spalten);
      // The template's bytes are kept to prove that Print writes only to the output file.
      byte[] vorlageVorher = File.ReadAllBytes(vorlage);

      // Datum carries a time of 07:30, but the expected text uses ToShortDateString, so only the
      // date may appear.
      var tagesbericht = new Tagesbericht { ID = 17, Datum = new DateTime(2026, 1, 12, 7, 30, 0), AufwandProduktivSumme = 23.5, WindFrueh = "still" };
      var personal = new List<PersonalTagesbericht>
      {
        new PersonalTagesbericht { Name = "Kaya", PersonalTyp = new PersonalTyp { Bezeichnung = "Maurer" }, Arbeitszeit = 8 },
        new PersonalTagesbericht { Name = "Wolf", PersonalTyp = new PersonalTyp { Bezeichnung = "Helfer" }, Arbeitszeit = 7.5 },
      };
      // Arbeitszeit is formatted in the current culture, and the same strings are expected back in
      // the cells.
      var zeilen = personal.Select(p => new List<string> { p.Name, p.PersonalTypBezeichnung, p.Arbeitszeit.ToString() }).ToList();

      // Replacements builds keys such as Tagesbericht.ID from the object's properties; showFile
      // false keeps the result from being opened.
      WordXDoc.Print(zeilen, WordXDoc.Replacements(tagesbericht, new Dictionary<string, string>()), vorlage, ordner, "Bericht.docx", showFile: false);

      Assert.Equal(vorlageVorher, File.ReadAllBytes(vorlage));
      using (var dokument = WordprocessingDocument.Open(Path.Combine(ordner, "Bericht.docx"), false))
      {
        // Placeholders in the header part are replaced as well.
        Assert.Equal("Bericht 17", WordVorlage.Kopfzeile(dokument));
        // Absaetze skips the empty paragraph that follows each table, so only the two text
        // paragraphs count.
        Assert.Equal(
          new[] { "Tagesbericht vom " + new DateTime(2026, 1, 12).ToShortDateString(), "Produktiv " + 23.5.ToString() + " h, Wind still" },
          WordVorlage.Absaetze(dokument).Select(p => p.InnerText));
        // The table ends up with exactly the header row plus one row per data row, so the empty
        // template row is used up rather than left behind.
        Assert.Equal(new[] { spalten.ToList() }.Concat(zeilen), WordVorlage.Zeilen(dokument, 0));

        // Added rows keep the format of the template row and the column widths of the grid.
        var zellen = dokument.MainDocumentPart.Document.Body.Descendants<TableRow>().Skip(1).SelectMany(r => r.Elements<TableCell>()).ToList();
        // The header row is skipped, leaving 2 data rows × 3 columns = 6 cells.
        Assert.Equal(6, zellen.Count);
        // Every filled cell keeps the right justification of the template row.
        Assert.All(zellen, z => Assert.Equal(JustificationValues.Right, z.GetFirstChild<Paragraph>().ParagraphProperties.Justification.Val.Value));
        // The grid width of 1500 twips must also reach each cell's own width.
        Assert.All(zellen, z => Assert.Equal("1500", z.TableCellProperties.TableCellWidth.Width.Value));
      }
    }

    [Fact]
    public void TagesberichtFuelltAlleTabellenUndDieFelderVonBerichtUndProjekt()
    {
      string ordner = WordVorlage.Ordner();
      string vorlage = Path.Combine(ordner, "Vorlage Auswertung im Zeitraum.docx");
      string[] personal = { "Name", "Typ", "Stunden" };
      string[] fremdfirmen = { "Firma", "Gewerk", "Arbeiter" };
      string[] leistungen = { "Bezeichnung", "EL", "Gestern", "Heute", "Gesamtsoll", "Restsoll", "Eigensoll", "Eigensoll Rest", "Stunden Soll", "Stunden Ist", "Effektivität", "Material", "Menge", "Einheit" };
      string[] geraete = { "Gerät", "Kürzel", "Menge", "Einheit", "Gewerk", "Bisher" };
      string[] leistungsgeraete = { "Gerät", "Menge", "Einheit", "Gewerk" };
      WordVorlage.Erstelle(vorlage, "<Projekt.Nummer> <Projekt.Bezeichnung>",
        new[]
        {
          new[] { "Tagesbericht vom <Tagesbericht.", "Datum>, Zeitraum <DatumVon> bis <DatumBis>" },
          new[] { "Wetter: <Tagesbericht.TemperaturFrueh>, <Tagesbericht.WindMittag>" },
          new[] { "Stunden <StundenGesamtP> (<StundenZeitraumP>), Effektivität <Effektivitaet>, gedruckt <Datum>" },
          new[] { "Bemerkung: <Tagesbericht.Bemerkung>" },
        },
        personal, personal, fremdfirmen, leistungen, geraete, leistungsgeraete);

      var projekt = new Projekt { ID = 4, Bezeichnung = "Schule Nord", Nummer = "2025-014" };
      // The \r\n in Bemerkung must turn into a Break element in the paragraph, not into literal
      // characters.
      var tagesbericht = new Tagesbericht { ID = 17, Datum = new DateTime(2026, 1, 12), TemperaturFrueh = "-2 °C", WindMittag = "böig", Bemerkung = "Mauerwerk EG fertig\r\nKran ab Montag", Projekt = projekt };
      // Built as AnsichtTagesbericht.DruckenReplacements builds them.
      var ersetzungen = new Dictionary<string, string>
      {
        ["Effektivitaet"] = Math.Round(1.0456, 2).ToString(),
        ["StundenGesamtNP"] = "40",
        ["StundenZeitraumNP"] = "16",
        ["StundenGesamtP"] = "310,5",
        ["StundenZeitraumP"] = "96",
        ["DatumVon"] = "05.01.2026",
        ["DatumBis"] = "12.01.2026",
      };
      // CommonReplacements adds general keys, among them Datum, which the expected text shows as
      // today's date.
      ersetzungen = Textreplacements.CommonReplacements(ersetzungen);
      // Each Replacements call extends the dictionary passed in; the Projekt call supplies the
      // header fields.
      ersetzungen = Textreplacements.Replacements(tagesbericht, ersetzungen);
      ersetzungen = Textreplacements.Replacements(tagesbericht.Projekt, ersetzungen);

      // The row lists follow the order of the template's tables: the third is empty, and the
      // fourth holds a line feed and a null cell.
      var tabellen = new List<List<List<string>>>
      {
        new List<List<string>> { new List<string> { "Meier", "Polier", "8" }, new List<string> { "Huber", "Bauleiter", "4" } },
        new List<List<string>> { new List<string> { "Kaya", "Maurer", "8" }, new List<string> { "Novak", "Maurer", "8" }, new List<string> { "Wolf", "Helfer", "7.5" } },
        new List<List<string>>(),
        new List<List<string>>
        {
          new List<string> { "Mauerwerk\r\nEG", "1.2", "40", "55", "300", "120", "250", "100", "180", "190", "0.95", "KS-Stein", "12", "m³" },
          new List<string> { "Decke EG", "1.3", "0", "10", "200", "190", "200", "190", "10", "12", "0.83", null, "", "" },
        },
        new List<List<string>> { new List<string> { "Turmdrehkran", "TDK", "1", "Stück", "MA", "14" } },
        new List<List<string>> { new List<string> { "Bagger 14 t", "1", "Tag", "ED" } },
      };

      // Filling starts at table index 0, so all six tables receive rows.
      WordXDoc.Print(tabellen, ersetzungen, vorlage, ordner, "Tagesbericht.docx", 0, false, "");

      using (var dokument = WordprocessingDocument.Open(Path.Combine(ordner, "Tagesbericht.docx"), false))
      {
        Assert.Equal("2025-014 Schule Nord", WordVorlage.Kopfzeile(dokument));
        var absaetze = WordVorlage.Absaetze(dokument);
        // The Break element carries no text, so InnerText joins the two lines of Bemerkung with
        // nothing between them.
        Assert.Equal(
          new[]
          {
            "Tagesbericht vom " + new DateTime(2026, 1, 12).ToShortDateString() + ", Zeitraum 05.01.2026 bis 12.01.2026",
            "Wetter: -2 °C, böig",
            "Stunden 310,5 (96), Effektivität " + 1.05.ToString() + ", gedruckt " + DateTime.Today.ToShortDateString(),
            "Bemerkung: Mauerwerk EG fertigKran ab Montag",
          },
          absaetze.Select(p => p.InnerText));
        // Exactly one break comes from the single \r\n.
        Assert.Single(absaetze[3].Descendants<Break>());

        string[][] koepfe = { personal, personal, fremdfirmen, leistungen, geraete, leistungsgeraete };
        for (int t = 0; t < koepfe.Length; t++)
        {
          // A table without rows keeps its empty template row.
          var erwartet = tabellen[t].Count == 0 ? new List<List<string>> { koepfe[t].Select(k => "").ToList() } : tabellen[t].Select(z => z.Select(w => (w ?? "").Replace("\r\n", "")).ToList()).ToList();
          Assert.Equal(new[] { koepfe[t].ToList() }.Concat(erwartet), WordVorlage.Zeilen(dokument, t));
        }
        // This is the first cell of the first data row of the fourth table, the one whose value
        // contained \r\n.
        var mauerwerk = dokument.MainDocumentPart.Document.Body.Elements<Table>().ElementAt(3).Elements<TableRow>().ElementAt(1).Elements<TableCell>().First();
        Assert.Single(mauerwerk.Descendants<Break>());
      }
    }

    [Fact]
    public void LeistungsstandFuelltDieTabellenAbDerZweitenUndLaesstDieErsteStehen()
    {
      string ordner = WordVorlage.Ordner();
      string vorlage = Path.Combine(ordner, "Vorlage Leistungsstand.docx");
      string[] projektdaten = { "Projekt", "Bauleitung" };
      string[] gewerke = { "Kürzel", "Gewerk", "Soll", "Abarbeitung", "Geleistet", "Ist", "Verhältnis" };
      string[] objekte = { "Bezeichnung", "EL", "Abarbeitung", "Aufwand Soll", "Restsoll", "Eigensoll", "Eigensoll Rest", "Eigensoll geleistet", "Effektivität", "Aufwand Ist" };
      // The creation date is assembled from three separate placeholders, compared below against
      // dd.MM.yyyy.
      WordVorlage.Erstelle(vorlage, "Leistungsstand <Projekt.Bezeichnung>",
        new[] { new[] { "Stand <DatumAuswertung>, erstellt <DatumTag>.<DatumMonat>.<DatumJahr>" } },
        projektdaten, gewerke, objekte);

      // Built as Leistungsstand.DruckenReplacements builds them.
      var ersetzungen = Textreplacements.CommonReplacements(new Dictionary<string, string>());
      // Added after CommonReplacements, so the report-specific date joins the general keys.
      ersetzungen.Add("DatumAuswertung", new DateTime(2026, 1, 31).ToShortDateString());
      ersetzungen = Textreplacements.Replacements(new Projekt { Bezeichnung = "Schule Nord" }, ersetzungen);
      // The values are formatted in the current culture as the report would format them; "n.a."
      // stands where there is no Soll.
      var daten2 = new List<List<string>>
      {
        new List<string> { "MA", "Maurer", 250m.ToString("N1"), 48m.ToString("N1") + "%", 120m.ToString("N1"), 130m.ToString("N1"), 0.92m.ToString("N2") },
        new List<string> { "ZI", "Zimmerer", 0m.ToString("N1"), "n.a.", 0m.ToString("N1"), 6m.ToString("N1"), 0m.ToString("N2") },
      };
      var daten = new List<List<string>>
      {
        new List<string> { "Mauerwerk EG", "1.2", "48", "250.0", "130.0", "200", "104", "96", "0.92", "130" },
      };

      // Start index 1 sends the first list to the second table and the second list to the third.
      WordXDoc.Print(new List<List<List<string>>> { daten2, daten }, ersetzungen, vorlage, ordner, "Leistungsstand.docx", 1, false, "");

      using (var dokument = WordprocessingDocument.Open(Path.Combine(ordner, "Leistungsstand.docx"), false))
      {
        Assert.Equal("Leistungsstand Schule Nord", WordVorlage.Kopfzeile(dokument));
        Assert.Equal(
          "Stand " + new DateTime(2026, 1, 31).ToShortDateString() + ", erstellt " + DateTime.Today.ToString("dd.MM.yyyy"),
          WordVorlage.Absaetze(dokument).Single().InnerText);
        // The first table is left untouched, still holding its empty two-cell template row.
        Assert.Equal(new[] { projektdaten.ToList(), new List<string> { "", "" } }, WordVorlage.Zeilen(dokument, 0));
        Assert.Equal(new[] { gewerke.ToList() }.Concat(daten2), WordVorlage.Zeilen(dokument, 1));
        // The last list fills the third table, directly below its header.
        Assert.Equal(new[] { objekte.ToList() }.Concat(daten), WordVorlage.Zeilen(dokument, 2));
      }
    }
  }
}
