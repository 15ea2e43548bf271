/*
 * Stores rows of table "TaetigkeitHT" with the same figures as an activity, plus the activity's ID
 * and a GueltigAb date, both indexed, so one activity can have several rows kept apart by date.
 * Material and code stay plain strings here and the unit is referenced directly.
 */
using System;
using Melmelix.Model;
using System.ComponentModel.DataAnnotations.Schema;


namespace Bauplanung.Model
{
  [Table("TaetigkeitHT")]
  public class TaetigkeitHT : ModelBase
  {

    /// <summary>
    /// Plain numeric column, not a navigation reference, so no foreign key to the activity is
    /// declared here.
    /// </summary>
    [Index]
    public long TaetigkeitID { get; set; }

    [Index]
    public DateTime GueltigAb { get; set; }

    public string Bezeichnung { get; set; }

    public int Prozentsatz { get; set; }

    [Index]
    public bool IstEigenleistung { get; set; }

    public string Material { get; set; }

    public string Kuerzel { get; set; }

    public decimal Menge { get; set; }
    public int Sortiernummer { get; set; }

    public int Geleistet { get; set; }

    public Double AufwandSoll { get; set; }

    public int TB_GeleistetVorher { get; set; }
    public Double TB_Gesamtsoll { get; set; }
    public Double TB_Restsoll { get; set; }
    public Double TB_ErbrachteStundenSoll { get; set; }
    public Double TB_ErbrachteStundenIst { get; set; }

    public long TB_Quelle { get; set; }

    public int Vorher_Geleistet { get; set; }
    public Double Vorher_TB_Gesamtsoll { get; set; }
    public Double Vorher_TB_Restsoll { get; set; }
    public Double Vorher_TB_ErbrachteStundenSoll { get; set; }
    public Double Vorher_TB_ErbrachteStundenIst { get; set; }


    /// <summary>
    /// Unit referenced on its own, since no material record is linked.
    /// </summary>
    public EinheitMaterial Einheit { get; set; }

    public Tagesbericht Tagesbericht { get; set; } //Reverse navigation

    public Projektobjekt Projektobjekt { get; set; }



  }
}
