/*
 * User entity with login name, password field, active flag and an optional role, plus unmapped
 * helpers that let a form edit the role as text.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("Benutzer")]
    public class Benutzer : Melmelix.Model.ModelBase
    {
        public string Kennung { get; set; }
        public string Name { get; set; }
        public string Vorname { get; set; }
        public string PWD { get; set; }
        public bool Aktiv { get; set; }
        public BenutzerRolle? Rolle { get; set; }
        [NotMapped]
        public bool KennungEnabled { get { return ID == 0 ? true : false; } }
        [NotMapped]
        public List<string> Rollen { get { return new List<string>() { "Admin", "Polier", "Projektleiter", "Gaeste" }; } set { ;} }
        [NotMapped]
        public string RolleGUI
        {
            get
            {
                if (Rolle.HasValue) return Rolle.ToString();
                return "";
            }
            set
            {
                // Cleared first, so empty or unknown text leaves the user without a role; the
                // getter then returns an empty string.
                Rolle = null;
                switch (value)
                {
                    case "Polier":
                        Rolle = BenutzerRolle.Polier;
                        break;
                    case "Admin":
                        Rolle = BenutzerRolle.Admin;
                        break;
                    case "Projektleiter":
                        Rolle = BenutzerRolle.Projektleiter;
                        break;
                    case "Gaeste":
                        Rolle = BenutzerRolle.Gaeste;
                        break;
                    default:
                        return;

                }
            }
        }
    }
}
