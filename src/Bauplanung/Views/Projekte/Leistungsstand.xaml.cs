/*
 * Shows and prints how far one project has progressed as of a chosen day. The constructor loads
 * the project, its objects and the template types into a view model bound to the grid. Show()
 * rebuilds the list from the history tables. It makes one row per project object, followed by
 * indented rows for that object's activities. While doing so it sums each object into four
 * category totals on the view model and collects own-work activities per trade in WerteJeGewerke.
 * Drucken_Click only works after Show has filled the list, because it reads the rows, the trade
 * values and DatumAuswertung that Show set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Bauplanung.Views.Projekte
{
	/// <summary>
	/// Interaktionslogik für Leistungsstand.xaml
	/// </summary>
	public partial class Leistungsstand : UserControl
	{
        #region Properties
        /// <summary>
        /// One context serves the whole lifetime of the control: the constructor's loads and every
        /// later history query in Show run through it.
        /// </summary>
        private Model.DBContext Context = new Model.DBContext();

        /// <summary>
        /// Bound to mainGrid; holds the project, its objects, the template types and the 24
        /// category sums written by Show.
        /// </summary>
        private ViewModel.ProjektVM Model;

		/// <summary>
		/// Datum des Leistungsstands
		/// </summary>
		private DateTime DatumAuswertung { get; set; }
		#endregion

		#region Kontext

		/// <summary>
		/// Konstruktor
		/// </summary>
		public Leistungsstand(long projektID)
		{
			InitializeComponent();

			// Today is preselected, so the date check in Show passes until the user clears the
			// picker.
			dtDatum.SelectedDate = DateTime.Today;

			var projekt = Bauplanung.Model.Projekt.DeepRead(Context, projektID); ;
		
			this.Model = new ViewModel.ProjektVM()
			{
				Projekt = projekt,
				Projektobjekte = projekt.Projektobjekte,
				Typen = Context.Projektvorlagetypen.ToList()
			};
			
			// Precondition: every object's Typ must have a matching template type, otherwise
			// FirstOrDefault yields null and reading Bezeichnung throws inside the constructor.
			foreach (var po in Model.Projekt.Projektobjekte)
			{
				po.TypBezeichnung = Model.Typen.Where(c => c.Typ == po.Typ).FirstOrDefault().Bezeichnung;
			}

			mainGrid.DataContext = Model;

            // Row colours can only be set once the ListView has generated its item containers, so
            // colouring is hooked to the generator status instead of being done here.
            lstProjektobjekte.ItemContainerGenerator.StatusChanged += ContainerStatusChanged;
        }

        /// <summary>
        /// Runs on every generator status change, but only acts on ContainersGenerated, e.g. after
        /// Show assigns ItemsSource. The cast works because the rows derive from Projektobjekt.
        /// Items without a container yet get null from ContainerFromItem and are skipped by the
        /// pattern match.
        /// </summary>
        private void ContainerStatusChanged(object sender, EventArgs e)
        {
            if (lstProjektobjekte.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (Model.Projektobjekt po in lstProjektobjekte.Items.Cast<Model.Projektobjekt>())
                {
                    if (lstProjektobjekte.ItemContainerGenerator.ContainerFromItem(po) is ListViewItem listViewItem)
                    {
                        listViewItem.Background = po.Color;
                        listViewItem.Background.Opacity = 0.3;
                    }
                }
            }
        }
        #endregion

        #region Drucken
        /// <summary>
        /// Collects the own-work activities of one trade across all objects: the summed actual
        /// hours, plus one entry per activity with its target hours and progress percent.
        /// </summary>
        private class WerteJeGewerk
        {
            public Model.Gewerk Gewerk { get; set; }

            public decimal SollstundenSumme { get; set; }

            public decimal Iststunden { get; set; }

            public decimal Abarbeitung { get; set; }

            public List<Einzeleintrag> Einzeleintraege { get; set; } = new List<Einzeleintrag>();
        }

        /// <summary>
        /// Target hours and progress percent of a single own-work activity, kept apart so the
        /// achieved hours can be weighted per activity.
        /// </summary>
        private class Einzeleintrag
        {
            public decimal Sollstunden { get; set; }

            public decimal Abarbeitung { get; set; }
        }

        /// <summary>
        /// Does nothing unless Show has put at least one row into the list and a date is still
        /// selected. It builds a per-trade table and a per-row table and hands both, with the
        /// placeholder map, to the Word template printer.
        /// </summary>
        private void Drucken_Click(object sender, RoutedEventArgs e)
        {
            if (lstProjektobjekte.ItemsSource is List<LeistungsstandViewObject> ViewObjekte && ViewObjekte.Count() > 0)
            {
                if (dtDatum.SelectedDate.HasValue)
                {
                    Dictionary<string, string> ersetzungen = DruckenReplacements();

                    List<List<string>> daten = new List<List<string>>();
                    foreach (var po in ViewObjekte)
                    {
                        // Column order here is the column order of the second printed table; EL,
                        // own-work and actual-hour columns come back empty for rows whose own-work
                        // columns are hidden.
                        var zeile = new List<string>() 
						{ 
							po.Bezeichnung, 
							po.ELString, 
							Math.Round(po.PV_Abarbeitungsgrad, 2).ToString(), 
							po.AufwandSoll.ToString("N1"), 
							po.TB_Restsoll.ToString("N1"), 
							po.EigenSollString, 
							po.EigenSollRestString, 
							po.EigenSollGeleistetString, 
							po.Effektivitaet, 
							po.PV_AufwandIstString,
						};
                        daten.Add(zeile);
                    }

                    var datenJeGewerk = new List<List<string>>();
                    // Trades whose activities have no actual hours at all are left out of the
                    // printout.
                    foreach (var item in WerteJeGewerke.Where(c=>c.Iststunden > 0m))
                    {
                        var SollstundenSumme = item.Einzeleintraege.Select(p => p.Sollstunden).Sum();
                        // Achieved hours weight each target by its progress: 40 h at 50 % plus 20
                        // h at 100 % gives 40 h of 60 h, printed as 66.7 %. With 50 actual hours
                        // the last column shows 0.80.
                        var geleisteteStunden = item.Einzeleintraege.Select(p => p.Sollstunden * p.Abarbeitung / 100).Sum();

                        var zeile = new List<string>()
                        {
                            item.Gewerk.Kuerzel,
                            item.Gewerk.Bezeichnung,
                            SollstundenSumme.ToString("N1"),
                            SollstundenSumme == 0m ? "n.a." : (100 * geleisteteStunden / SollstundenSumme).ToString("N1") + "%",
                            geleisteteStunden.ToString("N1"),
                            item.Iststunden.ToString("N1"),
                            item.Iststunden == 0m ?  "" : (geleisteteStunden / item.Iststunden).ToString("N2")
                        };
                        datenJeGewerk.Add(zeile);
                    }

                    // The per-trade table is passed first, then the row table. ToFileTime adds a
                    // timestamp number, so repeated prints of the same project get different file
                    // names.
                    Melmelix.Logic.WordXDoc.Print(
                        new List<List<List<string>>> { datenJeGewerk, daten }, 
                        ersetzungen, 
                        Melmelix.Model.Konfiguration.DBSetting(Melmelix.Model.Konfiguration.VorlageLeistungsstand, true), 
                        Melmelix.Model.Konfiguration.DBSetting(Melmelix.Model.Konfiguration.Ausgabepfad, true), 
                        "Leistungsstand_" + Model.Projekt.Bezeichnung + DateTime.Now.ToFileTime().ToString() + ".docx", 
                        1, true, ""
                        );
                }
            }
        }


		/// <summary>
		/// Builds the placeholder map for the template in a fixed order: common values, the
		/// evaluation date, project fields, then view-model fields including the category sums.
		/// </summary>
		private Dictionary<string, string> DruckenReplacements()
		{
			Dictionary<string, string> ersetzungen = new Dictionary<string, string>();
			ersetzungen = Melmelix.Logic.Textreplacements.CommonReplacements(ersetzungen);
			#region Ersetzungen
			// The date of the shown evaluation, not a date picked since then.
			ersetzungen.Add("DatumAuswertung", DatumAuswertung.ToShortDateString());
			ersetzungen = Melmelix.Logic.Textreplacements.Replacements(Model.Projekt, ersetzungen);
			ersetzungen = Melmelix.Logic.Textreplacements.Replacements(Model, ersetzungen);
			#endregion
			return ersetzungen;
		}

		#endregion

		#region Methoden

		/// <summary>
		/// Erzeugt Ansicht mit den Informationen
		/// </summary>
		public void Show()
		{
			// Without a date, Show returns before anything is reset, so the previous list and sums
			// stay visible.
			if (!dtDatum.SelectedDate.HasValue)
			{
				Melmelix.Logic.Message.Msg("Bitte wählen Sie zuerst ein Datum aus.");
				return;
			}

            MainWindow.ShowWait(true);
			// Sums and trade values accumulate with +=, so both are cleared before each run;
			// otherwise a second evaluation would double every total.
			ResetSummenwerte();
            WerteJeGewerke = new List<WerteJeGewerk>();
            lstProjektobjekte.ItemsSource = null;

			// um die ganze Historie zu berücksichtigen bis Ende des Tages muss das Datum um 1 erhöht werden
			DatumAuswertung = dtDatum.SelectedDate.Value;
			// Example: picking 10.03. gives a cut-off of 11.03. 00:00, so with GueltigAb <
			// stichtag every change made during 10.03. still counts.
			var stichtag = DatumAuswertung.AddDays(1);
			List<LeistungsstandViewObject> ViewObjekte = new List<LeistungsstandViewObject>();
			foreach (var po in Model.Projektobjekte.OrderBy(c => c.Sortiernummer))
			{
				#region PVersionsobjekt in Ansichtsobjekt kopieren

                po.PV_AufwandIst = po.AufwandIst;
                po.PV_Abarbeitungsgrad = po.Abarbeitungsgrad;

				//aktuelle Wert auch für Abarbeitungsgrad und AufwandIst
				var historie = Context.ProjektobjekteHT.Where(c => c.ProjektobjektID == po.ID && c.GueltigAb < stichtag).OrderBy(c=>c.GueltigAb).ToList();

				LeistungsstandViewObject viewandatenobjekt = Melmelix.Logic.Utils.CopyFlat<Model.Projektobjekt, LeistungsstandViewObject>(po);
				// Object rows always show their own-work columns; activity rows decide this
				// further down.
				viewandatenobjekt.EigenVisibility = System.Windows.Visibility.Visible;

				//Datum in der Historie gilt immer bis zur letzten Änderung
				if (historie != null && historie.Count() > 0)
				{
					viewandatenobjekt.PV_AufwandIst = historie.Last().AufwandIst;
					viewandatenobjekt.PV_Abarbeitungsgrad = historie.Last().Abarbeitungsgrad;
					viewandatenobjekt.AufwandSoll = historie.Last().AufwandSoll;
					// Remaining target follows from the target and progress, e.g. target 80 at 25
					// % gives 60.
					viewandatenobjekt.TB_Restsoll = Math.Round(viewandatenobjekt.AufwandSoll * (100 - viewandatenobjekt.PV_Abarbeitungsgrad) / 100, 2);
					viewandatenobjekt.EigenSoll = historie.Last().EigenSoll;
					viewandatenobjekt.EigenSollRest = Math.Round(historie.Last().EigenSollRest, 2);
				}
				else
				{
					//eine Änderung wird nur angelegt, wenn an dem Objekt etwas geändert wird
					viewandatenobjekt.PV_AufwandIst = 0;
					// Without any history entry up to the cut-off, the object counts as untouched:
					// no progress, no actual hours, and its full current target is still open.
					viewandatenobjekt.PV_Abarbeitungsgrad = 0;
					viewandatenobjekt.AufwandSoll = po.AufwandSoll;
					viewandatenobjekt.TB_Restsoll = po.AufwandSoll;
					viewandatenobjekt.EigenSoll = po.EigenSoll;
					viewandatenobjekt.EigenSollRest = po.EigenSoll;
				}

                #endregion

                // Only object rows enter the category sums; activity rows are never added.
                AddiereSummenwerte(viewandatenobjekt);

				ViewObjekte.Add(viewandatenobjekt);

				#region Tätigkeiten in Ansichtsobjekt kopieren
				// Gewerk is loaded together with each activity so the per-trade grouping below can
				// read its ID, code and name.
				List<Model.Taetigkeit> taetigkeiten = Context.Taetigkeiten.Include("Gewerk").Where(c => c.Projektobjekt.ID == po.ID).OrderBy(c => c.Sortiernummer).ToList();
				foreach (var taetigkeit in taetigkeiten)
				{
					LeistungsstandViewObject viewandatenobjektTaetigkeit = Melmelix.Logic.Utils.CopyFlat<Model.Taetigkeit, LeistungsstandViewObject>(taetigkeit);
					viewandatenobjektTaetigkeit.Typ = Bauplanung.Model.Projektvorlagetyp.Typen.Projekt; //Tätigkeiten sollen ohne Farbe angezeigt werden
					// Four leading spaces mark an activity under its object, both in the list and
					// in the printed table.
					viewandatenobjektTaetigkeit.Bezeichnung = "    " + viewandatenobjektTaetigkeit.Bezeichnung;

					var historieTaetigkeit = Context.TaetigkeitHT.Where(c => c.TaetigkeitID == taetigkeit.ID && c.GueltigAb < stichtag).OrderBy(c => c.GueltigAb).ToList();

					if (historieTaetigkeit != null && historieTaetigkeit.Count() > 0)
					{
						// Activity history stores progress as Geleistet and actual hours as
						// TB_ErbrachteStundenIst. An activity's own-work target is its whole
						// target, so its open own work equals its remaining target.
						viewandatenobjektTaetigkeit.PV_Abarbeitungsgrad = historieTaetigkeit.Last().Geleistet;
						viewandatenobjektTaetigkeit.PV_AufwandIst = historieTaetigkeit.Last().TB_ErbrachteStundenIst;
						viewandatenobjektTaetigkeit.AufwandSoll = historieTaetigkeit.Last().AufwandSoll;
						viewandatenobjektTaetigkeit.TB_Restsoll = Math.Round(historieTaetigkeit.Last().AufwandSoll * (100 - viewandatenobjektTaetigkeit.PV_Abarbeitungsgrad) / 100, 2);
						viewandatenobjektTaetigkeit.EigenSoll = historieTaetigkeit.Last().AufwandSoll;
						viewandatenobjektTaetigkeit.EigenSollRest = viewandatenobjektTaetigkeit.TB_Restsoll;

					}
					else
					{
						// Without history the activity counts as not started, and its whole
						// current target is open.
						viewandatenobjektTaetigkeit.PV_Abarbeitungsgrad = 0;
						viewandatenobjektTaetigkeit.PV_AufwandIst = 0;
						viewandatenobjektTaetigkeit.TB_Restsoll = taetigkeit.AufwandSoll;
						viewandatenobjektTaetigkeit.EigenSoll = taetigkeit.AufwandSoll;
						viewandatenobjektTaetigkeit.EigenSollRest = taetigkeit.AufwandSoll;
					}

                    //Eigenleistung pro Gewerk
                    if (taetigkeit.IstEigenleistung && taetigkeit.Gewerk != null)
                    {
                        // Find-or-create by trade ID, so activities of the same trade under
                        // different objects end up in one entry.
                        var GewerkWerte = WerteJeGewerke.Where(c => c.Gewerk.ID == taetigkeit.Gewerk.ID).FirstOrDefault();
                        if (GewerkWerte == null)
                        {
                            GewerkWerte = new WerteJeGewerk { Gewerk = taetigkeit.Gewerk };
                            WerteJeGewerke.Add(GewerkWerte);
                        }
                        GewerkWerte.Iststunden += (decimal)viewandatenobjektTaetigkeit.PV_AufwandIst;
                        GewerkWerte.Einzeleintraege.Add(new Einzeleintrag
                        {
                            Abarbeitung = (decimal)viewandatenobjektTaetigkeit.PV_Abarbeitungsgrad,
                            Sollstunden = (decimal)viewandatenobjektTaetigkeit.AufwandSoll,
                        });
                    }

                    // This visibility drives the string properties of the row: when it is
                    // Collapsed, the own-work and actual-hour texts come back empty.
                    if (taetigkeit.IstEigenleistung)
                    {
                        viewandatenobjektTaetigkeit.EigenVisibility = System.Windows.Visibility.Visible;
					}
					else
					{
						viewandatenobjektTaetigkeit.EigenVisibility = System.Windows.Visibility.Collapsed;
					}

					ViewObjekte.Add(viewandatenobjektTaetigkeit);
				}
				#endregion
			}

            // Rounding happens once after all additions, so the totals do not pick up per-row
            // rounding errors.
            RundeSummenwerte();
            lstProjektobjekte.ItemsSource = ViewObjekte;
			btnDrucken.IsEnabled = true;

			// Setting the DataContext to null and back makes every binding under mainGrid read the
			// freshly computed sums again.
			mainGrid.DataContext = null;
			mainGrid.DataContext = Model;
			grdSummen.Visibility = System.Windows.Visibility.Visible;
			MainWindow.ShowWait(false);
		}
		
		/// <summary>
		/// Summenwerte werden zurückgesetzt, wenn neu berechnet wird
		/// </summary>
		private void ResetSummenwerte()
		{
			// Must zero the same 24 values that AddiereSummenwerte adds to: six for each of the
			// four categories.
			Model.VorarbeitenGesamtsoll = 0;
			Model.VorarbeitenGesamtRest = 0;
			Model.VorarbeitenEigensoll = 0;
			Model.VorarbeitenEigensollRest = 0;
			Model.VorarbeitenEigensollGeleistet = 0;
			Model.VorarbeitenEigenaufwandIst = 0;
			Model.RohbauGesamtsoll = 0;
			Model.RohbauGesamtRest = 0;
			Model.RohbauEigensoll = 0;
			Model.RohbauEigensollRest = 0;
			Model.RohbauEigensollGeleistet = 0;
			Model.RohbauEigenaufwandIst = 0;
			Model.InnenGesamtsoll = 0;
			Model.InnenGesamtRest = 0;
			Model.InnenEigensoll = 0;
			Model.InnenEigensollRest = 0;
			Model.InnenEigensollGeleistet = 0;
			Model.InnenEigenaufwandIst = 0;
			Model.AussenGesamtsoll = 0;
			Model.AussenGesamtRest = 0;
			Model.AussenEigensoll = 0;
			Model.AussenEigensollRest = 0;
			Model.AussenEigensollGeleistet = 0;
			Model.AussenEigenaufwandIst = 0;
		}


		private void RundeSummenwerte()
		{
			// Each sum is rounded to one decimal with Math.Round's default to-even midpoint rule,
			// so 2.25 becomes 2.2 and 2.35 becomes 2.4.
			Model.VorarbeitenGesamtsoll = Math.Round(Model.VorarbeitenGesamtsoll,1);
			Model.VorarbeitenGesamtRest = Math.Round(Model.VorarbeitenGesamtRest, 1);
			Model.VorarbeitenEigensoll = Math.Round(Model.VorarbeitenEigensoll, 1);
			Model.VorarbeitenEigensollRest = Math.Round(Model.VorarbeitenEigensollRest, 1);
			Model.VorarbeitenEigensollGeleistet = Math.Round(Model.VorarbeitenEigensollGeleistet, 1);
			Model.VorarbeitenEigenaufwandIst = Math.Round(Model.VorarbeitenEigenaufwandIst, 1);
			Model.RohbauGesamtsoll = Math.Round(Model.RohbauGesamtsoll, 1);
			Model.RohbauGesamtRest = Math.Round(Model.RohbauGesamtRest, 1);
			Model.RohbauEigensoll = Math.Round(Model.RohbauEigensoll, 1);
			Model.RohbauEigensollRest = Math.Round(Model.RohbauEigensollRest, 1);
			Model.RohbauEigensollGeleistet = Math.Round(Model.RohbauEigensollGeleistet, 1);
			Model.RohbauEigenaufwandIst = Math.Round(Model.RohbauEigenaufwandIst, 1);
			Model.InnenGesamtsoll = Math.Round(Model.InnenGesamtsoll, 1);
			Model.InnenGesamtRest = Math.Round(Model.InnenGesamtRest, 1);
			Model.InnenEigensoll = Math.Round(Model.InnenEigensoll, 1);
			Model.InnenEigensollRest = Math.Round(Model.InnenEigensollRest, 1);
			Model.InnenEigensollGeleistet = Math.Round(Model.InnenEigensollGeleistet, 1);
			Model.InnenEigenaufwandIst = Math.Round(Model.InnenEigenaufwandIst, 1);
			Model.AussenGesamtsoll = Math.Round(Model.AussenGesamtsoll, 1);
			Model.AussenGesamtRest = Math.Round(Model.AussenGesamtRest, 1);
			Model.AussenEigensoll = Math.Round(Model.AussenEigensoll, 1);
			Model.AussenEigensollRest = Math.Round(Model.AussenEigensollRest, 1);
			Model.AussenEigensollGeleistet = Math.Round(Model.AussenEigensollGeleistet, 1);
			Model.AussenEigenaufwandIst = Math.Round(Model.AussenEigenaufwandIst, 1);
		}

		/// <summary>
		/// Addiert die Summenwerte der Kategorie für die rechte Seite des Leistungsstands
		/// </summary>
		private void AddiereSummenwerte(LeistungsstandViewObject po)
		{
			// Objects of any other type add nothing. Achieved own work is target minus rest, e.g.
			// own target 30 with 12 open adds 18.
			switch (po.Typ)
			{
				case Bauplanung.Model.Projektvorlagetyp.Typen.Vorarbeiten:
					{
						Model.VorarbeitenGesamtsoll += po.AufwandSoll;
						Model.VorarbeitenGesamtRest += po.TB_Restsoll;
						Model.VorarbeitenEigensoll += po.EigenSoll;
						Model.VorarbeitenEigensollRest += po.EigenSollRest;
						Model.VorarbeitenEigensollGeleistet += po.EigenSoll - po.EigenSollRest;
						Model.VorarbeitenEigenaufwandIst += po.PV_AufwandIst;
					}
					break;
				case Bauplanung.Model.Projektvorlagetyp.Typen.Rohbau:
					{
						Model.RohbauGesamtsoll += po.AufwandSoll;
						Model.RohbauGesamtRest += po.TB_Restsoll;
						Model.RohbauEigensoll += po.EigenSoll;
						Model.RohbauEigensollRest += po.EigenSollRest;
						Model.RohbauEigensollGeleistet += po.EigenSoll - po.EigenSollRest;
						Model.RohbauEigenaufwandIst += po.PV_AufwandIst;
					}
					break;
				case Bauplanung.Model.Projektvorlagetyp.Typen.AusbauAussen:
					{
						Model.AussenGesamtsoll += po.AufwandSoll;
						Model.AussenGesamtRest += po.TB_Restsoll;
						Model.AussenEigensoll += po.EigenSoll;
						Model.AussenEigensollRest += po.EigenSollRest;
						Model.AussenEigensollGeleistet += po.EigenSoll - po.EigenSollRest;
						Model.AussenEigenaufwandIst += po.PV_AufwandIst;
					}
					break;
				case Bauplanung.Model.Projektvorlagetyp.Typen.AusbauInnen:
					{
						Model.InnenGesamtsoll += po.AufwandSoll;
						Model.InnenGesamtRest += po.TB_Restsoll;
						Model.InnenEigensoll += po.EigenSoll;
						Model.InnenEigensollRest += po.EigenSollRest;
						Model.InnenEigensollGeleistet += po.EigenSoll - po.EigenSollRest;
						Model.InnenEigenaufwandIst += po.PV_AufwandIst;
					}
					break;
				default:break;
			}
		}



        #endregion

        private void Auswerten_Click(object sender, RoutedEventArgs e)
		{
			// Each click recalculates everything from the database for the date currently picked.
			Show();
		}

		/// <summary>
		/// Stays null until the first Show. Drucken_Click can only reach it after Show, because
		/// before that ItemsSource is not a row list.
		/// </summary>
		private List<WerteJeGewerk> WerteJeGewerke { get; set; }

		/// <summary>
		/// These navigation handlers only pass the project ID on to the main window.
		/// </summary>
		private void Show_Gantt(object sender, RoutedEventArgs e)
		{
			MainWindow.ShowProjektdiagramm(Model.Projekt.ID);
		}

		private void Show_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.EditProjekt(Model.Projekt.ID);
		}

		private void SKurve_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.ShowSKurve(Model.Projekt.ID);
		}

        #region Strukturen

        /// <summary>
        /// Derives from Projektobjekt so CopyFlat can fill it from both objects and activities and
        /// the row colouring can cast it back. NotMapped keeps Entity Framework from treating it as
        /// a table.
        /// </summary>
        [NotMapped]
		private class LeistungsstandViewObject : Model.Projektobjekt
		{
			/// <summary>
			/// Eigenleistung-Checkbox (notmapped)
			/// </summary>
			[NotMapped]
			public bool IstEigenleistung { get; set; }

			[NotMapped]
			public string Material { get; set; }

			[NotMapped]
			public string Kuerzel { get; set; }

			[NotMapped]
			public decimal Menge { get; set; }

			/// <summary>
			/// Computed from the row's own values: own target minus open rest, rounded to one
			/// decimal, or empty when own-work columns are hidden.
			/// </summary>
			[NotMapped]
			public string EigenSollGeleistetString => EigenVisibility == System.Windows.Visibility.Visible ? Math.Round(this.EigenSoll - this.EigenSollRest, 1).ToString() : "";

			[NotMapped]
			public string EigenSollString => EigenVisibility == System.Windows.Visibility.Visible ? EigenSoll.ToString("N1") : "";

			[NotMapped]
			public string EigenSollRestString => EigenVisibility == System.Windows.Visibility.Visible ? EigenSollRest.ToString("N1") : "";

            public System.Windows.Visibility EigenVisibility { get; set; }

			[NotMapped]
			public string PV_AufwandIstString => EigenVisibility == System.Windows.Visibility.Visible ? PV_AufwandIst.ToString("N1") : "";

			[NotMapped]
			public string Effektivitaet
			{
				get
				{
					// Ratio of achieved own work to actual hours, only for own-work rows with
					// actual hours above zero: 18 achieved over 24 actual gives 0.75.
					if (this.PV_AufwandIst > 0 && this.IstEigenleistung)
					{
						return Math.Round((this.EigenSoll - this.EigenSollRest) / this.PV_AufwandIst, 2).ToString();
					}
					else
					{
						return "";
					}
				}
			}

			[NotMapped]
            public int Geleistet { get; set; }

            [NotMapped]
			public string ELString => IstEigenleistung ? "X" : "";
		}
        #endregion
    }
}
