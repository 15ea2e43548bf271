/*
 * Cost calculation entity tied to a Projekt, with order sums, target Deckungsbeitrag percentage
 * and three Mittellohn values; MittellohnRepGUI edits MittellohnRep as text.
 */
using Melmelix.Model;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Bauplanung.Model
{
    [Table("Kostenrechnung")]
    public class Kostenrechnung : ModelBase
    {
        public int SummeAuftrag { get; set; }
        public int SummeAuftragNachDB { get; set; }
        public int SollDeckungsbeitragProzent { get; set; }
        public string BezeichnungVorlage { get; set; }
        public bool IstVorglage { get; set; }
        public decimal MittellohnSoll { get; set; }
        public decimal MittellohnIst { get; set; }
        public decimal MittellohnRep { get; set; }
        /// <summary>
        /// Last text typed into MittellohnRepGUI, kept so invalid or partial input stays visible.
        /// </summary>
        private string _mittellohnRepGUI;
        [NotMapped]
        public string MittellohnRepGUI
        {
            get
            {
                // Without typed text the stored value is shown with two decimals, e.g. 12.5
                // becomes "12.50" (decimal comma under a German culture).
                if (string.IsNullOrEmpty(_mittellohnRepGUI)) return MittellohnRep.ToString("F2"); ;
                return _mittellohnRepGUI;
            }
            set
            {
                decimal result;
                // Parsed with the current culture; on failure MittellohnRep keeps its old value
                // while the text is still stored.
                if (decimal.TryParse(value, out result))
                {
                    MittellohnRep = result;
                }
                _mittellohnRepGUI = value;
            }
        }
        public Projekt Projekt { get; set; }
    }
}
