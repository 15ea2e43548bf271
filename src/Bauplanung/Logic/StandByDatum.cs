/*
 * Computes, for one project and Gewerk, the whole percentage of planned effort completed as of a
 * cutoff date, read from history records rather than daily reports. Results are memoised in a
 * static list keyed by project ID, Gewerk ID and cutoff. Each uncached call opens its own
 * DBContext and makes two passes: it first sums AufwandSoll over the project's activities for the
 * Gewerk, then weights each activity's latest progress by its share of that sum.
 */
using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Bauplanung.Logic
{
  internal class StandByDatum
  {
    private static List<CacheItem> LocalCache = new List<CacheItem>();

    /// <summary>
    /// Cached results persist across calls until this replaces the list, so it must be called after
    /// the underlying data changes or stale percentages are returned.
    /// </summary>
    public static void ResetCache() => LocalCache = new List<CacheItem>();

    public static Decimal AbarbeitungOhneTagesbericht(
      DateTime stichtag,
      Gewerk gewerk,
      Projekt projekt)
    {
      // The cutoff must match exactly, time of day included, so the same date with another time is
      // computed and cached separately.
      CacheItem cacheItem = LocalCache.Where(c => c.GewerkID == gewerk.ID && c.ProjektID == projekt.ID && c.Stichtag.Equals(stichtag)).FirstOrDefault();
      if (cacheItem != null)
        return cacheItem.Result;
      using (DBContext dbContext = new DBContext())
      {
        List<Projektobjekt> projektobjekte = dbContext.Projektobjekte.Where(c => c.Projekt.ID == projekt.ID).ToList();
        double aufwandGesamt = 0.0;
        foreach (Projektobjekt projektobjekt in projektobjekte)
        {
          foreach (Taetigkeit taetigkeit in dbContext.Taetigkeiten.Where(c => c.Projektobjekt.ID == projektobjekt.ID && c.Gewerk != null && c.Gewerk.ID == gewerk.ID))
          {
            aufwandGesamt += taetigkeit.AufwandSoll;
          }
        }
        // A zero total would make the share calculation below divide by zero; it is cached as 0
        // like any other result.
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
          foreach (Taetigkeit taetigkeit in dbContext.Taetigkeiten.Where(c => c.Projektobjekt.ID == projektobjekt.ID && c.Gewerk != null && c.Gewerk.ID == gewerk.ID))
          {
            double geleistet = 0.0;
            // Only entries valid strictly before the cutoff count; an activity without one adds
            // nothing, i.e. counts as 0 % done.
            if (dbContext.TaetigkeitHT.Where(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).Any())
            {
              TaetigkeitHT taetigkeitHt = dbContext.TaetigkeitHT.Where(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).OrderByDescending(c => c.GueltigAb).First();
              geleistet = taetigkeitHt.Geleistet;
              anteilErledigt += taetigkeitHt.AufwandSoll / aufwandGesamt * geleistet / 100.0;
            }
          }
        }
        // Example: total 100, latest entries with AufwandSoll 30 and 70 and Geleistet 50 and 100
        // give 0.15 + 0.70 = 0.85, stored as 85; the int cast truncates, so 84.9 becomes 84.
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
