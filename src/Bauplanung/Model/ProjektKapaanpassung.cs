/*
 * Entity for the table ProjektKapaanpassungen that stores a capacity value for the date range
 * Beginn to Ende, linked to a Projekt and a Projektvorlagetyp.
 */
using Melmelix.Model;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace Bauplanung.Model
{
    [Table("ProjektKapaanpassungen")]
    public class ProjektKapaanpassung : ModelBase
    {
        public DateTime Beginn { get; set; }

        public DateTime Ende { get; set; }

        public double Kapazitaet { get; set; }

        public Projektvorlagetyp Typ { get; set; }
        public Projekt Projekt { get; set; }
    }
}
