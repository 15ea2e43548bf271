/*
 * Hosts the application's main window. At startup it prepares the database, sets German culture
 * and requires a login. It then hides menu buttons, first by user role and then by licence or demo
 * state, and opens the info page. Every content page appears inside the grid grdMain: the static
 * methods clear it and add one new view, so other views can navigate through the static Instanz
 * without holding a window reference. The button click handlers mostly delegate to those static
 * methods, and ShowWait shows a wait cursor and blocks input to grdMain around the slower diagram
 * loads.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bauplanung.Views 
{
  public partial class MainWindow : Window 
  {
    /// <summary>
    /// Set in the constructor after the database check and before login. Every static navigation
    /// method reaches grdMain through it. While it is null, those methods catch the resulting
    /// exception and show it as an error message; ShowWait has no try block.
    /// </summary>
    public static MainWindow Instanz = null;
    /// <summary>
    /// Configuration key under which the encrypted demo start date is stored as dd.MM.yyyy text.
    /// ShowSplashLizenz writes it on the first demo start and reads it on every start.
    /// </summary>
    public static string DemoBisKey = "HIDDEN_DBG";
    /// <summary>
    /// Configuration key for an optional encrypted demo length in days. When it is absent or does
    /// not parse, 30 days apply.
    /// </summary>
    public static string DemoDauerKey = "HIDDEN_DDK";
    public MainWindow() 
    {
      // Must run first so that grdMain and the named buttons exist before the role and licence
      // steps change their visibility.
      InitializeComponent();

      // Runs before Instanz is set and before login, so it may only use its own DBContext and no
      // static navigation.
      DoTestOnInitDB();

      Instanz = this;
      // The culture must be set before the language override below, which reads CurrentCulture.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
      System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("de-DE");
      // Makes every WPF element default to the de-DE language, so bound dates and numbers format
      // the German way. WPF allows this metadata override only once per type, so constructing a
      // second MainWindow in the same process would throw here.
      FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

      // Starts an asynchronous probe that the constructor does not await. The login dialog below
      // can therefore open before the probe reports a failure and closes the window.
      InitDBConnection();

      Login loginWin = new Login();

      // ShowDialog returns bool?, and only an explicit false closes the window. The return keeps
      // the role and licence steps from running.
      if (loginWin.ShowDialog() == false)
      {
        this.Close();
        return;
      }

      // Role hiding runs before the licence checks. ShowSplashLizenz only collapses further
      // buttons and never makes any visible again, so both restrictions add up.
      VisibilityByRole();

      ShowSplashLizenz();

      // Opens the info page as the start view. The null arguments do no harm because the handler
      // ignores them.
      btnAbout_Click(null, null);
    }

    /// <summary>
    /// Treats an empty Projektvorlagen table as a database that has never been filled and builds
    /// the base data once. It then applies the default configuration on every start.
    /// </summary>
    private void DoTestOnInitDB() 
    {
      using (Model.DBContext db = new Model.DBContext()) 
      {
        if (db.Projektvorlagen.Count() == 0) 
        {
          MessageBox.Show("Vor der ersten Verwendung muss die Datenbank aufgebaut werden. Dies wird nun einige Minuten in Anspruch nehmen", "Achtung", MessageBoxButton.OK);
          Logic.ExecuteSQL.GrunddatenAnlegen();
        }
        Melmelix.Model.Konfiguration.DefaultConfiguration(db);
      }
    }

    /// <summary>
    /// Guests lose five menu buttons, and Polier loses the same five plus btnProjekte. Any other
    /// role, and a null role, keep all buttons.
    /// </summary>
    private void VisibilityByRole() {
      if (AngemeldeterBenutzer.Rolle == null) return;
      switch (AngemeldeterBenutzer.Rolle) {
        case Model.BenutzerRolle.Gaeste: {
            btnUebersicht.Visibility = System.Windows.Visibility.Collapsed;
            btnEinstellungen.Visibility = System.Windows.Visibility.Collapsed;
            btnLizenzierung.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagen.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagenKostenrechnung.Visibility = System.Windows.Visibility.Collapsed;
            return;
          }
        case Model.BenutzerRolle.Polier:
          {
            btnUebersicht.Visibility = System.Windows.Visibility.Collapsed;
            btnEinstellungen.Visibility = System.Windows.Visibility.Collapsed;
            btnLizenzierung.Visibility = System.Windows.Visibility.Collapsed;
            btnProjekte.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagen.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagenKostenrechnung.Visibility = System.Windows.Visibility.Collapsed;
            return;
          }
      }
    }

    /// <summary>
    /// Empties both demo keys, blanks every user's password, and deletes all configuration rows
    /// whose key starts with HIDDEN. Both demo keys carry that prefix, so their just-emptied rows
    /// are deleted too. All error log and customer rows go as well, in a single SaveChanges.
    /// </summary>
    private void ResetDemoDataForRelease() 
    {
      Melmelix.Model.Konfiguration.SetDBSetting(DemoBisKey, "");
      Melmelix.Model.Konfiguration.SetDBSetting(DemoDauerKey, "");

      using (Model.DBContext db = new Model.DBContext()) 
      {
        foreach (Model.Benutzer user in db.Benutzer) 
        {
          user.PWD = "";
        }
        db.Konfiguration.RemoveRange(db.Konfiguration.Where(c => c.Schluessel.StartsWith("HIDDEN")));
        db.ErrorLog.RemoveRange(db.ErrorLog);
        db.Kunde.RemoveRange(db.Kunde);
        db.SaveChanges();
      }
    }

    /// <summary>
    /// Decides after login what the licence allows. With a licence it checks the end date; without
    /// one it runs a demo period counted from a stored start date. Blocked states collapse the work
    /// buttons and set Info.FunktionenGesperrt, while btnLizenzierung is never collapsed here, so
    /// licensing stays reachable. Any exception, such as a database or decryption failure, shows a
    /// message and closes the window.
    /// </summary>
    private void ShowSplashLizenz() 
    {
      try 
      {
        if (Bauplanung.Views.Verwaltung.RegisterPopup.LizenzExistiert) 
        {
          DateTime? lizenzGueltigBis = Bauplanung.Views.Verwaltung.RegisterPopup.LizenzValidTo;
          if (lizenzGueltigBis == null) 
          {
            // A licence exists but has no end date, so the work functions are locked.
            // btnUebersicht keeps whatever visibility the role gave it.
            Melmelix.Logic.Message.Msg("Es liegt ein Problem mit Ihren Lizenzinforamtionen vor. Bitte wenden Sie sich an den Hersteller. Fehleschlüssel: 001");
            btnEinstellungen.Visibility = System.Windows.Visibility.Collapsed;
            btnProjekte.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagen.Visibility = System.Windows.Visibility.Collapsed;
            btnTagesbericht.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagenKostenrechnung.Visibility = System.Windows.Visibility.Collapsed;
            Verwaltung.Info.FunktionenGesperrt = true;
            return;
          }
          else if (lizenzGueltigBis.Value < DateTime.Today) 
          {
            // The licence expired (its end date lies before today): show the dialog, then lock the
            // same buttons as in the missing-date case.
            Views.Verwaltung.LizenzGueltigWnd lblg = new Views.Verwaltung.LizenzGueltigWnd();
            lblg.ShowDialog();
            btnEinstellungen.Visibility = System.Windows.Visibility.Collapsed;
            btnProjekte.Visibility = System.Windows.Visibility.Collapsed;
            btnTagesbericht.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagen.Visibility = System.Windows.Visibility.Collapsed;
            btnVorlagenKostenrechnung.Visibility = System.Windows.Visibility.Collapsed;
            Verwaltung.Info.FunktionenGesperrt = true;
            return;
          }
          else if (lizenzGueltigBis.Value < DateTime.Today.AddDays(30)) 
          {
            // The end date lies within the next 30 days, for example 10 days ahead. Only a warning
            // dialog appears and nothing is locked.
            Views.Verwaltung.LizenzGueltigWnd lizw = new Views.Verwaltung.LizenzGueltigWnd();
            lizw.ShowDialog();
          }
        }
        else 
        {
          //keine lizenz vorhanden

          //1. gibt es schon eine demolizenz?
          if (string.IsNullOrEmpty(Melmelix.Model.Konfiguration.DBSetting(DemoBisKey, false))) 
          {
            //nein, dann neu anlegen
            Melmelix.Model.Konfiguration.SetDBSetting(DemoBisKey, Bauplanung.Logic.Cryo.EncryptStringAES(DateTime.Today.ToString("dd.MM.yyyy"), Logic.Cryo.Pepper));
          }
          
          //nun ist das demobis gesetzt
          string demoBisStr = Logic.Cryo.DecryptStringAES(Melmelix.Model.Konfiguration.DBSetting(DemoBisKey, false), Bauplanung.Logic.Cryo.Pepper);
          // Parses the decrypted dd.MM.yyyy text by position: characters 0–1 are the day, 3–4 the
          // month, and 6 onward the year. Text in another layout may throw and end in the outer
          // catch.
          DateTime demoBis = new DateTime(Convert.ToInt32(demoBisStr.Substring(6)), Convert.ToInt32(demoBisStr.Substring(3, 2)), Convert.ToInt32(demoBisStr.Substring(0, 2)));

          // The write above always stores today, so a start date later than today cannot come from
          // it. Such a date counts as a broken demo state, and the window closes.
          if (demoBis > DateTime.Today) 
          {
            Views.Verwaltung.LizenzGueltigWnd lizw = new Views.Verwaltung.LizenzGueltigWnd("Es liegt ein Problem mit Ihrem Demomodus vor. Bitte installieren Sie die Anwendung neu.");
            lizw.ShowDialog();
            // Close runs during construction, so the constructor carries on after this method
            // returns and still opens the info page. The same holds for the Close in the catch
            // below.
            this.Close();
            return;
          }

          //wie lange sind wir schon im Demo?

          //holte die Anzahl an Tagen      
          int demoDays = 30;
          // An absent or empty value keeps the default of 30. A decrypted value that is not an
          // integer is swallowed by the empty catch and also leaves 30.
          string demoDaysStr = Melmelix.Model.Konfiguration.DBSetting(DemoDauerKey, false);
          if (!string.IsNullOrEmpty(demoDaysStr)) 
          {
            string demoDaysDecryptStr = Logic.Cryo.DecryptStringAES(demoDaysStr, Bauplanung.Logic.Cryo.Pepper);
            try 
            {
              demoDays = Convert.ToInt32(demoDaysDecryptStr);
            }
            catch { }
          }

          // The demo is still running while start plus length lies after today. Example: the demo
          // started 10 days ago with 30 days, so the end lies 20 days ahead and the message shows
          // 20. On the 30th day after the start the two dates are equal, and the demo counts as
          // expired.
          if ((demoBis.AddDays(demoDays)) > DateTime.Today) 
          {
            Views.Verwaltung.LizenzGueltigWnd lizw = new Views.Verwaltung.LizenzGueltigWnd("Aktuell nutzen Sie die Software im Demomodus. Der Demomodus steht noch " + (demoBis.AddDays(demoDays) - DateTime.Today).TotalDays.ToString() + " Tage zur Verfügung.");
            lizw.ShowDialog();
            return;
          }
          
          // An expired demo locks more than an expired licence: btnUebersicht is collapsed as
          // well.
          Views.Verwaltung.LizenzGueltigWnd lii = new Views.Verwaltung.LizenzGueltigWnd("Der Demomodus ist abgelaufen. Sie können die Anwendung nur noch nutzen, um eine Lizenzierung durchzuführen");
          lii.ShowDialog();
          btnEinstellungen.Visibility = System.Windows.Visibility.Collapsed;
          btnProjekte.Visibility = System.Windows.Visibility.Collapsed;
          btnVorlagen.Visibility = System.Windows.Visibility.Collapsed;
          btnTagesbericht.Visibility = System.Windows.Visibility.Collapsed;
          btnVorlagenKostenrechnung.Visibility = System.Windows.Visibility.Collapsed;
          btnUebersicht.Visibility = System.Windows.Visibility.Collapsed;
          Verwaltung.Info.FunktionenGesperrt = true;
        }
      }
      catch (Exception ex1) 
      {
        Melmelix.Logic.Message.Msg("Bim Zugriff auf die Datenbank ist ein Fehler aufgetreten: ", ex1);
        Close();
      }
    }

    /// <summary>
    /// Checks that the database answers by looking up ErrorLog entry 1. The result is discarded;
    /// only an exception matters.
    /// </summary>
    private async void InitDBConnection() 
    {
      try 
      {
        using (Model.DBContext Context = new Model.DBContext()) 
        {
          await Context.ErrorLog.FindAsync(1);
        }
      }
      catch (Exception e) 
      {
        Melmelix.Logic.Message.Msg("Bim Zugriff auf die Datenbank ist ein Fehler aufgetreten: ", e);
        Close();
      }
    }

    /// <summary>
    /// Static, so it is shared with every view. Nothing in MainWindow assigns it; VisibilityByRole
    /// only reads its Rolle.
    /// </summary>
    public static Model.Benutzer AngemeldeterBenutzer { get; set; }

    /// <summary>
    /// Empties the content area without placing a new view.
    /// </summary>
    public static void Clear() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// Every Show, Edit, New and Suche method follows this pattern: clear grdMain first, then
    /// construct the view and add it. If the view's constructor throws, the error is shown and the
    /// content area stays empty.
    /// </summary>
    public static void Sollstundenabgleich(long projektID) {
      try {
        Instanz.grdMain.Children.Clear();
        Projekte.Sollstundenabgleich spr = new Projekte.Sollstundenabgleich(projektID);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex) {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void NewProjektvorlage() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projektvorlagen.BearbeiteProjektvorlage bp = new Projektvorlagen.BearbeiteProjektvorlage();
        Instanz.grdMain.Children.Add(bp);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void NewProjekt() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projekte.NeuesProjekt bp = new Projekte.NeuesProjekt();
        Instanz.grdMain.Children.Add(bp);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// This overload takes an adjustment id; the one below passes only the project id to
    /// Kapaanpassung.
    /// </summary>
    public static void EditKapaanpassung(long projektID, long anpassungID) 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projekte.Kapaanpassung spr = new Projekte.Kapaanpassung(projektID, anpassungID);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void EditKapaanpassung(long projektID) {
      try {
        Instanz.grdMain.Children.Clear();
        Projekte.Kapaanpassung spr = new Projekte.Kapaanpassung(projektID);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex) {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void EditProjekt(long projektID) {
      try {
        Instanz.grdMain.Children.Clear();
        Projekte.BearbeiteProjekt eprj = new Projekte.BearbeiteProjekt();
        // Loads the project into the view before the view is added to the grid.
        eprj.Show(projektID);
        Instanz.grdMain.Children.Add(eprj);
      }
      catch (Exception ex) {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void ShowLeistungsstand(long projektID) 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projekte.Leistungsstand spr = new Projekte.Leistungsstand(projektID);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void NeuerTagesbericht(long projektID, DateTime datum)
    {
      try
      {
        Instanz.grdMain.Children.Clear();
        Tagesberichte.BearbeiteTagesbericht spr = new Tagesberichte.BearbeiteTagesbericht(projektID, datum);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// The two overloads take either a project with a date range or a single report by id.
    /// </summary>
    public static void ShowTagesbericht(long projektID, DateTime datumVon, DateTime datumBis)
    {
      try
      {
        Instanz.grdMain.Children.Clear();
        Tagesberichte.AnsichtTagesbericht spr = new Tagesberichte.AnsichtTagesbericht(projektID, datumVon, datumBis);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void ShowTagesbericht(long berichtID)
    {
      try
      {
        Instanz.grdMain.Children.Clear();
        Tagesberichte.AnsichtTagesbericht spr = new Tagesberichte.AnsichtTagesbericht(berichtID);
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void SucheTagesbericht()
    {
      try
      {
        Instanz.grdMain.Children.Clear();
        Tagesberichte.SucheTagesbericht spr = new Tagesberichte.SucheTagesbericht();
        Instanz.grdMain.Children.Add(spr);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// Checks the four phases in the order Dach, Rohbau, Aussenausbau, Innenausbau and stops at the
    /// first failure. A phase is checked only when both its begin and its adjusted end are set. If
    /// Utils.AnzahlArbeitsstunden counts fewer than one working hour between them, a message
    /// appears and false is returned, so no diagram is built.
    /// </summary>
    private static bool ProjektOK(Model.Projekt projekt)
    {
      if (projekt.BeginnDach.HasValue)
      {
        if ((projekt.EndeDachAngepasst.HasValue) && Melmelix.Logic.Utils.AnzahlArbeitsstunden(projekt.BeginnDach, projekt.EndeDachAngepasst) < 1)
        {
          Melmelix.Logic.Message.Msg($"Die Vorarbeiten liegen in einer arbeitsfreien Zeit.{Environment.NewLine}Das Diagramm kann damit nicht berechnet und angezeigt werden.");
          return false;
        }
      }

      if (projekt.BeginnRohbau.HasValue)
      {
        if ((projekt.EndeRohbauAngepasst.HasValue) && Melmelix.Logic.Utils.AnzahlArbeitsstunden(projekt.BeginnRohbau, projekt.EndeRohbauAngepasst) < 1)
        {
          Melmelix.Logic.Message.Msg($"Der Rohbau liegt in einer arbeitsfreien Zeit.{Environment.NewLine}Das Diagramm kann damit nicht berechnet und angezeigt werden.");
          return false;
        }
      }

      if (projekt.BeginnAussenausbau.HasValue)
      {
        if ((projekt.EndeAussenausbauAngepasst.HasValue) && Melmelix.Logic.Utils.AnzahlArbeitsstunden(projekt.BeginnAussenausbau, projekt.EndeAussenausbauAngepasst) < 1)
        {
          Melmelix.Logic.Message.Msg($"Die Aussenarbeiten liegen in einer arbeitsfreien Zeit.{Environment.NewLine}Das Diagramm kann damit nicht berechnet und angezeigt werden.");
          return false;
        }
      }

      if (projekt.BeginnInnenausbau.HasValue)
      {
        if ((projekt.EndeInnenausbauAngepasst.HasValue) && Melmelix.Logic.Utils.AnzahlArbeitsstunden(projekt.BeginnInnenausbau, projekt.EndeInnenausbauAngepasst) < 1)
        {
          Melmelix.Logic.Message.Msg($"Die Innenarbeiten liegen in einer arbeitsfreien Zeit.{Environment.NewLine}Das Diagramm kann damit nicht berechnet und angezeigt werden.");
          return false;
        }
      }

      return true;
    }

    public static void ShowProjektdiagramm(Model.Projekt projekt) 
    {
      // Validation runs before the wait cursor is set, so a rejected project leaves the cursor
      // untouched.
      if (!ProjektOK(projekt))
      {
        return;
      }

      ShowWait(true);

      try
      {
        // The grid is cleared before the chart is built, so a planning failure leaves the content
        // area empty.
        Instanz.grdMain.Children.Clear();
        
        try
        {
          // EinplanungNichtMoeglichException from building or compressing the chart gets its own
          // message. Any other exception falls through to the outer catch.
          Projekte.GanttProjekt prb = new Projekte.GanttProjekt(projekt);
          prb.ShowCompressed();
          Instanz.grdMain.Children.Add(prb);
        }
        catch (Logic.EinplanungNichtMoeglichException)
        {
          Melmelix.Logic.Message.Msg("Bitte prüfen Sie die Projektparameter, da so eine Planung nicht korrekt durchgeführt werden kann.");
        }
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
      // Reached on every path after the check, including both catches, so input is always enabled
      // again.
      ShowWait(false);
    }

    public static void ShowProjektdiagramm(long projektID) 
    {
      ShowWait(true);
      try 
      {
        using (Model.DBContext Context = new Model.DBContext()) 
        {
          // The diagram is built inside the using block, so the context stays open while the
          // overload above works on the loaded project. That overload's own ShowWait(false)
          // already restores the cursor, and the final call below repeats it.
          ShowProjektdiagramm(Model.Projekt.DeepRead(Context, projektID));
        }
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
      ShowWait(false);
    }

    public static void ShowSKurve(Model.Projekt projekt) 
    {
      // Sets the shared static day width on every call, even when the check below rejects the
      // project.
      Logic.DiagramHelper.DAY_WIDTH = 21;
      if (!ProjektOK(projekt))
      {
        return;
      }

      ShowWait(true);
      try
      {
        Instanz.grdMain.Children.Clear();
        Projekte.VerlaufProjekt prb = new Projekte.VerlaufProjekt();
        prb.ShowPlan(projekt);
        Instanz.grdMain.Children.Add(prb);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
      ShowWait(false);
    }

    public static void ShowSKurve(long projektID)
    {
      ShowWait(true);
      try
      {
        using (Model.DBContext Context = new Model.DBContext())
        {
          ShowSKurve(Model.Projekt.DeepRead(Context, projektID));
        }
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
      ShowWait(false);
    }

    /// <summary>
    /// Opens an existing template by id, whereas NewProjektvorlage uses the parameterless
    /// constructor.
    /// </summary>
    public static void ShowProjektvorlage(long id) 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projektvorlagen.BearbeiteProjektvorlage bp = new Projektvorlagen.BearbeiteProjektvorlage(id);
        Instanz.grdMain.Children.Add(bp);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void ShowBearbeiteKostenvorlage()
    {
      try
      {
        Instanz.grdMain.Children.Clear();
        Kostenrechnungen.BearbeiteKostenvorlage bp = new Kostenrechnungen.BearbeiteKostenvorlage();
        Instanz.grdMain.Children.Add(bp);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void ShowBearbeiteKostenvorlage(long id)
    {
      try
      {
        Instanz.grdMain.Children.Clear();
        Kostenrechnungen.BearbeiteKostenvorlage bp = new Kostenrechnungen.BearbeiteKostenvorlage(id);
        Instanz.grdMain.Children.Add(bp);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void ShowKostenrechnung(long id) 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Kostenrechnungen.BearbeiteKostenrechnung bk = new Kostenrechnungen.BearbeiteKostenrechnung(id);
        Instanz.grdMain.Children.Add(bk);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// The two overloads differ only in what they pass to BearbeiteKostenrechnung: a single id, or
    /// a project id plus a template id.
    /// </summary>
    public static void ShowKostenrechnung(long projektID, long vorlageID) 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Kostenrechnungen.BearbeiteKostenrechnung bk = new Kostenrechnungen.BearbeiteKostenrechnung(projektID, vorlageID);
        Instanz.grdMain.Children.Add(bk);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// Goes through Instanz like the static methods; once the constructor has run, Instanz is this
    /// window.
    /// </summary>
    private void btnUebersicht_Click(object sender, RoutedEventArgs e) {
      try {
        Instanz.grdMain.Children.Clear();
        Projektueberblick.Ueberblick ub = new Projektueberblick.Ueberblick();
        Instanz.grdMain.Children.Add(ub);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void ShowSystem() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Verwaltung.Stammdaten vw = new Verwaltung.Stammdaten();
        Instanz.grdMain.Children.Add(vw);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    private void btnShowSystemkonfiguration_Click(object sender, RoutedEventArgs e) 
    {
      ShowSystem();
    }

    public static void SucheVorlage() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projektvorlagen.SucheProjektvorlagen spv = new Projektvorlagen.SucheProjektvorlagen();
        Instanz.grdMain.Children.Add(spv);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    public static void SucheVorlageKostenrechnung() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Kostenrechnungen.SucheKostenvorlage skv = new Kostenrechnungen.SucheKostenvorlage();
        Instanz.grdMain.Children.Add(skv);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    private void btnShowVorlagen_Click(object sender, RoutedEventArgs e) 
    {
      SucheVorlage();
    }

    public static void SucheProjekt() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Projekte.SucheProjekte sp = new Projekte.SucheProjekte();
        Instanz.grdMain.Children.Add(sp);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    private void btnProjekte_Click(object sender, RoutedEventArgs e) 
    {
      SucheProjekt();
    }

    public static void ShowInfo() 
    {
      try 
      {
        Instanz.grdMain.Children.Clear();
        Verwaltung.Info ih = new Verwaltung.Info();
        Instanz.grdMain.Children.Add(ih);
      }
      catch (Exception ex) 
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    private void btnAbout_Click(object sender, RoutedEventArgs e) 
    {
      ShowInfo();
    }

    public static void ShowLizenz() 
    {
        try 
        {
          Instanz.grdMain.Children.Clear();
          Verwaltung.RegisterPopup vw = new Verwaltung.RegisterPopup();
          Instanz.grdMain.Children.Add(vw);
        }
        catch (Exception ex) 
        {
          Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
        }
    }

    private void btnLizenzierung_Click(object sender, RoutedEventArgs e) 
    {
      ShowLizenz();
    }

    /// <summary>
    /// Does the same as SucheTagesbericht but uses this window's grdMain directly instead of going
    /// through Instanz.
    /// </summary>
    private void btnTagesbericht_Click(object sender, RoutedEventArgs e)
      {
      try
      {
        grdMain.Children.Clear();
        Tagesberichte.SucheTagesbericht sp = new Tagesberichte.SucheTagesbericht();
        grdMain.Children.Add(sp);
      }
      catch (Exception ex)
      {
        Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: ", ex);
      }
    }

    /// <summary>
    /// Only closes this window.
    /// </summary>
    private void btnLogout_Click(object sender, RoutedEventArgs e) 
    {
      Close();
    }

    private void btnShowVorlagenKostenrechnung_Click(object sender, RoutedEventArgs e) 
    {
        SucheVorlageKostenrechnung();
    }

    /// <summary>
    /// Not reference counted: one ShowWait(false) restores the normal cursor and input, however
    /// many ShowWait(true) calls came before. Turning off hit testing on grdMain blocks mouse input
    /// to the content area.
    /// </summary>
    public static void ShowWait(bool wait) 
    {
      if (wait) 
      {
        Mouse.OverrideCursor = Cursors.Wait;
        Instanz.grdMain.IsHitTestVisible = false;
        return;
      }
      Instanz.grdMain.IsHitTestVisible = true;
      Mouse.OverrideCursor = null;
    }
  }
}
