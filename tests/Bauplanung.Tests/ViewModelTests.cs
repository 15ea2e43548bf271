/*
 * Checks that BearbeiteProjektvorlageVM.ToProjektvorlage writes a changed Nummer back into the
 * existing Projektobjekt and does not replace that object with a new one.
 */
using System.Collections.Generic;
using Bauplanung.Model;
using Bauplanung.ViewModel;
using Xunit;

namespace Bauplanung.Tests
{
  public class ViewModelTests
  {
    [Fact]
    public void GeaenderteNummerInDerVorlageBehaeltDasObjekt()
    {
      var objekt = new Projektobjekt { Nummer = 1, Bezeichnung = "Aushub", Vorgaenger = new List<Projektobjekt>(), Nachfolger = new List<Projektobjekt>() };
      var vorlage = new Projektvorlage { Projektobjekte = new List<Projektobjekt> { objekt } };
      // The row as FromProjektvorlage builds it, after the user has changed its Nummer.
      var vm = new BearbeiteProjektvorlageVM
      {
        Projektvorlage = vorlage,
        Projektobjekte = vorlage.Projektobjekte,
        ProjektobjekteVM = new List<ProjektobjektVM> { new ProjektobjektVM { Original = objekt, Nummer = 2, Bezeichnung = "Aushub" } }
      };

      // The call reports success for a template with one object that has no links to other
      // objects.
      Assert.True(vm.ToProjektvorlage(null));

      // The template still holds exactly one object, the same instance that the row's Original
      // points to, and it now has Nummer 2.
      Assert.Same(objekt, Assert.Single(vm.Projektvorlage.Projektobjekte));
      Assert.Equal(2, objekt.Nummer);
    }
  }
}
