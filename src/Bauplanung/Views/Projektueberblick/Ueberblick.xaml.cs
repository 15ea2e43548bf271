/*
 * Builds a report for every project ending on or after a chosen reference date, comparing Auftrag,
 * Leistung, Kosten and AufBestand at that date with current values. Auswerten_Click resets two
 * caches and walks the projects by end date. For each project that has a Kostenrechnung, three
 * helpers fill one Projektzahlen row using the same DBContext. The finished DatenAlleProjekte
 * becomes the grid's DataContext and is kept in Displayed. Drucken_Click needs Displayed to turn
 * the totals and rows into a Word document.
 */
using Melmelix.Logic;
using Melmelix.Model;
using Bauplanung.Logic;
using Bauplanung.Model;
using Bauplanung.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bauplanung.Views.Projektueberblick
{
  public partial class Ueberblick : System.Windows.Controls.UserControl
  {
    #region local vars

    /// <summary>
    /// Stays null until a successful evaluation, and Drucken_Click refuses to print while it is
    /// null.
    /// </summary>
    private DatenAlleProjekte Displayed { get; set; }

    #endregion

    #region constructors

    public Ueberblick()
    {
      this.InitializeComponent();
      // The reference date defaults to January 1 of the current year.
      dtBezugsdatum.SelectedDate = new DateTime(DateTime.Now.Year, 1, 1);
      dtHeute.Text = DateTime.Today.ToShortDateString();
    }

    private void Auswerten_Click(object sender, RoutedEventArgs e)
    {
      // The pattern both rejects a missing selection and unwraps the date in one step.
      if (!(dtBezugsdatum.SelectedDate is DateTime Bezugsdatum))
      {
        Message.Msg("Bitte füllen Sie zuerst das Bezugsdatum.");
        return;
      }

      StandByDatum.ResetCache();
      StandByDatumFremdleistungen.ResetCache();
      var result = new DatenAlleProjekte()
      {
        Projektzahlen = new List<Projektzahlen>(),
        Bezugsdatum = Bezugsdatum.ToShortDateString()
      };
      using (var context = new DBContext())
      {
        // Projects whose Ende is null fail the comparison and are left out. ToList materializes
        // the list before the loop runs further queries on the same context.
        foreach (var projekt in context.Projekte.Where(c => c.Ende >= Bezugsdatum).OrderBy(c => c.Ende).ToList())
        {
          // A missing Beginn or Ende is shown as an empty string.
          var Auswertung = new Projektzahlen() { Bezeichnung = projekt.Bezeichnung, Beginn = projekt.Beginn is DateTime bt ? bt.ToShortDateString() : "", Ende = projekt.Ende is DateTime et ? et.ToShortDateString() : "" };
          // Only the first Kostenrechnung found for a project is evaluated. Without one, the row
          // keeps zeros and only gets a label suffix.
          var kostenrechnung = context.Kostenrechnungen.Where(c => c.Projekt.ID == projekt.ID).FirstOrDefault();
          if (kostenrechnung == null)
          {
            Auswertung.Bezeichnung += " (keine Kostenr.)";
          }
          else
          {
            GetBetragAuftrag(kostenrechnung.ID, projekt.ID, Bezugsdatum, Auswertung, context);
            GetAktualitaet(kostenrechnung.ID, projekt, Bezugsdatum, Auswertung, context);
            GetBetragLeistungUndKosten(kostenrechnung.ID, projekt.ID, Bezugsdatum, Auswertung, context);
          }
          result.Projektzahlen.Add(Auswertung);
        }
      }

      mainGrid.DataContext = result;
      Displayed = result;
    }

    /// <summary>
    /// Auftrag sums SollBetragSumme over all Gewerke that are not Nachtrag. AuftragStichtag grows
    /// only if the project began before the reference date. Example: a Gewerk of 100 has a dummy
    /// original of 80, a Nachtrag of 20 dated before the reference date and a Nachtrag of 30 dated
    /// after it. This gives Auftrag 100 and AuftragStichtag 80 + 20 = 100.
    /// </summary>
    private void GetBetragAuftrag(long kostenrechnungID, long projektID, DateTime stichtag, Projektzahlen auswertung, DBContext context)
    {
      // Loaded once with Gewerk and its RechenbasisGewerk, then filtered in memory for each Gewerk
      // below.
      var Gewerke = context.GewerkeInProjekten.Include(nameof(GewerkInProjekt.Gewerk)).Include(nameof(GewerkInProjekt.Gewerk) + "." + nameof(Gewerk.RechenbasisGewerk)).Where(c => c.Kostenrechnung.ID == kostenrechnungID).ToList();
      auswertung.Auftrag = 0;
      auswertung.AuftragStichtag = 0;

      foreach (var gewerk in Gewerke.Where(c => !c.IstNachtrag).OrderBy(c => c.LfdNr))
      {
        auswertung.Auftrag += gewerk.SollBetragSumme;
        // A null Beginn makes this comparison false, so AuftragStichtag stays 0 for that project.
        if (context.Projekte.Where(c => c.ID == projektID).FirstOrDefault().Beginn < stichtag)
        {
          var NachtraegeZumGewerk = Gewerke.Where(c => c.IstNachtrag && c.GewerkZuNachtrag.ID == gewerk.ID).ToList();
          if (NachtraegeZumGewerk != null && NachtraegeZumGewerk.Count() > 0)
          {
            // If no dummy exists, FirstOrDefault contributes 0.
            auswertung.AuftragStichtag += NachtraegeZumGewerk.Where(c => c.IstDummyFuerOriginal && c.GewerkZuNachtrag.ID == gewerk.ID).Select(c => c.SollBetragSumme).FirstOrDefault();
            auswertung.AuftragStichtag += NachtraegeZumGewerk.Where(c => !c.IstDummyFuerOriginal && c.Nachtragsdatum <= stichtag).Sum(c => c.SollBetragSumme);
          }
          else
          {
            auswertung.AuftragStichtag += gewerk.SollBetragSumme;
          }
        }
      }
    }

    private void GetAktualitaet(long kostenrechnungID, Projekt projekt, DateTime stichtag, Projektzahlen auswertung, DBContext context)
    {
      // Aktualität des Projekts = Datum des letzten vorhandenen Tagesberichts / Aktualisierung in IstZustand pro PO

      // Fall 1: erfassung_mit_tagesbericht = 1
      if (projekt.ErfassungMitTagesbericht)
      {
        // Dates are sorted ascending, so Last() is the newest report.
        var TBs = context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID).OrderBy(c => c.Datum).Select(c => c.Datum).ToList();
        if (TBs != null && TBs.Count() > 0)
        {
          auswertung.Aktualitaet = TBs.Last().ToShortDateString();
        }
        else
        {
          auswertung.Aktualitaet = "Noch kein TB erfasst";
        }
        return;
      }

      // Without daily reports, the latest GueltigAb across all Projektobjekte is used instead.
      var Projektobjekte = context.Projektobjekte.Where(c => c.Projekt.ID == projekt.ID).ToList();
      DateTime? Aktualitaet = null;

      foreach (var po in Projektobjekte)
      {
        // Only each object's newest history entry matters for the maximum.
        var neuesterStand = context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID).OrderByDescending(c => c.GueltigAb).FirstOrDefault();
        if (neuesterStand != null)
        {
          if (!Aktualitaet.HasValue)
          {
            Aktualitaet = neuesterStand.GueltigAb;
          }
          else if (neuesterStand.GueltigAb > Aktualitaet)
          {
            Aktualitaet = neuesterStand.GueltigAb;
          }
        }
      }
      if (!Aktualitaet.HasValue)
      {
        auswertung.Aktualitaet = "Noch keine Ist-Erfassung";
        return;
      }
      auswertung.Aktualitaet = Aktualitaet.Value.ToShortDateString();

    }

    /// <summary>
    /// The order matters: the current totals are read first, and RefreshFromDate then recalculates
    /// the same view model to the reference date. The same SummeIstkosten property therefore gives
    /// the current value before the refresh and the reference-date value after it. The int casts
    /// drop any fractional part.
    /// </summary>
    private void GetBetragLeistungUndKosten(long kostenrechnungID, long projektID, DateTime stichtag, Projektzahlen auswertung, DBContext context)
    {
      var VM = new KostenrechnungViewModel(kostenrechnungID);
      auswertung.Leistung = (int)VM.SummeLeistungAuftrag;
      auswertung.Kosten = (int)VM.SummeIstkosten;
      VM.RefreshFromDate(null, stichtag, true);
      auswertung.LeistungStichtag = VM.SummeLeistungAuftragStichtag(stichtag);
      auswertung.KostenStichtag = (int)VM.SummeIstkosten;
    }

    #endregion

    #region properties und helfer

    /// <summary>
    /// Every total is summed again each time it is read and formatted with "N0". Each Delta is the
    /// current value minus the reference-date value.
    /// </summary>
    public class DatenAlleProjekte
    {
      /// <summary>
      /// Evaluated at read time, so it shows the day of reading, not the day of evaluation.
      /// </summary>
      public string AuswertungAm { get => DateTime.Today.ToShortDateString(); }
      public string Bezugsdatum { get; set; }

      public string AuftragStichtag => Projektzahlen.Sum(c => c.AuftragStichtag).ToString("N0");
      public string AuftragHeute => Projektzahlen.Sum(c => c.Auftrag).ToString("N0");
      public string AuftragDelta => Projektzahlen.Sum(c => c.Auftrag - c.AuftragStichtag).ToString("N0");
      public string LeistungStichtag => Projektzahlen.Sum(c => c.LeistungStichtag).ToString("N0");
      public string LeistungHeute => Projektzahlen.Sum(c => c.Leistung).ToString("N0");
      public string LeistungDelta => Projektzahlen.Sum(c => c.Leistung - c.LeistungStichtag).ToString("N0");
      public string KostenStichtag => Projektzahlen.Sum(c => c.KostenStichtag).ToString("N0");
      public string KostenHeute => Projektzahlen.Sum(c => c.Kosten).ToString("N0");
      public string KostenDelta => Projektzahlen.Sum(c => c.Kosten - c.KostenStichtag).ToString("N0");
      public string AufBestandStichtag => Projektzahlen.Sum(c => c.AufBestandStichtag).ToString("N0");
      public string AufBestandHeute => Projektzahlen.Sum(c => c.AufBestand).ToString("N0");
      public string AufBestandDelta => Projektzahlen.Sum(c => c.AufBestand - c.AufBestandStichtag).ToString("N0");
      public List<Projektzahlen> Projektzahlen { get; set; }
    }

    /// <summary>
    /// One report row per project. Dates are preformatted strings and amounts are whole numbers.
    /// </summary>
    public class Projektzahlen
    {
      public string Bezeichnung { get; set; }
      public string Beginn { get; set; }
      public string Ende { get; set; }
      public string Aktualitaet { get; set; }
      public int Auftrag { get; set; }
      public int Leistung { get; set; }
      public int Kosten { get; set; }
      /// <summary>
      /// Derived value; the empty setter ignores any assignment. Example: Auftrag 500 and Leistung
      /// 320 give AufBestand 180.
      /// </summary>
      public int AufBestand { get => Auftrag - Leistung; set { } }
      public int AuftragStichtag { get; set; }
      public int LeistungStichtag { get; set; }
      public int KostenStichtag { get; set; }
      public int AufBestandStichtag { get => AuftragStichtag - LeistungStichtag; set { } }
    }

    #endregion

    public void Drucken_Click(object sender, RoutedEventArgs e)
    {
      if (Displayed == null)
      {
        Message.Msg("Führen Sie bitte zuerst eine Auswertung durch");
        return;
      }
      // Placeholder replacements are built from the displayed result object.
      var replacements = WordXDoc.Replacements(Displayed, new Dictionary<string, string>(), true);
      var PrintDaten = new List<List<string>>();
      foreach (var zeile in Displayed.Projektzahlen)
      {
        // Each row holds eight cells in a fixed order, with current values only; the
        // reference-date columns are not printed.
        var newLine = new List<string>() { zeile.Bezeichnung, zeile.Beginn, zeile.Ende, zeile.Aktualitaet, zeile.Auftrag.ToString("N0"), zeile.Leistung.ToString("N0"), zeile.Kosten.ToString("N0"), zeile.AufBestand.ToString("N0") };
        PrintDaten.Add(newLine);
      }
      // The file name combines today's date with DateTime.Now.ToFileTime(), so repeated prints on
      // the same day get different names.
      WordXDoc.Print(PrintDaten, replacements, Konfiguration.DBSetting(Konfiguration.VorlageUebersicht), Konfiguration.DBSetting(Konfiguration.Ausgabepfad), "Projektüberblick am " + DateTime.Today.ToShortDateString() + "_" + DateTime.Now.ToFileTime() + ".docx");
    }
  }
}
