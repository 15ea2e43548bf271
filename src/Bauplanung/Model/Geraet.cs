/*
 * Equipment line of a Tagesbericht: quantity, day counters, a VorhaltegeraetTyp and a Gewerk. The
 * unmapped VorhaltegeraetTypBeiErfassung setter keeps Gewerk in step with the chosen type, using
 * the list held in the unmapped Gewerke property.
 */
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Bauplanung.Model
{
    [Table("Geraet")]
    public class Geraet : ModelBase, INotifyPropertyChanged
    {

       /// <summary>
       /// These obsolete text fields are still mapped columns; the attribute only raises compiler
       /// warnings.
       /// </summary>
       [Obsolete("Neue Property VorhaltegeraetTyp")]
        public string Bezeichnung { get; set; }
        [Obsolete("Neue Property VorhaltegeraetTyp")]
        public string Art { get; set; }
        [Obsolete("Neue Property VorhaltegeraetTyp")]
        public string Einheit { get; set; }
        public int Menge { get; set; }
        public int SummeVorhaltetage { get; set; }
        public int Bisher { get; set; }
        public Tagesbericht Tagesbericht { get; set; }
        public int BisherLetzterBericht { get; set; }

        public VorhaltegeraetTyp VorhaltegeraetTyp { get; set; }
        public Gewerk Gewerk { get; set; }

        [NotMapped]
        public string VorhaltegeraetTypBezeichnung
        {
            get
            {
                // Empty text when no type is set, so display bindings never see null.
                if (VorhaltegeraetTyp != null) return VorhaltegeraetTyp.Bezeichnung;
                return "";
            }
        }

        [NotMapped]
        public VorhaltegeraetTyp VorhaltegeraetTypBeiErfassung
        {
            get
            { return VorhaltegeraetTyp; }
            set
            {
                VorhaltegeraetTyp = value;
                if (Gewerke != null && value.Gewerk != null)
                {
                    // Takes the matching instance from Gewerke by ID, not the type's own Gewerk
                    // object; no match gives null.
                    Gewerk = Gewerke.Where(c => c.ID == value.Gewerk.ID).FirstOrDefault();

                }
                else
                {
                    Gewerk = null;
                }
                // Both notifications let bound controls refresh Gewerk and the type after one
                // selection.
                this.OnPropertyChanged("Gewerk");
                this.OnPropertyChanged("VorhaltegeraetTyp");
            }
        }

        [NotMapped]
        public List<VorhaltegeraetTyp> VorhaltegeraetTypen { get; set; }
        [NotMapped]
        public List<Gewerk> Gewerke { get; set; }
    }
}
