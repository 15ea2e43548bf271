/*
 * Customer entity with its own long ID, not based on ModelBase; name, address and mail fields are
 * required.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("Kunde")]
    public class Kunde
    {
        public long ID { get; set; }
        /// <summary>
        /// AllowEmptyStrings = false makes validation reject null, empty and whitespace-only
        /// values; Telefon is the only optional text.
        /// </summary>
        [Required(AllowEmptyStrings = false)]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string Name { get; set; }
        [Required(AllowEmptyStrings = false)]
        public string Strasse { get; set; }
        [Required(AllowEmptyStrings = false)]
        public string PLZ { get; set; }
        [Required(AllowEmptyStrings = false)]
        public string Ort { get; set; }
        [Required(AllowEmptyStrings = false)]
        public string Mail { get; set; }
        public string Telefon { get; set; }
    }
}
