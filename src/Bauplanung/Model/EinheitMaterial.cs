/*
 * Unit entity with only a Bezeichnung, stored in table Einheit.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("Einheit")]
    public class EinheitMaterial : Melmelix.Model.ModelBase
    {
        public string Bezeichnung { get; set; }
    }
}
