/*
 * Checks one case of GewerkMitKosten: when SollstundenFremdleistungenAusProjekt is 0,
 * AbarbeitungsgradStichtagFremdleistungen must return 0 for the given stichtag.
 */
using System;
using Bauplanung.Model;
using Bauplanung.ViewModel;
using Xunit;

namespace Bauplanung.Tests
{
  public class KostenTests
  {
    [Fact]
    public void FremdleistungZumStichtagOhneFremdSollstundenIstNull()
    {
      var gewerk = new Gewerk { Bezeichnung = "Elektro", RechenbasisGewerk = new RechenbasisGewerk { RechenbasisEnum = RechenbasisEnum.Standard } };
      var zeile = new GewerkMitKosten(new GewerkInProjekt { Gewerk = gewerk }, null, false, null)
      {
        // The own Soll hours are nonzero, so the 0 comes from the external hours alone and not
        // from an empty row.
        SollstundenAusProjekt = 120,
        SollstundenFremdleistungenAusProjekt = 0
      };

      Assert.Equal(0, zeile.AbarbeitungsgradStichtagFremdleistungen(new DateTime(2026, 6, 30)));
    }
  }
}
