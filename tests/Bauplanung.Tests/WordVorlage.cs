using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Bauplanung.Tests
{
  /// <summary>
  /// Builds Word templates as the reports use them and reads the printed documents back.
  /// </summary>
  internal static class WordVorlage
  {
    /// <summary>
    /// Writes a template: a header line, body paragraphs (each given as its runs, so a
    /// placeholder can be split the way Word splits it) and tables, each given by its column
    /// headers. Every table has a header row and an empty, right-aligned template row.
    /// </summary>
    public static void Erstelle(string datei, string kopfzeile, IEnumerable<string[]> absaetze, params string[][] tabellen)
    {
      using (var dokument = WordprocessingDocument.Create(datei, WordprocessingDocumentType.Document))
      {
        var hauptteil = dokument.AddMainDocumentPart();
        var kopfteil = hauptteil.AddNewPart<HeaderPart>();
        kopfteil.Header = new Header(new Paragraph(new Run(new Text(kopfzeile))));

        var body = new Body();
        foreach (var laeufe in absaetze)
        {
          // Word puts proofing marks between the runs of a split placeholder.
          body.Append(new Paragraph(laeufe.SelectMany(l => new OpenXmlElement[] { new Run(new Text(l)), new ProofError { Type = ProofingErrorValues.SpellStart } })));
        }
        foreach (var spalten in tabellen)
        {
          body.Append(
            new Table(
              new TableProperties(new TableWidth { Type = TableWidthUnitValues.Auto, Width = "0" }),
              new TableGrid(spalten.Select(s => new GridColumn { Width = "1500" })),
              new TableRow(spalten.Select(s => new TableCell(new Paragraph(new Run(new Text(s)))))),
              new TableRow(spalten.Select(s => new TableCell(new Paragraph(new ParagraphProperties(new Justification { Val = JustificationValues.Right })))))),
            new Paragraph());
        }
        body.Append(new SectionProperties(new HeaderReference { Type = HeaderFooterValues.Default, Id = hauptteil.GetIdOfPart(kopfteil) }));
        hauptteil.Document = new Document(body);
      }
    }

    public static string Kopfzeile(WordprocessingDocument dokument)
    {
      return dokument.MainDocumentPart.HeaderParts.Single().Header.InnerText;
    }

    public static List<Paragraph> Absaetze(WordprocessingDocument dokument)
    {
      return dokument.MainDocumentPart.Document.Body.Elements<Paragraph>().Where(p => p.InnerText != "").ToList();
    }

    /// <summary>
    /// The cell texts of a table, row by row, header row included.
    /// </summary>
    public static List<List<string>> Zeilen(WordprocessingDocument dokument, int tabelle)
    {
      return dokument.MainDocumentPart.Document.Body.Elements<Table>().ElementAt(tabelle)
        .Elements<TableRow>().Select(r => r.Elements<TableCell>().Select(c => c.InnerText).ToList()).ToList();
    }

    /// <summary>
    /// A fresh folder for the template and the printed document.
    /// </summary>
    public static string Ordner()
    {
      string ordner = Path.Combine(Path.GetTempPath(), "Bauplanung.Tests", Path.GetRandomFileName());
      Directory.CreateDirectory(ordner);
      return ordner;
    }
  }
}
