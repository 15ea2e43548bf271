/*
 * Computes the same cutoff-date completion percentage as the general calculation, but counts only
 * activities whose IstEigenleistung flag is false. It keeps its own static cache, which is
 * independent of the other class's cache and must be reset separately. Each uncached call totals
 * the matching AufwandSoll first, then adds each activity's share times its latest Geleistet value
 * before the cutoff.
 */
using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Bauplanung.Logic
{
  internal class StandByDatumFremdleistungen
  {
    private static List<CacheItem> LocalCache = new List<CacheItem>();

    public static void ResetCache() => LocalCache = new List<CacheItem>();

    public static Decimal AbarbeitungOhneTagesbericht(
      DateTime stichtag,
      Gewerk gewerk,
      Projekt projekt)
    {
      // A hit needs identical project ID, Gewerk ID and cutoff value; nothing is ever removed
      // except by ResetCache.
      CacheItem cacheItem = LocalCache.Where(c => c.GewerkID == gewerk.ID && c.ProjektID == projekt.ID && c.Stichtag.Equals(stichtag)).FirstOrDefault();
      if (cacheItem != null)
        return cacheItem.Result;
      using (DBContext dbContext = new DBContext())
      {
        List<Projektobjekt> projektobjekte = dbContext.Projektobjekte.Where(c => c.Projekt.ID == projekt.ID).ToList();
        double aufwandGesamt = 0.0;
        foreach (Projektobjekt projektobjekt in projektobjekte)
        {
          // Activities without a Gewerk are skipped before their ID is compared, and flagged ones
          // are excluded from the total.
          foreach (Taetigkeit taetigkeit in dbContext.Taetigkeiten.Where(c => c.Projektobjekt.ID == projektobjekt.ID && c.Gewerk != null && c.Gewerk.ID == gewerk.ID && !c.IstEigenleistung))
          {
            aufwandGesamt += taetigkeit.AufwandSoll;
          }
        }
        // With no matching effort, 0 is cached and returned instead of dividing by zero in the
        // weighting loop.
        if (aufwandGesamt == 0.0)
        {
          LocalCache.Add(new CacheItem()
          {
            Result = 0m,
            GewerkID = gewerk.ID,
            ProjektID = projekt.ID,
            Stichtag = stichtag
          });
          return 0m;
        }
        double anteilErledigt = 0.0;
        foreach (Projektobjekt projektobjekt in projektobjekte)
        {
          foreach (Taetigkeit taetigkeit in dbContext.Taetigkeiten.Where(c => c.Projektobjekt.ID == projektobjekt.ID && c.Gewerk != null && c.Gewerk.ID == gewerk.ID && !c.IstEigenleistung))
          {
            double geleistet = 0.0;
            // The existence check avoids calling First on an empty sequence; of several entries
            // before the cutoff, only the one with the newest GueltigAb is used.
            if (dbContext.TaetigkeitHT.Where(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).Any())
            {
              TaetigkeitHT taetigkeitHt = dbContext.TaetigkeitHT.Where(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).OrderByDescending(c => c.GueltigAb).First();
              geleistet = taetigkeitHt.Geleistet;
              anteilErledigt += taetigkeitHt.AufwandSoll / aufwandGesamt * geleistet / 100.0;
            }
          }
        }
        // The fraction is scaled to percent and truncated toward zero, so 0.4567 is stored as 45.
        LocalCache.Add(new CacheItem()
        {
          Result = (decimal) (int) (anteilErledigt * 100.0),
          GewerkID = gewerk.ID,
          ProjektID = projekt.ID,
          Stichtag = stichtag
        });
        return (decimal) (int) (anteilErledigt * 100.0);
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
