/*
 * Type record of table "VorhaltegeraetTyp" with a name up to 100 characters, a code up to 8, a
 * decimal cost per unit, and references to a unit and a Gewerk.
 */
using Melmelix.Model;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
  [Table("VorhaltegeraetTyp")]
  public class VorhaltegeraetTyp : ModelBase
  {
    [MaxLength(100)]
    public string Bezeichnung { get; set; }

    [MaxLength(8)]
    public string Kuerzel { get; set; }

    public decimal Einheitskosten { get; set; }

    public EinheitVorhaltegeraet EinheitVorhaltegeraet { get; set; }

    public Gewerk Gewerk { get; set; }
  }
}
