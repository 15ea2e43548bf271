/*
 * Holds one activity row of table "Taetigkeit": stored planning and progress figures, references
 * to report, object, material and trade, and unmapped properties that a view binds to. Two
 * unmapped setters carry a change further: picking a material raises a change notice for its unit,
 * and picking a trade copies that trade's own-work flag and raises a notice for it. The remaining
 * unmapped flags are worked out from Geleistet and IstwerteEditierbar and decide which fields may
 * be edited.
 */
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;


namespace Bauplanung.Model
{
  [Table("Taetigkeit")]
  public class Taetigkeit: ModelBase, INotifyPropertyChanged
  {

    public string Bezeichnung { get; set; }

    public int Prozentsatz { get; set; }

    [Index]
    public bool IstEigenleistung { get; set; }

    [Obsolete("Ersetzt durch Referenz GewaehltesMaterial")]
    public string Material { get; set; }

    [Obsolete("Ersetzt durch Referenz GewaehltesMaterial")]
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

    public Tagesbericht Tagesbericht { get; set; } //Reverse navigation

    public Projektobjekt Projektobjekt { get; set; }

    public Material GewaehltesMaterial { get; set; }

    public Gewerk Gewerk { get; set; }

    [NotMapped]
    public Material GewaehltesMaterialZugriff
    {
      // Assigning through this property, rather than through GewaehltesMaterial, is what raises
      // the change notice for EinheitMaterial, so a bound unit display refreshes.
      get { return GewaehltesMaterial; }
      set
      {
        GewaehltesMaterial = value;          
        OnPropertyChanged(nameof(EinheitMaterial));
      }
    }

    [NotMapped]
    public string EinheitMaterial
    {
      get
      {
        // Yields null when either the material or its unit is missing.
        if (GewaehltesMaterial != null && GewaehltesMaterial.EinheitMaterial != null)
        { return GewaehltesMaterial.EinheitMaterial.Bezeichnung; }
        else return null;
      }
      // Assignments are ignored; the value always comes from the chosen material.
      set { }            
    }

    [NotMapped]
    public List<Material> Materialien { get; set; }

    [NotMapped]
    public bool IsReadOnly { get; set; }

    [NotMapped]
    public bool IstwerteEditierbar { get; set; }

    [NotMapped]
    public List<Gewerk> Gewerke { get; set; }


    [NotMapped]
    public bool GewerkErlaubt
    {
      // True only while Geleistet is exactly 0, e.g. Geleistet 3 gives false, so the trade can
      // only be changed before any progress is booked.
      get { if (Geleistet == 0) { return true; } else { return false; } }
      set { }
    }

    
    [NotMapped]
    public bool ELErlaubt
    {
      // Same rule as GewerkErlaubt: allowed only while Geleistet is 0.
      get { if (Geleistet == 0) { return true; } else { return false; } }
      set { }
    }

    [NotMapped]
    public Gewerk GewerkFromGUI
    {
      get { return Gewerk; }
      set
      {
        Gewerk = value;
        // A null trade leaves IstEigenleistung unchanged, but the notice below is still raised.
        if (Gewerk != null)
        {
          IstEigenleistung = Gewerk.IstEigenleistung;
        }
        OnPropertyChanged(nameof(IstEigenleistung));
      }
    }


    [NotMapped]
    public bool ErfassungStundenErlaubt
    {
      // True only when IstwerteEditierbar and IstEigenleistung are both true.
      get { if (IstwerteEditierbar == false) { return false; } else if (IstEigenleistung == true) { return true; } else { return false; } }
      set  {  }
    }


    [NotMapped]
    public bool ErfassungAbarbeitungErlaubt
    {
      // Simply mirrors IstwerteEditierbar.
      get { if (IstwerteEditierbar == false) { return false; } else { return true; } }
      set { }
    }






  }
}
