using System;
using System.Windows;

namespace Bauplanung
{
  /// <summary>
  /// Start: creates the main window, which runs the login and the licence checks in its
  /// constructor and closes itself when one of them ends the program.
  /// </summary>
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);
      // Until the main window is shown, closing the login and message windows must not end the
      // program.
      Views.MainWindow fenster = new Views.MainWindow();
      try
      {
        fenster.Show();
      }
      catch (InvalidOperationException)
      {
        // A window that closed itself in its constructor cannot be shown.
        Shutdown();
        return;
      }
      MainWindow = fenster;
      // Abmelden closes the main window and so ends the program.
      ShutdownMode = ShutdownMode.OnMainWindowClose;
    }
  }
}
