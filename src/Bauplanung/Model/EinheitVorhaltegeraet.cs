/*
 * Unit entity with only a Bezeichnung, stored in table EinheitVorhaltegeraet.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("EinheitVorhaltegeraet")]
    public class EinheitVorhaltegeraet : Melmelix.Model.ModelBase
    {
        public string Bezeichnung { get; set; }
    }
}
