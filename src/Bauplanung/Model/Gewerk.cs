/*
 * Gewerk entity with name, abbreviation, own-work flag and a RechenbasisGewerk.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("Gewerk")]
    public class Gewerk : Melmelix.Model.ModelBase
    {
        [MaxLength(100)]
        public string Bezeichnung { get; set; }
        [MaxLength(7)]
        public string Kuerzel { get; set; }
        public bool IstEigenleistung { get; set; }
        public RechenbasisGewerk RechenbasisGewerk { get; set; }
        /// <summary>
        /// Static fields are not mapped and serve as the two display texts for IstEigenleistung.
        /// </summary>
        public static string EIGENLEISTUNG = "Eigenleistung";
        public static string FREMDLEISTUNG = "Fremdleistung";
        [NotMapped]
        public string IstEigenleistungString
        {
            get
            {
                if (IstEigenleistung) return EIGENLEISTUNG;
                return FREMDLEISTUNG;
            }
            set 
            {
                // Exact, case-sensitive match only: any other text, such as "eigenleistung", sets
                // false.
                if (value.Equals(EIGENLEISTUNG)) IstEigenleistung = true;
                else IstEigenleistung = false;
            }
        }
    }
}
