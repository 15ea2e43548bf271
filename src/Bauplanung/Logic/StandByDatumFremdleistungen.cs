using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Bauplanung.Logic
{
  /// <summary>
  /// Same weighting as StandByDatum, restricted to activities not marked IstEigenleistung, with its
  /// own cache.
  /// </summary>
  internal class StandByDatumFremdleistungen
  {
    /// <summary>
    /// Separate from StandByDatum's cache; each needs its own ResetCache call.
    /// </summary>
    private static List<StandByDatumFremdleistungen.CacheItem> LocalCache = new List<StandByDatumFremdleistungen.CacheItem>();

    public static void ResetCache() => StandByDatumFremdleistungen.LocalCache = new List<StandByDatumFremdleistungen.CacheItem>();

    public static Decimal AbarbeitungOhneTagesbericht(
      DateTime stichtag,
      Gewerk gewerk,
      Projekt projekt)
    {
      // Exact DateTime match, so a different time of day on the same date misses the cache.
      StandByDatumFremdleistungen.CacheItem cacheItem = StandByDatumFremdleistungen.LocalCache.Where<StandByDatumFremdleistungen.CacheItem>((Func<StandByDatumFremdleistungen.CacheItem, bool>) (c => c.GewerkID == gewerk.ID && c.ProjektID == projekt.ID && c.Stichtag.Equals(stichtag))).FirstOrDefault<StandByDatumFremdleistungen.CacheItem>();
      if (cacheItem != null)
        return cacheItem.Result;
      using (DBContext dbContext = new DBContext())
      {
        List<Projektobjekt> list = dbContext.Projektobjekte.Where<Projektobjekt>(c => c.Projekt.ID == projekt.ID).ToList<Projektobjekt>();
        double num1 = 0.0;
        foreach (Projektobjekt projektobjekt in list)
        {
          // The total uses the same subcontract filter as the loop below, so shares of fully
          // logged work add up to 100.
          foreach (Taetigkeit taetigkeit in dbContext.Taetigkeiten.Where<Taetigkeit>(c => c.Projektobjekt.ID == projektobjekt.ID && c.Gewerk != null && c.Gewerk.ID == gewerk.ID && !c.IstEigenleistung))
          {
            num1 += taetigkeit.AufwandSoll;
          }
        }
        // Zero subcontracted planned effort yields zero and is cached, avoiding a division by
        // zero.
        if (num1 == 0.0)
        {
          StandByDatumFremdleistungen.LocalCache.Add(new StandByDatumFremdleistungen.CacheItem()
          {
            Result = new Decimal(),
            GewerkID = gewerk.ID,
            ProjektID = projekt.ID,
            Stichtag = stichtag
          });
          return new Decimal();
        }
        double num2 = 0.0;
        foreach (Projektobjekt projektobjekt in list)
        {
          foreach (Taetigkeit taetigkeit in dbContext.Taetigkeiten.Where<Taetigkeit>(c => c.Projektobjekt.ID == projektobjekt.ID && c.Gewerk != null && c.Gewerk.ID == gewerk.ID && !c.IstEigenleistung))
          {
            double num3 = 0.0;
            // Strictly before the cutoff; an entry on the cutoff itself is not counted.
            if (dbContext.TaetigkeitHT.Where<TaetigkeitHT>(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).Any<TaetigkeitHT>())
            {
              TaetigkeitHT taetigkeitHt = dbContext.TaetigkeitHT.Where<TaetigkeitHT>(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).OrderByDescending<TaetigkeitHT, DateTime>(c => c.GueltigAb).First<TaetigkeitHT>();
              num3 = taetigkeitHt.Geleistet;
              // Example: entry effort 30 of total 60, Geleistet 40 adds 30/60*40/100 = 0.2, later
              // 20 percent.
              num2 += taetigkeitHt.AufwandSoll / num1 * num3 / 100.0;
            }
          }
        }
        // Truncated to a whole percent; 0.199 gives 19.
        StandByDatumFremdleistungen.LocalCache.Add(new StandByDatumFremdleistungen.CacheItem()
        {
          Result = (Decimal) (int) (num2 * 100.0),
          GewerkID = gewerk.ID,
          ProjektID = projekt.ID,
          Stichtag = stichtag
        });
        return (Decimal) (int) (num2 * 100.0);
      }
    }

    private class CacheItem
    {
      public long ProjektID { get; set; }

      public long GewerkID { get; set; }

      public DateTime Stichtag { get; set; }

      public Decimal Result { get; set; }
    }
  }
}
