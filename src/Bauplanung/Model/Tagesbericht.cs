/*
 * Holds the mapped entities for a daily site report (Tagesbericht) and the rows attached to it:
 * equipment entries (Leistungsgeraet), personnel entries (PersonalTagesbericht), and catalog types
 * with unit costs for equipment, material and personnel. Equipment and personnel rows point to
 * their report and to a Gewerk, and they carry unmapped lists of selectable types and Gewerke that
 * the caller fills. Setting LeistungsgeraetTypBeiErfassung takes the matching Gewerk from those
 * lists and raises change notifications. Tagesbericht reads its personnel rows through a DBContext
 * passed in, split by IstProduktiv, either for itself or for the latest earlier report of the same
 * project.
 */
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;

namespace Bauplanung.Model
{
    /// <summary>
    /// One equipment entry of a report, counted by Menge and tied to a catalog type and a Gewerk.
    /// </summary>
    [Table("Leistungsgeraet")]
    public class Leistungsgeraet : ModelBase, INotifyPropertyChanged
    {
        [Obsolete("Ersetzt durch LeistungsgeraetTyp")]
        public string Bezeichnung { get; set; }
        [Obsolete("Ersetzt durch LeistungsgeraetTyp")]
        public string Art { get; set; }
        [Obsolete("Ersetzt durch Menge")]
        public string Nutzung { get; set; }

        public int Menge { get; set; }
        public Tagesbericht Tagesbericht { get; set; }
        public LeistungsgeraetTyp LeistungsgeraetTyp { get; set; }
        public Gewerk Gewerk { get; set; }

        /// <summary>
        /// Returns an empty string rather than null when no type is set.
        /// </summary>
        [NotMapped]
        public string LeistungsgeraetTypBezeichnung
        {
            get
            {
                if (LeistungsgeraetTyp == null)
                {
                    return "";
                }
                return LeistungsgeraetTyp.Bezeichnung;
            }
        }
        /// <summary>
        /// Not stored, so the caller fills these lists. LeistungsgeraetTypBeiErfassung reads
        /// Gewerke, and if Gewerke is null it clears Gewerk.
        /// </summary>
        [NotMapped]
        public List<LeistungsgeraetTyp> LeistungsgeraetTypen { get; set; }
        [NotMapped]
        public List<Gewerk> Gewerke { get; set; }

        [NotMapped]
        public LeistungsgeraetTyp LeistungsgeraetTypBeiErfassung
        {
            get
            {
                return LeistungsgeraetTyp;
            }
            set
            {
                LeistungsgeraetTyp = value;
                // Gewerk is looked up by ID in Gewerke, so it refers to the list's own instance
                // rather than the type's object. For example, a type whose Gewerk has ID 3, with
                // Gewerke holding IDs 1 and 3, gives the list element with ID 3. If Gewerke has no
                // ID 3, FirstOrDefault yields null.
                if (Gewerke != null && value != null && value.Gewerk != null)
                    Gewerk = Gewerke.Where(c => c.ID == value.Gewerk.ID).FirstOrDefault();
                else Gewerk = null;
                // Both notifications are raised on every set, even when the value is unchanged.
                OnPropertyChanged("Gewerk");
                OnPropertyChanged("LeistungsgeraetTyp");
            }
        }
    }

    [Table("LeistungsgeraetTyp")]
    public class LeistungsgeraetTyp : ModelBase
    {
        [MaxLength(100)]
        public string Bezeichnung { get; set; }
        [MaxLength(8)]
        public string Kuerzel { get; set; }
        public decimal Einheitskosten { get; set; }

        public EinheitLeistungsgeraet EinheitLeistungsgeraet { get; set; }
        public Gewerk Gewerk { get; set; }
    }

    [Table("Material")]
    public class Material : ModelBase
    {
        [MaxLength(100)]
        public string Bezeichnung { get; set; }
        [MaxLength(8)]
        public string Kuerzel { get; set; }
        public decimal Einheitskosten { get; set; }

        public EinheitMaterial EinheitMaterial { get; set; }
    }

    [Table("PersonalTagesbericht")]
    public class PersonalTagesbericht : ModelBase
    {
        public bool IstProduktiv { get; set; }
        public string Name { get; set; }
        public double Arbeitszeit { get; set; }

        public PersonalTyp PersonalTyp { get; set; }
        public Tagesbericht Tagesbericht { get; set; }
        public Gewerk Gewerk { get; set; }

        /// <summary>
        /// Empty string when no PersonalTyp is set, matching LeistungsgeraetTypBezeichnung.
        /// </summary>
        [NotMapped]
        public string PersonalTypBezeichnung
        {
            get
            {
                if (PersonalTyp != null)
                {
                    return PersonalTyp.Bezeichnung;
                }
                return "";
            }
        }
        [NotMapped]
        public List<PersonalTyp> PersonalTypen { get; set; }
        [NotMapped]
        public List<Gewerk> Gewerke { get; set; }
    }

    [Table("PersonalTyp")]
    public class PersonalTyp : ModelBase
    {
        [MaxLength(100)]
        public string Bezeichnung { get; set; }
        [MaxLength(5)]
        public string Kuerzel { get; set; }
        public decimal Einheitskosten { get; set; }
    }

    [Table("Tagesbericht")]
    public class Tagesbericht : ModelBase
    {

        public DateTime Datum { get; set; }

        public string Bemerkung { get; set; }

        public string TemperaturFrueh { get; set; }
        public string TemperaturMittag { get; set; }
        public string TemperaturAbend { get; set; }

        public string WindFrueh { get; set; }
        public string WindMittag { get; set; }
        public string WindAbend { get; set; }

        public string NiederschlagFrueh { get; set; }
        public string NiederschlagMittag { get; set; }
        public string NiederschlagAbend { get; set; }

        public double AufwandProduktivSumme { get; set; }
        public double AufwandProduktivSummeSeitBeginn { get; set; }
        public double AufwandNichtProduktivSumme { get; set; }
        public double AufwandNichtProduktivSummeSeitBeginn { get; set; }

        public Projekt Projekt { get; set; }

        /// <summary>
        /// Runs a new query on each call and returns a fresh list.
        /// </summary>
        public List<PersonalTagesbericht> PersonalNichtProduktiv(DBContext context)
        {
            return context.PersonalTagesberichte.Where(c => c.Tagesbericht.ID == this.ID && c.IstProduktiv == false).ToList();
        }

        public List<PersonalTagesbericht> PersonalNichtProduktivLetzterBericht(DBContext context)
        {
            // Picks the report of the same project with the latest Datum strictly before this one.
            // With reports on the 3rd, 5th and 8th and this one on the 8th, it picks the 5th.
            // Reports sharing exactly this Datum are excluded, and this.Projekt must be set, since
            // its ID is read.
            var letzterTagesbericht = context.Tagesberichte.Where(c => c.Projekt.ID == this.Projekt.ID && c.Datum < this.Datum).OrderByDescending(c => c.Datum).FirstOrDefault();
            // With no earlier report, the caller gets an empty list, not null.
            if (letzterTagesbericht == null)
                return new List<PersonalTagesbericht>();

            return context.PersonalTagesberichte
                .Where(c => c.IstProduktiv == false && c.Tagesbericht.ID == letzterTagesbericht.ID)
                .ToList();
        }

        public List<PersonalTagesbericht> PersonalProduktiv(DBContext context)
        {
            return context.PersonalTagesberichte.Where(c => c.Tagesbericht.ID == this.ID && c.IstProduktiv == true).ToList();
        }

        public List<PersonalTagesbericht> PersonalProduktivLetzterBericht(DBContext context)
        {
            // Same lookup of the previous report as in PersonalNichtProduktivLetzterBericht. Only
            // the IstProduktiv filter below differs.
            var letzterTagesbericht = context.Tagesberichte.Where(c => c.Projekt.ID == this.Projekt.ID && c.Datum < this.Datum).OrderByDescending(c => c.Datum).FirstOrDefault();
            if (letzterTagesbericht == null)
                return new List<PersonalTagesbericht>();

            return context.PersonalTagesberichte
                .Where(c => c.IstProduktiv == true && c.Tagesbericht.ID == letzterTagesbericht.ID)
                .ToList();
        }
    }
}
