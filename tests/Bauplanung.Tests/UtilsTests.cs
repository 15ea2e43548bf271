/*
 * Tests the Utils helpers: enumerating days, the copy extensions CloneDeep and CopyFlat, and the
 * hash string returned by GetMD5Hash.
 */
using System;
using System.Linq;
using Bauplanung.Model;
using Melmelix.Logic;
using Xunit;

namespace Bauplanung.Tests
{
  public class UtilsTests
  {
    [Fact]
    public void EachDayZaehltBeideEndenOhneUhrzeit()
    {
      // A start at 18:00 and an end at 06:00 still give three whole days, each at midnight,
      // because the times are dropped.
      var tage = Utils.EachDay(new DateTime(2026, 1, 30, 18, 0, 0), new DateTime(2026, 2, 1, 6, 0, 0)).ToList();

      Assert.Equal(new[] { new DateTime(2026, 1, 30), new DateTime(2026, 1, 31), new DateTime(2026, 2, 1) }, tage);
      // A start after the end gives no days at all.
      Assert.Empty(Utils.EachDay(new DateTime(2026, 2, 2), new DateTime(2026, 2, 1)));
    }

    [Fact]
    public void CloneDeepKopiertOhneIdUndTeiltVerweise()
    {
      var gewerk = new Gewerk { ID = 3, Bezeichnung = "Maurer" };
      var firma = new Fremdfirma { ID = 9, Name = "Bau GmbH", AnzahlArbeiter = 4, Gewerk = gewerk };

      var kopie = firma.CloneDeep();

      Assert.NotSame(firma, kopie);
      // The copy gets ID 0, while its value properties are carried over.
      Assert.Equal(0, kopie.ID);
      Assert.Equal("Bau GmbH", kopie.Name);
      Assert.Equal(4, kopie.AnzahlArbeiter);
      // The referenced Gewerk is the same instance, not a copy of it.
      Assert.Same(gewerk, kopie.Gewerk);
    }

    [Fact]
    public void CopyFlatKopiertNachNamenUndUebergehtFehlende()
    {
      var taetigkeit = new Taetigkeit { ID = 7, Bezeichnung = "Mauern", Menge = 2.5m, Geleistet = 40, AufwandSoll = 12 };

      var historie = taetigkeit.CopyFlat<Taetigkeit, TaetigkeitHT>();

      Assert.Equal(7, historie.ID);
      Assert.Equal("Mauern", historie.Bezeichnung);
      Assert.Equal(2.5m, historie.Menge);
      Assert.Equal(40, historie.Geleistet);
      Assert.Equal(12, historie.AufwandSoll);
      // TaetigkeitID gets no value from the source and stays at its default.
      Assert.Equal(0, historie.TaetigkeitID);
    }

    [Fact]
    public void GetMD5HashIstDieGespeicherteFormDerPasswoerter()
    {
      Assert.Equal("098F6BCD4621D373CADE4E832627B4F6", Utils.GetMD5Hash("test"));
      // The result is 32 uppercase hex digits, and even empty input gives a hash rather than an
      // empty string.
      Assert.Equal("D41D8CD98F00B204E9800998ECF8427E", Utils.GetMD5Hash(""));
    }
  }
}
