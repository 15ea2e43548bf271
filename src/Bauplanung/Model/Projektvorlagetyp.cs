/*
 * Entity for template types with a name and a Typen value. Both All overloads load every row, one
 * with a caller's context and one with its own.
 */
using Melmelix.Model;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Bauplanung.Model
{
    [Table("Projektvorlagetyp")]
    public class Projektvorlagetyp : ModelBase
    {
        public string Bezeichnung { get; set; }
        public Typen Typ { get; set; }

        public enum Typen { Rohbau, AusbauAussen, AusbauInnen, Vorarbeiten, Projekt };

        public static List<Projektvorlagetyp> All(DBContext context)
        {
            return context.Projektvorlagetypen
                .ToList();
        }

        public static List<Typen> AllTypen
        {
            get
            {
                // Returns four values in this order and leaves out Typen.Projekt.
                return new List<Typen>() { Typen.Vorarbeiten, Typen.Rohbau, Typen.AusbauAussen, Typen.AusbauInnen };
            }
        }

        /// <summary>
        /// Opens and disposes its own DBContext, so the returned objects outlive the context that
        /// loaded them.
        /// </summary>
        public static List<Projektvorlagetyp> All()
        {
            using (var context = new DBContext())
            { return All(context); }
        }
    }
}
