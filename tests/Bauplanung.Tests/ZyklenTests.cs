/*
 * Tests Zyklen.Zyklenfrei on small graphs of Projektobjekt items. Each test builds items with
 * Objekt, links them with Verbinde, passes an empty message by ref, then checks both the returned
 * flag and the message text.
 */
using System.Collections.Generic;
using Bauplanung.Logic;
using Bauplanung.Model;
using Xunit;

namespace Bauplanung.Tests
{
  public class ZyklenTests
  {
    /// <summary>
    /// Links the items as predecessor and successor, as ProjektVM.ToProjekt does.
    /// </summary>
    static void Verbinde(Projektobjekt vorgaenger, Projektobjekt nachfolger)
    {
      // Both lists are updated so the link can be followed from either end.
      nachfolger.Vorgaenger.Add(vorgaenger);
      vorgaenger.Nachfolger.Add(nachfolger);
    }

    /// <summary>
    /// The lists start empty so Verbinde can add to them right away.
    /// </summary>
    static Projektobjekt Objekt(long nummer) =>
      new Projektobjekt { Nummer = nummer, Vorgaenger = new List<Projektobjekt>(), Nachfolger = new List<Projektobjekt>() };

    [Fact]
    public void KetteOhneZyklusIstZyklenfrei()
    {
      var a = Objekt(1); var b = Objekt(2); var c = Objekt(3);
      // The extra edge from a to c gives c two predecessors, and this join of paths must not count
      // as a cycle.
      Verbinde(a, b); Verbinde(b, c); Verbinde(a, c);
      string meldung = "";

      Assert.True(Zyklen.Zyklenfrei(new List<Projektobjekt> { a, b, c }, ref meldung));
      Assert.Equal("", meldung);
    }

    [Fact]
    public void ZyklusHinterEinemStartobjektWirdGemeldet()
    {
      var a = Objekt(1); var b = Objekt(2); var c = Objekt(3);
      // Only a has no predecessor, and the loop between b and c is reached from it.
      Verbinde(a, b); Verbinde(b, c); Verbinde(c, b);
      string meldung = "";

      Assert.False(Zyklen.Zyklenfrei(new List<Projektobjekt> { a, b, c }, ref meldung));
      Assert.Equal("Zyklus entdeckt. Der Zyklus endet bei der Nummer 2", meldung);
    }

    [Fact]
    public void OhneStartobjektIstEsEinZyklus()
    {
      var a = Objekt(1); var b = Objekt(2);
      // Every item has a predecessor, so there is no start object.
      Verbinde(a, b); Verbinde(b, a);
      string meldung = "";

      Assert.False(Zyklen.Zyklenfrei(new List<Projektobjekt> { a, b }, ref meldung));
      Assert.Equal("Es konnten keine Objekte ohne Vorgänger gefunden werden.", meldung);
    }

    [Fact]
    public void VomStartNichtErreichterZyklusWirdGemeldet()
    {
      var a = Objekt(1); var b = Objekt(2); var c = Objekt(3);
      // a is a start object but linked to nothing, so the loop between b and c is reached from no
      // start, and the expected message uses different wording.
      Verbinde(b, c); Verbinde(c, b);
      string meldung = "";

      Assert.False(Zyklen.Zyklenfrei(new List<Projektobjekt> { a, b, c }, ref meldung));
      Assert.Equal("Zyklus entdeckt. Der Zyklus enthält die Nummer 2", meldung);
    }
  }
}
