/*
 * Entity for a work-free period given by its first and last day; GetAll loads every stored period
 * from the context into a list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Bauplanung.Model
{
    [Table("Arbeitsfrei")]
    public class Arbeitsfrei : Melmelix.Model.ModelBase
    {
        public DateTime ErsterTag { get; set; }
        public DateTime LetzterTag { get; set; }

        public static List<Arbeitsfrei> GetAll(DBContext context)
        {
            return context.Arbeitsfrei.ToList();
        }
    }
}
