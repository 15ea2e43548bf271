/*
 * Entity for one Gewerk within a Kostenrechnung, holding target and awarded amounts as whole
 * numbers, a running number and Nachtrag fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("GewerkInProjekt")]
    public class GewerkInProjekt : Melmelix.Model.ModelBase, INotifyPropertyChanged
    {
        public int SollBetragSumme { get; set; }
        public int SollBetragSummeNachDeckungsbeitrag { get; set; }
        public int Vergabebetrag { get; set; }
        public int LfdNr { get; set; }
        public bool IstNachtrag { get; set; }
        public bool IstDummyFuerOriginal { get; set; }
        public DateTime? Nachtragsdatum { get; set; }
        /// <summary>
        /// Self-reference; a row may point to another GewerkInProjekt of the same table.
        /// </summary>
        public GewerkInProjekt GewerkZuNachtrag { get; set; }

        public Kostenrechnung Kostenrechnung { get; set; }

        public Gewerk Gewerk { get; set; }
        /// <summary>
        /// Unmapped list, not stored with the row.
        /// </summary>
        [NotMapped]
        public List<Gewerk> Gewerke { get; set; }
    }
}
