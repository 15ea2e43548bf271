/*
 * Each row stores one day's working time as ticks, and the class also edits all such rows at once.
 * The weekday properties read and write through a cache loaded from its own DBContext, ordered by
 * ID, where positions 0 to 6 stand for Monday to Sunday. The first weekday access creates the
 * context, loads the cache and pads it to seven rows; SaveViewModelToDB then commits all edits.
 */
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Bauplanung.Model
{
  [Table("Tagesarbeitszeit")]
  public class Tagesarbeitszeit : ModelBase
  {
    /// <summary>
    /// Created on first load and kept for this instance, so cached rows and any padding rows stay
    /// tracked until saved.
    /// </summary>
    private DBContext Context;

    /// <summary>
    /// Null until the first weekday access; afterwards it holds at least seven rows.
    /// </summary>
    private List<Tagesarbeitszeit> TagesarbeitszeitenCache;

    public string Tag { get; set; }

    /// <summary>
    /// Persisted form of Arbeitszeit; e.g. 8 hours is 288,000,000,000 ticks.
    /// </summary>
    public long ArbeitszeitTicks { get; set; }

    [NotMapped]
    public TimeSpan Arbeitszeit
    {
      get
      {
        return TimeSpan.FromTicks(this.ArbeitszeitTicks);
      }
      set { this.ArbeitszeitTicks = value.Ticks; }
    }

    public TimeSpan ArbeitszeitFuerTag(DayOfWeek day)
    {
      // DayOfWeek counts from Sunday as 0, so this maps it onto the Monday-first cache positions.
      switch (day)
      {
        case DayOfWeek.Monday: return ArbeitszeitTagTS(0);
        case DayOfWeek.Tuesday: return ArbeitszeitTagTS(1);
        case DayOfWeek.Wednesday: return ArbeitszeitTagTS(2);
        case DayOfWeek.Thursday: return ArbeitszeitTagTS(3);
        case DayOfWeek.Friday: return ArbeitszeitTagTS(4);
        case DayOfWeek.Saturday: return ArbeitszeitTagTS(5);
        case DayOfWeek.Sunday: return ArbeitszeitTagTS(6);
        default: return new TimeSpan();
      }
    }

    /// <summary>
    /// True when datum lies in any range, both ends included and time of day compared too; an empty
    /// list gives false.
    /// </summary>
    private static bool IstArbeitsfrei(DateTime datum, List<Arbeitsfrei> arbeitsfreieTage)
    {
      foreach (var tag in arbeitsfreieTage)
      {
        if (tag.ErsterTag <= datum && tag.LetzterTag >= datum)
        {
          return true;
        }
      }
      return false;
    }

    ///////////////////////////////////////////////////////////
    /// Benutzerschnittstelle

    [NotMapped]
    public string Montag
    {
      get { return ArbeitszeitTag(0); }
      set { ArbeitszeitTag(0, value); }
    }

    [NotMapped]
    public string Dienstag
    {
      get { return ArbeitszeitTag(1); }
      set { ArbeitszeitTag(1, value); }
    }

    [NotMapped]
    public string Mittwoch
    {
      get { return ArbeitszeitTag(2); }
      set { ArbeitszeitTag(2, value); }
    }

    [NotMapped]
    public string Donnerstag
    {
      get { return ArbeitszeitTag(3); }
      set { ArbeitszeitTag(3, value); }
    }

    [NotMapped]
    public string Freitag
    {
      get { return ArbeitszeitTag(4); }
      set { ArbeitszeitTag(4, value); }
    }

    [NotMapped]
    public string Samstag
    {
      get { return ArbeitszeitTag(5); }
      set { ArbeitszeitTag(5, value); }
    }

    [NotMapped]
    public string Sonntag
    {
      get { return ArbeitszeitTag(6); }
      set { ArbeitszeitTag(6, value); }
    }


    private TimeSpan ArbeitszeitTagTS(int index)
    {
      if (TagesarbeitszeitenCache == null)
      {
        TagesarbeitszeitenCache = Arbeitszeiten();
        // Missing rows are added as new zero-time rows so positions 0 to 6 always exist; they are
        // written only on save. Rows past the seventh are never used.
        while (TagesarbeitszeitenCache.Count < 7)
        {
          Tagesarbeitszeit tagesarbeitszeit = new Tagesarbeitszeit();
          Context.Arbeitszeiten.Add(tagesarbeitszeit);
          TagesarbeitszeitenCache.Add(tagesarbeitszeit);
        }
      }
      return TagesarbeitszeitenCache[index].Arbeitszeit;
    }

    private string ArbeitszeitTag(int index)
    {
      // The hh part is the hours within a day, so 9.5 hours shows "09:30" but 25 hours shows
      // "01:00".
      return ArbeitszeitTagTS(index).ToString(@"hh\:mm");
    }

    private void ArbeitszeitTag(int index, string value)
    {
      // Same loading and padding as ArbeitszeitTagTS, so a write works before any read.
      if (TagesarbeitszeitenCache == null)
      {
        TagesarbeitszeitenCache = Arbeitszeiten();
        while (TagesarbeitszeitenCache.Count < 7)
        {
          Tagesarbeitszeit tagesarbeitszeit = new Tagesarbeitszeit();
          Context.Arbeitszeiten.Add(tagesarbeitszeit);
          TagesarbeitszeitenCache.Add(tagesarbeitszeit);
        }
      }
      // "8:30" parses as 8 h 30 min, while a bare "8" parses as 8 days.
      if (TimeSpan.TryParse(value, out var tagesArbeitszeit))
      {
        TagesarbeitszeitenCache[index].Arbeitszeit = tagesArbeitszeit;
      }
      else
      {
        // The stored value stays unchanged when the input cannot be parsed.
        Melmelix.Logic.Message.Msg("Der eingegebene Wert kann nicht in ein Dauer umgewandet werden. Beachten Sie das angegebene Format.");
      }
    }

    private List<Tagesarbeitszeit> Arbeitszeiten()
    {
      if (Context == null)
      {
        Context = new DBContext();
      }
      // Ordering by ID keeps each row on the same weekday position across loads.
      return Context.Arbeitszeiten.OrderBy(c => c.ID).ToList();
    }

    public void SaveViewModelToDB()
    {
      // Needs a prior weekday read or write, since only that creates Context.
      Context.SaveChanges();
    }

  }
}
