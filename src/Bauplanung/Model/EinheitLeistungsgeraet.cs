/*
 * Unit entity with only a Bezeichnung, stored in table EinheitLeistungsgeraet.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("EinheitLeistungsgeraet")]
    public class EinheitLeistungsgeraet : Melmelix.Model.ModelBase
    {
        public string Bezeichnung { get; set; }
    }
}
