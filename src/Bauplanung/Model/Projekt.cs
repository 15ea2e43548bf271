/*
 * Holds a construction project entity, mapped by Entity Framework to the Projekt table, and
 * derives scheduling and capacity figures from it. Each phase has its own effort, dates, ramp-up
 * and ramp-down percentages and optional chaining to a predecessor Projektobjekt; the Typ-based
 * switches map a Projektvorlagetyp onto these fields, with Vorarbeiten reading the Dach fields.
 * BeginnVon and EndeVon feed LaengeStartphase and LaengeEndephase, which in turn feed
 * KapaProjektVolllast to get the staffing level in the full-load stretch between ramp-up and
 * ramp-down. The ...MitVorgaenger methods and the display sums read Projektobjekte, so that
 * collection must be loaded first, for example through DeepRead. DeepRead, Search and
 * Kapaanpassungen query the database; the NotMapped members are computed or filled at runtime and
 * are not stored.
 */
using Melmelix.Logic;
using Melmelix.Model;
using Bauplanung.ViewModel;
using Bauplanung.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Windows;

namespace Bauplanung.Model
{
    /// <summary>
    /// Entity stored in the Projekt table; the ID that the queries below filter on is inherited
    /// from ModelBase.
    /// </summary>
    [Table("Projekt")]
    public class Projekt: ModelBase
    {
        public string Bezeichnung { get; set; }
        public string Nummer { get; set; }
        public DateTime? Beginn { get; set; }
        public DateTime? Ende { get; set; }
        public int AnzahlBauteile { get; set; }
        public int AnzahlStockwerke { get; set; }


        /// <summary>
        /// Effort of the Rohbau phase in hours; it is divided by working hours to get staff counts.
        /// </summary>
        public double AufwandRohbau { get; set; }
        public DateTime? BeginnRohbau { get; set; }
        /// <summary>
        /// The stored end lies one day before the value that EndeRohbauAngepasst exposes, so reads
        /// and writes should go through that property.
        /// </summary>
        [Obsolete("Nutze ...Angepasst")]
        public DateTime? EndeRohbau { get; set; }
        /// <summary>
        /// Nummer of the Projektobjekt whose PV_Ende may push this phase later; it is looked up
        /// only when RohbauVerketten is true.
        /// </summary>
        public int VorgaengerRohbau { get; set; }
        public bool RohbauVerketten { get; set; }

        /// <summary>
        /// Innenausbau counterpart of the Rohbau fields; its chaining uses VorgaengerInnen and
        /// InnenVerketten.
        /// </summary>
        public double AufwandInnenausbau { get; set; }
        public DateTime? BeginnInnenausbau { get; set; }
        [Obsolete("Nutze ...Angepasst")]
        public DateTime? EndeInnenausbau { get; set; }
        public int VorgaengerInnen { get; set; }
        public bool InnenVerketten { get; set; }

        /// <summary>
        /// Aussenausbau counterpart of the Rohbau fields; its chaining uses VorgaengerAussen and
        /// AussenVerketten.
        /// </summary>
        public double AufwandAussenausbau { get; set; }
        public DateTime? BeginnAussenausbau { get; set; }
        [Obsolete("Nutze ...Angepasst")]
        public DateTime? EndeAussenausbau { get; set; }
        public int VorgaengerAussen { get; set; }
        public bool AussenVerketten { get; set; }

        /// <summary>
        /// Dach has no predecessor chaining, and the scheduling switches use these Dach effort and
        /// date fields for the Vorarbeiten type.
        /// </summary>
        public double AufwandDach { get; set; }
        public DateTime? BeginnDach { get; set; }
        [Obsolete("Nutze ...Angepasst")]
        public DateTime? EndeDach { get; set; }
        public string VorlageRohbau { get; set; }
        public string VorlageInnenausbau { get; set; }
        public string VorlageAussenausbau { get; set; }
        public string VorlageDach { get; set; }


        /// <summary>
        /// Ramp-up and ramp-down lengths as percentages of the phase length in days;
        /// LaengeStartphase and LaengeEndephase divide them by 100.
        /// </summary>
        public int RohbauAufbau { get; set; }
        public int RohbauAbbau { get; set; }
        public int InnenausbauAufbau { get; set; }
        public int InnenausbauAbbau { get; set; }
        public int AussenausbauAufbau { get; set; }
        public int AussenausbauAbbau { get; set; }
        public int VorarbeitenAufbau { get; set; }
        public int VorarbeitenAbbau { get; set; }


        public bool ErfassungMitTagesbericht { get; set; }
        public string VorarbeitenInfo { get; set; }
        public string RohbauInfo { get; set; }
        public string AussenausbauInfo { get; set; }
        public string InnenausbauInfo { get; set; }

        /// <summary>
        /// Offset in weeks per additional building part; it is multiplied by 7 and by
        /// AnzahlBauteile minus one, and only the Vorarbeiten phase lengths use it.
        /// </summary>
        public int? VersatzBauteileVorarbeiten { get; set; }
        [NotMapped]
        public int VersatzBauteileVorarbeitenValue
        {
            // Gives 0 when no offset is stored, so callers can do arithmetic without a null check.
            get
            {
                if (VersatzBauteileVorarbeiten.HasValue)
                {
                    return VersatzBauteileVorarbeiten.Value;
                }
                return 0;
            }
        }

        /// <summary>
        /// Exposes the phase end one day after the stored EndeRohbau, for example a stored day 9
        /// reads as day 10, and writing subtracts the day again so the two stay in step; null
        /// passes through both ways.
        /// </summary>
        [NotMapped]
        public DateTime? EndeRohbauAngepasst
        {
            get
            {
                // All staffing and phase-length arithmetic uses this shifted end, not the stored
                // one.
                if (EndeRohbau.HasValue) { return EndeRohbau.Value.AddDays(1); }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    EndeRohbau = value.Value.AddDays(-1);
                }
                else
                {
                    EndeRohbau = null;
                }
            }
        }
        /// <summary>
        /// Same one-day shift as EndeRohbauAngepasst, applied to EndeInnenausbau.
        /// </summary>
        [NotMapped]
        public DateTime? EndeInnenausbauAngepasst
        {
            get
            {
                if (EndeInnenausbau.HasValue) { return EndeInnenausbau.Value.AddDays(1); }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    EndeInnenausbau = value.Value.AddDays(-1);
                }
                else
                {
                    EndeInnenausbau = null;
                }
            }
        }
        /// <summary>
        /// Same one-day shift as EndeRohbauAngepasst, applied to EndeAussenausbau.
        /// </summary>
        [NotMapped]
        public DateTime? EndeAussenausbauAngepasst
        {
            get
            {
                if (EndeAussenausbau.HasValue) { return EndeAussenausbau.Value.AddDays(1); }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    EndeAussenausbau = value.Value.AddDays(-1);
                }
                else
                {
                    EndeAussenausbau = null;
                }
            }
        }
        /// <summary>
        /// Same one-day shift as EndeRohbauAngepasst, applied to EndeDach, which serves as the end
        /// of the Vorarbeiten phase.
        /// </summary>
        [NotMapped]
        public DateTime? EndeDachAngepasst
        {
            get
            {
                if (EndeDach.HasValue) { return EndeDach.Value.AddDays(1); }
                return null;
            }
            set
            {
                if (value.HasValue)
                {
                    EndeDach = value.Value.AddDays(-1);
                }
                else
                {
                    EndeDach = null;
                }
            }
        }

        /// <summary>
        /// Paired with the Projekt navigation on Projektobjekt; it is null unless included in the
        /// query, as DeepRead does.
        /// </summary>
        [InverseProperty("Projekt")]
        public List<Projektobjekt> Projektobjekte { get; set; }
        public Benutzer ZustaendigerProjektleiter { get; set; }
        public Benutzer ZustaendigerPolier { get; set; }

        /// <summary>
        /// Loads a project with its Projektobjekte and each object's Vorlageobjekt and Nachfolger
        /// in one query, returning null when no project has that ID; any exception is shown to the
        /// user through Message.Msg and also ends in null, so callers cannot tell a missing project
        /// from a failed query.
        /// </summary>
        public static Projekt DeepRead(DBContext context, long projektID)
        {
            try
            {
                return context.Projekte.Include("Projektobjekte").Include("Projektobjekte.Vorlageobjekt").Include("Projektobjekte.Nachfolger").Where(c => c.ID == projektID).FirstOrDefault();
            }
            catch (Exception e)
            {
                Message.Msg(e.ToString());
            }
            return null;
        }


        /// <summary>
        /// Filled at runtime and read by the Eigenaufwand properties; while it is null they all
        /// report 0.
        /// </summary>
        [NotMapped]
        public List<ProjektobjektVM> ProjektobjekteVM { get; set; }
        /// <summary>
        /// Assignments to these four properties are discarded; the value is always recomputed from
        /// ProjektobjekteVM.
        /// </summary>
        public double EigenaufwandVorarbeiten { get { return Eigenaufwand(ProjektobjekteVM, Projektvorlagetyp.Typen.Vorarbeiten); } set { } }
        public double EigenaufwandRohbau { get { return Eigenaufwand(ProjektobjekteVM, Projektvorlagetyp.Typen.Rohbau); } set { } }
        public double EigenaufwandAussenausbau { get { return Eigenaufwand(ProjektobjekteVM, Projektvorlagetyp.Typen.AusbauAussen); } set { } }
        public double EigenaufwandInnenausbau { get { return Eigenaufwand(ProjektobjekteVM, Projektvorlagetyp.Typen.AusbauInnen); } set { } }

        /// <summary>
        /// Sums EigenSoll over the view models of the given type, for example two Rohbau entries
        /// with 12 and 8 give 20; a null list or any exception during the sum leaves the result at
        /// 0.
        /// </summary>
        private double Eigenaufwand(List<ProjektobjektVM> projektobjekte, Projektvorlagetyp.Typen typ)
        {
            double summe = 0;
            try
            {

                if (projektobjekte != null)
                {
                    summe = projektobjekte.Where(c => c.Typ == typ).Select(c => c.EigenSoll).Sum();
                }
            }
            catch { }
            return summe;
        }

        [NotMapped]
        public List<Benutzer> AlleProjektleiter { get; set; }
        [NotMapped]
        public List<Benutzer> AllePolier { get; set; }
        [NotMapped]
        public bool LeistungserfassungBegonnen { get; set; }

        #region Controlhelper
        /// <summary>
        /// Date formatted as a short date in the current culture, or an empty string when unset;
        /// assignments are ignored.
        /// </summary>
        [NotMapped]
        public string BeginnString { get { if (Beginn.HasValue) { return Beginn.Value.ToShortDateString(); } return ""; } set { } }
        [NotMapped]
        public string EndeString { get { if (Ende.HasValue) { return Ende.Value.ToShortDateString(); } return ""; } set { } }
        /// <summary>
        /// Total actual hours over all Projektobjekte, formatted with two decimals and an h suffix;
        /// with no loaded objects it shows 0.00 h.
        /// </summary>
        [NotMapped]
        public string IstSumme { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte) { ret += item.AufwandIst; } } return ret.ToString("0.00") + " h"; } set { } }
        /// <summary>
        /// Remaining effort is planned effort times the unfinished share, for example AufwandSoll
        /// 80 at Abarbeitungsgrad 25 adds 80 × 75 / 100 = 60 h.
        /// </summary>
        [NotMapped]
        public string Restaufwand { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte) { ret += (item.AufwandSoll * (100 - item.Abarbeitungsgrad) / 100); } } return ret.ToString("0.00") + " h"; } set { } }

        [NotMapped]
        public string ProzentEigenanteilRohbau { get; set; }
        /// <summary>
        /// Per-phase sums below filter Projektobjekte by Typ and use one decimal instead of the two
        /// used for the totals.
        /// </summary>
        [NotMapped]
        public string IstSummeRohbau { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Rohbau)) { ret += item.AufwandIst; } } return ret.ToString("0.0") + " h"; } set { } }
        /// <summary>
        /// Unlike the computed strings around it, this value is only stored in memory and is not
        /// derived here.
        /// </summary>
        [NotMapped]
        public double IstSummeEigenleistungRohbau { get; set; }
        /// <summary>
        /// Same remaining-effort formula as Restaufwand, limited to Rohbau objects.
        /// </summary>
        [NotMapped]
        public string RestaufwandRohbau { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Rohbau)) { ret += item.AufwandSoll * (100 - item.Abarbeitungsgrad) / 100; } } return ret.ToString("0.0") + " h"; } set { } }

        [NotMapped]
        public string ProzentEigenanteilVorarbeiten { get; set; }
        [NotMapped]
        public string IstSummeVorarbeiten { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten)) { ret += item.AufwandIst; } } return ret.ToString("0.0") + " h"; } set { } }
        [NotMapped]
        public double IstSummeEigenleistungVorarbeiten { get; set; }
        /// <summary>
        /// Same remaining-effort formula as Restaufwand, limited to Vorarbeiten objects.
        /// </summary>
        [NotMapped]
        public string RestaufwandVorarbeiten { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten)) { ret += item.AufwandSoll * (100 - item.Abarbeitungsgrad) / 100; } } return ret.ToString("0.0") + " h"; } set { } }

        [NotMapped]
        public string ProzentEigenanteilInnen { get; set; }
        [NotMapped]
        public string IstSummeInnen { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauInnen)) { ret += item.AufwandIst; } } return ret.ToString("0.0") + " h"; } set { } }
        [NotMapped]
        public double IstSummeEigenleistungInnen {get;set;}
        /// <summary>
        /// Same remaining-effort formula as Restaufwand, limited to AusbauInnen objects.
        /// </summary>
        [NotMapped]
        public string RestaufwandInnen { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauInnen)) { ret += item.AufwandSoll * (100 - item.Abarbeitungsgrad) / 100; } } return ret.ToString("0.0") + " h"; } set { } }

        [NotMapped]
        public string ProzentEigenanteilAussen { get; set; }
        [NotMapped]
        public string IstSummeAussen { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauAussen)) { ret += item.AufwandIst; } } return ret.ToString("0.0") + " h"; } set { } }
        [NotMapped]
        public double IstSummeEigenleistungAussen { get; set; }
        /// <summary>
        /// Same remaining-effort formula as Restaufwand, limited to AusbauAussen objects.
        /// </summary>
        [NotMapped]
        public string RestaufwandAussen { get { double ret = 0; if (Projektobjekte != null) { foreach (var item in Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauAussen)) { ret += item.AufwandSoll * (100 - item.Abarbeitungsgrad) / 100; } } return ret.ToString("0.0") + " h"; } set { } }

        /// <summary>
        /// Each read opens its own context and runs a fresh query, so repeated access costs a
        /// database round trip each time.
        /// </summary>
        [NotMapped]
        public List<ProjektKapaanpassung> Kapaanpassungen
        {
            get
            {
                using (DBContext context = new DBContext())
                {
                    // ToList runs the query before the context is disposed; Typ is included
                    // because lazy loading is no longer possible afterwards.
                    return context.ProjektKapaanpassungen.Include("Typ").Where(c => c.Projekt.ID == this.ID).ToList();
                }
            }
        }

		/// <summary>
		/// Begin dates held only in memory; when later than the phase begin, KapaProjektVolllast
		/// moves the whole phase to start there.
		/// </summary>
		[NotMapped]
		public DateTime? PV_BeginnRohbau{ get; set; }
		[NotMapped]
		public DateTime? PV_BeginnInnenausbau{ get; set; }
		[NotMapped]
		public DateTime? PV_BeginnAussenausbau{ get; set; }
		#endregion


		/// <summary>
		/// Picks the staffing count, effort and dates for the phase, moves the phase later if a
		/// PV_Beginn value requires it, and delegates to the detailed overload.
		/// </summary>
		public double KapaProjektVolllast(Projektvorlagetyp.Typen typ)
		{
            // Ramp lengths are taken from the unshifted dates; the shift below moves begin and end
            // by the same days, so the phase length they depend on stays the same.
            var startphase = LaengeStartphase(typ);
            var endephase = LaengeEndephase(typ);
            DateTime beginn = BeginnVon(typ);
            DateTime ende = EndeVon(typ);
            int anpassung = 0;
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    throw new Exception("Deprecated");
                case Projektvorlagetyp.Typen.Rohbau:
                    // A lifted comparison with a null PV_BeginnRohbau is false, so no shift
                    // happens; otherwise the whole-day difference is used, for example begin on
                    // day 3 and PV_BeginnRohbau on day 8 move both ends by 5 days.
                    if (PV_BeginnRohbau != null && PV_BeginnRohbau > beginn)
                    {
                        anpassung = PV_BeginnRohbau.Value.Subtract(beginn).Days;
                    }
                    beginn = beginn.AddDays(anpassung);
                    ende = ende.AddDays(anpassung);
                    return KapaProjektVolllast(startphase, endephase, beginn, ende, AnzahlMitarbeiterRohbau, AufwandRohbau, Projektvorlagetyp.Typen.Rohbau);
                case Projektvorlagetyp.Typen.AusbauAussen:
                    if (PV_BeginnAussenausbau != null && PV_BeginnAussenausbau > beginn)
                    {
                        anpassung = PV_BeginnAussenausbau.Value.Subtract(beginn).Days;
                    }
                    beginn = beginn.AddDays(anpassung);
                    ende = ende.AddDays(anpassung);
                    return KapaProjektVolllast(startphase, endephase, beginn, ende, AnzahlMitarbeiterAussenausbau, AufwandAussenausbau, Projektvorlagetyp.Typen.AusbauAussen);
                case Projektvorlagetyp.Typen.AusbauInnen:
                    if (PV_BeginnInnenausbau != null && PV_BeginnInnenausbau > beginn)
                    {
                        anpassung = PV_BeginnInnenausbau.Value.Subtract(beginn).Days;
                    }
                    beginn = beginn.AddDays(anpassung);
                    ende = ende.AddDays(anpassung);
                    return KapaProjektVolllast(startphase, endephase, beginn, ende, AnzahlMitarbeiterInnenausbau, AufwandInnenausbau, Projektvorlagetyp.Typen.AusbauInnen);
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    // Vorarbeiten is computed from the Dach staffing and effort and is never
                    // shifted by a PV_Beginn value.
                    return KapaProjektVolllast(startphase, endephase, beginn, ende, AnzahlMitarbeiterDach, AufwandDach, Projektvorlagetyp.Typen.Vorarbeiten);
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
		}
		/// <param name="startphase">Voll erreicht am ersten Tag</param>
		/// <param name="endephase">null erreicht am letzten Tag</param>
		public double KapaProjektVolllast(int startphase, int endephase, DateTime beginn, DateTime ende, double anzahlMitarbeiter, double aufwand, Projektvorlagetyp.Typen typ)
		{
			// Person-hours consumed by the linear ramp-up and ramp-down; the rest of the effort
			// has to fit into the full-load stretch.
			double aufwandStartEndephase = 0;
			// Ramp-up day i works at (i + 1) / startphase of the staff, so the last ramp day
			// reaches the full count; with startphase 0 the loop is skipped and the division never
			// runs.
			for (int i = 0; i < startphase; i++)
			{
				var intensität = Utils.AnzahlArbeitsstunden(beginn.AddDays(i));
				aufwandStartEndephase += (anzahlMitarbeiter / startphase) * (i + 1) * intensität;
			}
			// Ramp-down counts back from ende: the day before ende gets 1 / endephase of the staff
			// and the day endephase days before ende gets the full count.
			for (int i = 1; i <= endephase; i++)
			{
				var intensität = Utils.AnzahlArbeitsstunden(ende.AddDays(-i));
				aufwandStartEndephase += (anzahlMitarbeiter / (endephase)) * (i) * intensität;
			}
			// Example with staff 4, ramps of 2 days each and 8 working hours per day: ramp-up adds
			// 16 + 32 and ramp-down adds 16 + 32, so 96 person-hours; with 496 h effort and 80
			// full-load hours the result is (496 − 96) / 80 = 5.
			DateTime? beginnEndephase = ende.AddDays(-endephase);
			int zeitvollLast = Utils.AnzahlArbeitsstunden(beginn.AddDays(startphase), beginnEndephase);
			// When no working hours remain between the ramps, the method reports 0 rather than
			// dividing by zero.
			if (zeitvollLast > 0)
			{
				return (aufwand - aufwandStartEndephase) / zeitvollLast;
			}
			return 0;
		}

		/// <summary>
		/// Average staffing per phase; Projekt always yields 0 and Vorarbeiten yields the Dach
		/// value.
		/// </summary>
		public double AnzahlMitarbeiter(Projektvorlagetyp.Typen typ)
		{
			switch (typ)
			{
				case Projektvorlagetyp.Typen.Projekt:
				return AnzahlMitarbeiterGesamt;
				case Projektvorlagetyp.Typen.Rohbau:
				return AnzahlMitarbeiterRohbau;
				case Projektvorlagetyp.Typen.AusbauAussen:
				return AnzahlMitarbeiterAussenausbau;
				case Projektvorlagetyp.Typen.AusbauInnen:
				return AnzahlMitarbeiterInnenausbau;
				case Projektvorlagetyp.Typen.Vorarbeiten:
				return AnzahlMitarbeiterDach;
				default:
				throw new Exception("Nicht alle Fälle verarbeitet.");
			}
		}
		[NotMapped]
		public double AnzahlMitarbeiterGesamt { get { return 0; } }
		/// <summary>
		/// Computed from the phase begin and the shifted end, so the stored end plus one day bounds
		/// the working hours.
		/// </summary>
		[NotMapped]
		public double AnzahlMitarbeiterRohbau { get { return AnzahlMitarbeiter(BeginnRohbau, EndeRohbauAngepasst, AufwandRohbau); } }
		[NotMapped]
		public double AnzahlMitarbeiterAussenausbau { get { return AnzahlMitarbeiter(BeginnAussenausbau, EndeAussenausbauAngepasst, AufwandAussenausbau); } }
		[NotMapped]
		public double AnzahlMitarbeiterInnenausbau { get { return AnzahlMitarbeiter(BeginnInnenausbau, EndeInnenausbauAngepasst, AufwandInnenausbau); } }
		[NotMapped]
		public double AnzahlMitarbeiterDach { get { return AnzahlMitarbeiter(BeginnDach, EndeDachAngepasst, AufwandDach); } }

		/// <summary>
		/// Spreads the effort evenly over the working hours in the range, for example 400 h over 50
		/// working hours gives 8; a missing date or a range without working hours gives 0.
		/// </summary>
		private static double AnzahlMitarbeiter(DateTime? start, DateTime? end, double aufwand)
		{
			int anzahlStunden = Utils.AnzahlArbeitsstunden(start, end);
			if (anzahlStunden > 0)
			{
				return aufwand / anzahlStunden;
			}
			return 0;
		}

        /// <summary>
        /// Maps a phase type to its effort field; Vorarbeiten returns AufwandDach and the Projekt
        /// type throws.
        /// </summary>
        public double Aufwand(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    throw new Exception("Deprecated");
                case Projektvorlagetyp.Typen.Rohbau:
                    return AufwandRohbau;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    return AufwandAussenausbau;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    return AufwandInnenausbau;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return AufwandDach;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }

        /// <summary>
        /// Phase begin without predecessor logic; an unset phase begin falls back to the project
        /// end, and Beginn.Value or Ende.Value throw InvalidOperationException when the project
        /// date they need is null.
        /// </summary>
        public DateTime BeginnVon(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    return Beginn.Value;
                case Projektvorlagetyp.Typen.Rohbau:
                    return BeginnRohbau == null ? Ende.Value : BeginnRohbau.Value;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    return BeginnAussenausbau == null ? Ende.Value : BeginnAussenausbau.Value;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    return BeginnInnenausbau == null ? Ende.Value : BeginnInnenausbau.Value;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return BeginnDach == null ? Ende.Value : BeginnDach.Value;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }
        /// <summary>
        /// Phase end without predecessor logic, using the shifted end and falling back to the
        /// project end when unset.
        /// </summary>
        public DateTime EndeVon(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    return Ende.Value;
                case Projektvorlagetyp.Typen.Rohbau:
                    return EndeRohbauAngepasst == null ? Ende.Value : EndeRohbauAngepasst.Value;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    return EndeAussenausbauAngepasst == null ? Ende.Value : EndeAussenausbauAngepasst.Value;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    return EndeInnenausbauAngepasst == null ? Ende.Value : EndeInnenausbauAngepasst.Value;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return EndeDachAngepasst == null ? Ende.Value : EndeDachAngepasst.Value;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }


        /// <summary>
        /// Like BeginnVon, but a chained phase starts no earlier than the PV_Ende of its
        /// predecessor object; Projektobjekte must be loaded whenever chaining is enabled.
        /// </summary>
        public DateTime BeginnVonMitVorgaenger(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    return Beginn.Value;
                case Projektvorlagetyp.Typen.Rohbau:
                    if (RohbauVerketten)
                    {
                        // The first Projektobjekt with a matching Nummer is used; duplicates
                        // beyond it are ignored, and no match keeps the unchained begin.
                        Projektobjekt vorgaenger = Projektobjekte.Where(c => c.Nummer == VorgaengerRohbau).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            var vorgaengerende = vorgaenger.PV_Ende;
                            // With BeginnRohbau null this lifted comparison is false, so the code
                            // falls through to the project end.
                            if (vorgaengerende > BeginnRohbau)
                            {
                                return vorgaenger.PV_Ende;
                            }
                        }
                    }
                    return BeginnRohbau == null ? Ende.Value : BeginnRohbau.Value;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    if (AussenVerketten)
                    {
                        Projektobjekt vorgaenger = Projektobjekte.Where(c => c.Nummer == VorgaengerAussen).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            var vorgaengerende = vorgaenger.PV_Ende;
                            if (vorgaengerende > BeginnAussenausbau)
                            {
                                return vorgaenger.PV_Ende;
                            }
                        }
                    }
                    return BeginnAussenausbau == null ? Ende.Value : BeginnAussenausbau.Value;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    if (InnenVerketten)
                    {
                        Projektobjekt vorgaenger = Projektobjekte.Where(c => c.Nummer == VorgaengerInnen).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            var vorgaengerende = vorgaenger.PV_Ende;
                            if (vorgaengerende > BeginnInnenausbau)
                            {
                                return vorgaenger.PV_Ende;
                            }
                        }
                    }
                    return BeginnInnenausbau == null ? Ende.Value : BeginnInnenausbau.Value;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return BeginnDach == null ? Ende.Value : BeginnDach.Value;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }
        /// <summary>
        /// Keeps the phase length when a predecessor delays the start: the end moves by the same
        /// whole days as the begin, and it moves only when both the begin and the end are set.
        /// </summary>
        public DateTime EndeVonMitVorgaenger(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    return Ende.Value;
                case Projektvorlagetyp.Typen.Rohbau:
                    if (RohbauVerketten)
                    {
                        Projektobjekt vorgaenger = Projektobjekte.Where(c => c.Nummer == VorgaengerRohbau).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            if (BeginnRohbau != null)
                            {
                                if (EndeRohbauAngepasst != null)
                                {
                                    if (vorgaenger.PV_Ende > BeginnRohbau.Value)
                                    {
                                        var vorgaengerende = vorgaenger.PV_Ende;
                                        // Example: begin on day 10, predecessor ending on day 14
                                        // and adjusted end on day 30 give an anpassung of 4 and an
                                        // end on day 34.
                                        int anpassung = vorgaengerende.Subtract(BeginnRohbau.Value).Days;
                                        return EndeRohbauAngepasst.Value.AddDays(anpassung);
                                    }
                                }
                            }
                        }
                    }
                    return EndeRohbauAngepasst == null ? Ende.Value : EndeRohbauAngepasst.Value;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    if (AussenVerketten)
                    {
                        Projektobjekt vorgaenger = Projektobjekte.Where(c => c.Nummer == VorgaengerAussen).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            if (BeginnAussenausbau != null)
                            {
                                if (EndeAussenausbauAngepasst != null)
                                {
                                    if (vorgaenger.PV_Ende > BeginnAussenausbau.Value)
                                    {
                                        var vorgaengerende = vorgaenger.PV_Ende;
                                        int anpassung = vorgaengerende.Subtract(BeginnAussenausbau.Value).Days;
                                        return EndeAussenausbauAngepasst.Value.AddDays(anpassung);
                                    }
                                }
                            }
                        }
                    }
                    return EndeAussenausbauAngepasst == null ? Ende.Value : EndeAussenausbauAngepasst.Value;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    if (InnenVerketten)
                    {
                        Projektobjekt vorgaenger = Projektobjekte.Where(c => c.Nummer == VorgaengerInnen).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            if (BeginnInnenausbau != null)
                            {
                                if (EndeInnenausbauAngepasst != null)
                                {
                                    if (vorgaenger.PV_Ende > BeginnInnenausbau.Value)
                                    {
                                        var vorgaengerende = vorgaenger.PV_Ende;
                                        int anpassung = vorgaengerende.Subtract(BeginnInnenausbau.Value).Days;
                                        return EndeInnenausbauAngepasst.Value.AddDays(anpassung);
                                    }
                                }
                            }
                        }
                    }
                    return EndeInnenausbauAngepasst == null ? Ende.Value : EndeInnenausbauAngepasst.Value;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    // Vorarbeiten is not chained, so its end is the shifted Dach end or the
                    // project end.
                    return EndeDachAngepasst == null ? Ende.Value : EndeDachAngepasst.Value;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }


        /// <summary>
        /// Returns the later of the given date and the predecessor's PV_Ende for a chained Rohbau,
        /// Innenausbau or Aussenausbau phase; every other type, an unchained phase or a missing
        /// predecessor returns the given date unchanged.
        /// </summary>
        public static DateTime AuswertenZumVonVorgaenger(Projekt projekt, Projektvorlagetyp.Typen typ, DateTime aktuellGefundenesDatum)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Rohbau:
                    if (projekt.RohbauVerketten)
                    {
                        Projektobjekt vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerRohbau).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            var vorgaengerende = vorgaenger.PV_Ende;
                            if (vorgaengerende > aktuellGefundenesDatum)
                            {
                                return vorgaenger.PV_Ende;
                            }
                        }
                    }
                    // Falling out of the switch without a later predecessor end returns the date
                    // that was passed in.
                    break;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    if (projekt.InnenVerketten)
                    {
                        Projektobjekt vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerInnen).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            var vorgaengerende = vorgaenger.PV_Ende;
                            if (vorgaengerende > aktuellGefundenesDatum)
                            {
                                return vorgaenger.PV_Ende;
                            }
                        }
                    }
                    break;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    if (projekt.AussenVerketten)
                    {
                        Projektobjekt vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerAussen).FirstOrDefault();
                        if (vorgaenger != null)
                        {
                            var vorgaengerende = vorgaenger.PV_Ende;
                            if (vorgaengerende > aktuellGefundenesDatum)
                            {
                                return vorgaenger.PV_Ende;
                            }
                        }
                    }
                    break;
            }
            return aktuellGefundenesDatum;
        }
        /// <summary>
        /// Lists projects, optionally filtered by name; no related objects are included, so
        /// Projektobjekte stays unloaded on the results.
        /// </summary>
        public static List<Projekt> Search(string bezeichnung)
        {
            using (DBContext context = new DBContext())
            {
                var qry = context.Projekte.AsQueryable();
                if (!string.IsNullOrEmpty(bezeichnung))
                {
                    // Lower-casing both sides makes the substring match ignore case; an empty or
                    // null search string skips the filter.
                    qry = qry.Where(c => c.Bezeichnung.ToLower().Contains(bezeichnung.ToLower()));
                }
                // A logged-in Projektleiter sees only projects assigned to them; other roles see
                // all matches.
                if(MainWindow.AngemeldeterBenutzer.Rolle== BenutzerRolle.Projektleiter)
                {
                    qry = qry.Where(c => c.ZustaendigerProjektleiter != null && c.ZustaendigerProjektleiter.ID == MainWindow.AngemeldeterBenutzer.ID);
                }
                // The list is materialized before the context is disposed at the end of the using
                // block.
                return qry.ToList();
            }
        }

        /// <summary>
        /// Ramp-up length in days, calculated as the phase days times the DauerAufbau percentage;
        /// Convert.ToInt32 rounds half to even, so 7.5 becomes 8 and 6.5 becomes 6.
        /// </summary>
        public int LaengeStartphase(Projektvorlagetyp.Typen typ)
        {
            if (VersatzBauteileVorarbeiten.HasValue && VersatzBauteileVorarbeitenValue > 0 && AnzahlBauteile > 1 && typ == Projektvorlagetyp.Typen.Vorarbeiten)
            {
                // For Vorarbeiten with several parts, the staggered offset is removed first, for
                // example 2 weeks and 3 parts give 28 days, and 100 phase days at 10 % give (100 −
                // 28) × 10 / 100 = 7.2, rounded to 7.
                int versatzTage = VersatzBauteileVorarbeitenValue * 7 * (AnzahlBauteile - 1);
                return Convert.ToInt32((EndeVon(typ).Subtract(BeginnVon(typ)).Days - versatzTage) * DauerAufbau(typ) / 100d);
            }
            return Convert.ToInt32(EndeVon(typ).Subtract(BeginnVon(typ)).Days * DauerAufbau(typ) / 100d);
        }

        /// <summary>
        /// Ramp-down counterpart of LaengeStartphase, using DauerAbbau and the same offset rule.
        /// </summary>
        public int LaengeEndephase(Projektvorlagetyp.Typen typ)
        {
            if (VersatzBauteileVorarbeiten.HasValue && VersatzBauteileVorarbeitenValue > 0 && AnzahlBauteile > 1 && typ == Projektvorlagetyp.Typen.Vorarbeiten)
            {
                int versatzTage = VersatzBauteileVorarbeitenValue * 7 * (AnzahlBauteile - 1);
                return Convert.ToInt32((EndeVon(typ).Subtract(BeginnVon(typ)).Days - versatzTage) * DauerAbbau(typ) / 100d);
            }
            return Convert.ToInt32(EndeVon(typ).Subtract(BeginnVon(typ)).Days * DauerAbbau(typ) / 100d);
        }
        /// <summary>
        /// Ramp-up percentage of a phase type; the Projekt type throws, which also makes
        /// LaengeStartphase throw for it.
        /// </summary>
        public int DauerAufbau(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    throw new Exception("Nicht mehr unterstützt.");
                case Projektvorlagetyp.Typen.Rohbau:
                    return RohbauAufbau;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    return AussenausbauAufbau;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    return InnenausbauAufbau;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return VorarbeitenAufbau;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }
        /// <summary>
        /// Ramp-down percentage of a phase type; the Projekt type throws, so LaengeEndephase fails
        /// for it too.
        /// </summary>
        public int DauerAbbau(Projektvorlagetyp.Typen typ)
        {
            switch (typ)
            {
                case Projektvorlagetyp.Typen.Projekt:
                    throw new Exception("Nicht mehr unterstützt.");
                case Projektvorlagetyp.Typen.Rohbau:
                    return RohbauAbbau;
                case Projektvorlagetyp.Typen.AusbauAussen:
                    return AussenausbauAbbau;
                case Projektvorlagetyp.Typen.AusbauInnen:
                    return InnenausbauAbbau;
                case Projektvorlagetyp.Typen.Vorarbeiten:
                    return VorarbeitenAbbau;
                default:
                    throw new Exception("Nicht alle Fälle verarbeitet.");
            }
        }

        
    }
}
