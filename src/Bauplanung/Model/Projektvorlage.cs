/*
 * Entity for templates that carries a name, a type and its list of Projektobjekt. DeepRead returns
 * a query with the type, the objects and each object's predecessors eagerly included. Search opens
 * its own context, filters by name and type, and returns a list sorted by name.
 */
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Bauplanung.Model
{
    [Table("Projektvorlage")]
    public class Projektvorlage : ModelBase
    {
        public string Bezeichnung { get; set; }
        public Projektvorlagetyp Typ { get; set; }

        public static DbQuery<Projektvorlage> DeepRead(DBContext context)
        {
            // The dotted Include path also loads the Vorgaenger list of every included
            // Projektobjekt.
            return context.Projektvorlagen
                .Include(nameof(Typ))
                .Include(nameof(Projektobjekte)).Include("Projektobjekte.Vorgaenger");
        }

        /// <summary>
        /// Gibt alle Projektvorlagen zurück
        /// </summary>
        /// <param name="bezeichnung"></param>
        /// <param name="typ"></param>
        /// <returns></returns>
        public static List<Projektvorlage> Search(string bezeichnung, Projektvorlagetyp typ)
        {
            using (var context = new DBContext())
            {
                var query = context.Projektvorlagen.Include(nameof(Typ)).AsQueryable();

                // The name filter is a case-insensitive substring match, and null or empty text
                // skips it.
                if (!string.IsNullOrEmpty(bezeichnung))
                    query = query.Where(c => c.Bezeichnung.ToLower().Contains(bezeichnung.ToLower()));
                // A null typ skips this filter, so templates of every type are returned.
                if (typ != null)
                    query = query.Where(c => c.Typ.ID == typ.ID);

                // Sorting runs in memory after the first ToList, while the context is still open.
                return query.ToList().OrderBy(c => c.Bezeichnung).ToList();
            }
        }

        public List<Projektobjekt> Projektobjekte { get; set; }
    }
}
