/*
 * Entity for the table ProjektobjektHT that stores dated copies of a subset of Projektobjekt
 * values, one row per ProjektobjektID and GueltigAb, optionally linked to a Tagesbericht.
 */
using Melmelix.Model;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static Bauplanung.Model.Projektvorlagetyp;

namespace Bauplanung.Model
{
    [Table("ProjektobjektHT")]
    public class ProjektobjektHT : ModelBase
    {
        /// <summary>
        /// This is a plain indexed ID column, not a navigation property, so reading a row does not
        /// load the Projektobjekt itself.
        /// </summary>
        [Index]
        public long ProjektobjektID { get; set; }

        /// <summary>
        /// Treffentag
        /// </summary>
        [Index]
        public DateTime GueltigAb { get; set; }
        #region von Projektobjekt
        public double AufwandSoll { get; set; }

        public double EigenSoll { get; set; }

        public double EigenSollRest { get; set; }

        /// <summary>
        /// These are nullable, matching the Projektobjekt columns of the same name.
        /// </summary>
        public DateTime? _Beginn { get; set; }

        public DateTime? _Ende { get; set; }

        public double Abarbeitungsgrad { get; set; }

        public double AufwandIst { get; set; }
        #endregion

        public Tagesbericht Tagesbericht { get; set; }
    }
}
