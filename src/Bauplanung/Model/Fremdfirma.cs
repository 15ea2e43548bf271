/*
 * Fremdfirma entry of a Tagesbericht with name, worker count and Gewerk; the Gewerke list is
 * unmapped and not stored.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("Fremdfirmen")]
    public class Fremdfirma : Melmelix.Model.ModelBase
    {
        public string Name { get; set; }
        public int AnzahlArbeiter { get; set; }
        public Tagesbericht Tagesbericht { get; set; }
        public Gewerk Gewerk { get; set; }
        [NotMapped]
        public List<Gewerk> Gewerke { get; set; }
    }
}
