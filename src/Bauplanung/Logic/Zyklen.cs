/*
 * Checks that the successor links between project objects contain no cycle, using a depth-first
 * search with three states stored on each object. The public method resets every state, starts the
 * search only from objects without predecessors, then treats any object still unvisited as part of
 * a cycle. The error text is written to fehlermeldung only when false is returned.
 */
using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bauplanung.Logic
{
  internal static class Zyklen
  {
    public static bool Zyklenfrei(
      List<Projektobjekt> projektobjekte,
      ref string fehlermeldung)
    {
      if (projektobjekte == null || projektobjekte.Count() == 0)
        return true;
      // With no object lacking predecessors, every object depends on another, so the list is
      // rejected without searching.
      List<Projektobjekt> startobjekte = projektobjekte.Where(c => c.Vorgaenger == null || c.Vorgaenger.Count() == 0).ToList();
      if (startobjekte.Count() == 0)
      {
        fehlermeldung = "Es konnten keine Objekte ohne Vorgänger gefunden werden.";
        return false;
      }
      // States are reset first because they live on the objects and keep values from earlier
      // checks.
      foreach (Projektobjekt projektobjekt in projektobjekte)
        projektobjekt.ZykleState = Projektobjekt.Zyklenstatus.NichtBegonnen;
      foreach (Projektobjekt cur in startobjekte)
      {
        if (!Zyklenfrei(cur, ref fehlermeldung))
          return false;
      }
      // Objects not reachable from any start object are never visited and are reported by number
      // as a cycle.
      foreach (Projektobjekt projektobjekt in projektobjekte)
      {
        if (projektobjekt.ZykleState == Projektobjekt.Zyklenstatus.NichtBegonnen)
        {
          fehlermeldung = "Zyklus entdeckt. Der Zyklus enthält die Nummer " + projektobjekt.Nummer.ToString();
          return false;
        }
      }
      return true;
    }

    private static bool Zyklenfrei(Projektobjekt cur, ref string fehlermeldung)
    {
      // Meeting an object still in progress means the search has come back along its own path,
      // which is a cycle.
      if (cur.ZykleState == Projektobjekt.Zyklenstatus.Berbeitung)
      {
        fehlermeldung = "Zyklus entdeckt. Der Zyklus endet bei der Nummer " + cur.Nummer.ToString();
        return false;
      }
      if (cur.ZykleState == Projektobjekt.Zyklenstatus.NichtBegonnen)
      {
        cur.ZykleState = Projektobjekt.Zyklenstatus.Berbeitung;
        if (cur.Nachfolger != null)
        {
          foreach (Projektobjekt nachfolger in cur.Nachfolger)
          {
            if (!Zyklenfrei(nachfolger, ref fehlermeldung))
              return false;
          }
        }
        // Marking it done lets shared successors be skipped later, so each object's successors are
        // searched only once.
        cur.ZykleState = Projektobjekt.Zyklenstatus.Erledigt;
      }
      return true;
    }
  }
}
