/*
 * Draws a project's objects as a Gantt chart in a Telerik RadDiagram. The constructor computes
 * start and end dates phase by phase with PreparePOs. ShowUncompressed and ShowCompressed then
 * filter the objects by the phase checkboxes and date pickers, assign each one a row offset and
 * call Show, which draws its bars and a right-aligned label. Row positions are measured upward
 * from the static DiagramHelper.BASELINE_Y, so each display method sets it before drawing.
 * DiagramHelper's static BASELINE_X, BASELINE_Y and DAY_WIDTH are shared by every instance, and
 * LabelDrawnInLine is reset at the start of each redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Diagrams;
using Telerik.Windows.Diagrams.Core;
using Bauplanung.Model;
using Melmelix.Logic;
using Bauplanung.Logic;

namespace Bauplanung.Views.Projekte
	{
	/// <summary>
	/// Interaktionslogik für GanttProjekt.xaml
	/// </summary>
	public partial class GanttProjekt : UserControl
		{
		/// <summary>
		/// Vertical gap between rows; HEIGHT plus Y_OFFSET gives a row pitch of 20 units, used for
		/// every row step and baseline calculation.
		/// </summary>
		static int Y_OFFSET = 8;
		static int HEIGHT = 12;
		private Projekt Displayed;
		/// <summary>
		/// Records which integer row offsets already carry a label, so rows shared by several
		/// objects in compressed mode get only one label.
		/// </summary>
		private Dictionary<int, bool> LabelDrawnInLine { get; set; } = new Dictionary<int, bool>(); 

		public GanttProjekt (Projekt projekt)
			{
			InitializeComponent();
			// These are static assignments on DiagramHelper, so they also affect any other chart
			// drawn through it.
			DiagramHelper.BASELINE_X = 410;
			diagram.RoutingService.Router = new DirectRouter();

			Displayed = projekt;
			StandByDatum.ResetCache();
			Utils.ResetCache();
			StandByDatumFremdleistungen.ResetCache();
			// Phases are prepared in this order. A chained phase reads its predecessor's PV_Ende,
			// so the order decides which computed values it sees.
			PreparePOs(Displayed, Projektvorlagetyp.Typen.Vorarbeiten);
			PreparePOs(Displayed, Projektvorlagetyp.Typen.Rohbau);
			PreparePOs(Displayed, Projektvorlagetyp.Typen.AusbauAussen);
			PreparePOs(Displayed, Projektvorlagetyp.Typen.AusbauInnen);
			Projektverlauf.InitVonIst(Displayed.Projektobjekte);

			txtBreite.Text = DiagramHelper.DAY_WIDTH.ToString();
			}

		/// <summary>
		/// Returns the objects of the checked phases that overlap the selected date range, grouped
		/// in checkbox order. It also copies PV_Beginn/PV_Ende into Draw_Beginn/Draw_Ende, which
		/// Show uses for the bars.
		/// </summary>
		List<Projektobjekt> Filter(List<Projektobjekt> pos)
			{
			//Ungewollte Leistungsbereiche ausfiltern
			var restricted = new List<Projektobjekt>();
			if(chkVorarbeiten.IsChecked.Value) restricted.AddRange(pos.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten));
			if(chkRohbau.IsChecked.Value) restricted.AddRange(pos.Where(c => c.Typ == Projektvorlagetyp.Typen.Rohbau));
			if(chkInnen.IsChecked.Value) restricted.AddRange(pos.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauInnen));
			if(chkAussen.IsChecked.Value) restricted.AddRange(pos.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauAussen));
			// Works on a copy so items can be removed from imZeitraum while restricted is being
			// enumerated. Removing from the list under enumeration would throw.
			var imZeitraum = restricted.Clone().ToList();

			//Zeitraum eingeschränkt?
			if(dtBeginn.SelectedDate != null && dtEnde.SelectedDate != null && dtEnde.SelectedDate <= dtBeginn.SelectedDate)
				{
				// If the end date is on or before the start date, the user is told and all objects
				// of the checked phases are returned without date filtering.
				Message.Msg("Der Filter für das Ende des Zeitraums liegt nicht hinter dem Beginn des Zeitraums." + Environment.NewLine + "Der Datumsfilter wird deshalb ignoriert.");
				return imZeitraum;
				}

			//Einschränkung nach Zeitraum - nur Objekte innerhalb des Zeitraums zulassen
			foreach (var item in restricted)
				{
				item.Draw_Beginn = item.PV_Beginn;
				item.Draw_Ende = item.PV_Ende;

				// An object is kept if it overlaps the range: with a range of days 10 to 20, one
				// ending on day 9 or starting on day 21 is dropped, while one running from day 5
				// to day 12 stays.
				if(dtBeginn.SelectedDate != null)
					if(item.PV_Ende < dtBeginn.SelectedDate.Value)
						imZeitraum.Remove(item);

				if(dtEnde.SelectedDate != null)
					if(item.PV_Beginn > dtEnde.SelectedDate.Value)
						imZeitraum.Remove(item);
				}

			return imZeitraum;
			}

		void ShowProjektinfo(Projekt projekt)
			{
			lblProjektinfo.Content = Displayed.Bezeichnung;
			lblProjektinfo2.Content = "Beginn: " + Displayed.Beginn.Value.ToShortDateString() + ", Ende: " + Displayed.Ende.Value.ToShortDateString();
			}

		public void ShowUncompressed ()
			{
			// Reset first so labels from the previous drawing do not suppress labels in the new
			// one.
			LabelDrawnInLine = new Dictionary<int, bool>();
			// On this early return the diagram is not cleared, so the previous chart stays
			// visible.
			if (!Displayed.Beginn.HasValue || !Displayed.Ende.HasValue || Displayed.Projektobjekte == null || Displayed.Projektobjekte.Count() == 0) return; //Kein Diagramm darstellen

			ShowProjektinfo(Displayed);
			diagram.Items.Clear();

			DiagramHelper.ShowInfoblock(diagram, Displayed, "");

			var pos = Filter(Displayed.Projektobjekte);
			// Nothing is drawn beyond the info block when the filters leave no objects.
			if (pos.Count == 0) return;
			var enddate = pos.OrderBy(c => c.PV_Ende).Last().PV_Ende;
			var beginndate = pos.OrderBy(c => c.PV_Beginn).First().PV_Beginn;
			// Reserves one 20-unit row per filtered object plus a margin: 5 objects give
			// BASELINE_Y = 20 + 5 * 20 = 120.
			DiagramHelper.BASELINE_Y = 20 + pos.Count() * (HEIGHT + Y_OFFSET);
			DiagramHelper.PrepareGantt(diagram, DateTime.Today, enddate, 10 + pos.Count() * (HEIGHT + Y_OFFSET), dtBeginn.SelectedDate, dtEnde.SelectedDate, beginndate);

			int NOW_POSITION = 10;
			int nCounter = 0;
			// Tracks objects already placed, because template siblings are drawn early and would
			// otherwise appear again when the outer loop reaches them.
			var drawn = new Dictionary<Projektobjekt, bool>();
			foreach (var typ in Projektvorlagetyp.AllTypen)
				{
				bool linetoDraw = false;
				foreach(var item in pos.Where(c => c.Typ == typ).OrderBy(c => c.PV_Beginn))
					{
					if(!drawn.ContainsKey(item))
						{
						// Objects with no remaining effort get no row of their own, but still pull
						// in their template siblings below.
						if(item.PV_Restaufwand > 0)
							{
							nCounter++;
							Show(item, Displayed, DateTime.Today, NOW_POSITION, false, true);
							NOW_POSITION += HEIGHT + Y_OFFSET;
							linetoDraw = true;
							drawn.Add(item, true);
							}

						//Vorlageobjekt einfügen auch wenn das Vorlageobjekt keinen Resaufwand mehr hat
						if (item.Vorlageobjekt != null)
							{
							// Draws every other object with the same template ID and floor
							// directly after this one, so template groups stay adjacent regardless
							// of their start dates.
							foreach (var objektGleicherVorlage in pos.Where(c => c.Vorlageobjekt != null && c.Vorlageobjekt.ID == item.Vorlageobjekt.ID && c.Stockwerk == item.Stockwerk).OrderBy(c => c.PV_Beginn))
								{
								if(!drawn.ContainsKey(objektGleicherVorlage))
									{
									if(objektGleicherVorlage.PV_Restaufwand > 0)
										{
										nCounter++;
										Show(objektGleicherVorlage, Displayed, DateTime.Today, NOW_POSITION, false, true);
										NOW_POSITION += HEIGHT + Y_OFFSET;
										drawn.Add(objektGleicherVorlage, true);
										}
									// nCounter counts drawn rows; every third row is followed by a
									// light gray separator line.
									if(nCounter == 3)
										{
										nCounter = 0;
										DiagramHelper.DrawLineFullWidth(diagram, DiagramHelper.BASELINE_Y - NOW_POSITION + Y_OFFSET * 2, Brushes.LightGray, 1);
										}
									}
								}
							}

						if(nCounter == 3)
							{
							nCounter = 0;
							DiagramHelper.DrawLineFullWidth(diagram, DiagramHelper.BASELINE_Y - NOW_POSITION + Y_OFFSET * 2, Brushes.LightGray, 1);
							}
						}
					}

				//Einzug vor Innenausbau
				if(typ != Projektvorlagetyp.Typen.AusbauInnen && linetoDraw)
					DiagramHelper.DrawLineFullWidth(diagram, DiagramHelper.BASELINE_Y - NOW_POSITION + Y_OFFSET * 2, Brushes.LightGray, 1);
				}
			diagram.AutoFitAsync(new Thickness(10), true);
			}

		public void ShowCompressed ()
			{
			// Compressed mode puts all objects sharing a template and floor on one row, so the
			// total height is only known after a first counting pass.
			LabelDrawnInLine = new Dictionary<int, bool>();
			if (!Displayed.Beginn.HasValue || !Displayed.Ende.HasValue || Displayed.Projektobjekte == null || Displayed.Projektobjekte.Count() == 0) return; //Kein Diagramm darstellen
			ShowProjektinfo(Displayed);
			diagram.Items.Clear();

			DiagramHelper.ShowInfoblock(diagram, Displayed, "");
			var pos = Filter(Displayed.Projektobjekte);
			if (pos.Count == 0) return;

			var enddate = pos.OrderBy(c => c.PV_Ende).Last().PV_Ende;
			var beginndate = pos.OrderBy(c => c.PV_Beginn).First().PV_Beginn;

			//Zunächst durchlaufen, nur um die Höhe zu berechnen
			int NOW_POSITION = 10;
			// Maps a (template, floor) pair to the row offset assigned to its first object.
			var drawnheigth = new Dictionary<Tuple<Projektobjekt, int>, int>();
			foreach (var typ in Projektvorlagetyp.AllTypen)
				{
				foreach (var item in pos.Where(c => c.Typ == typ).OrderBy(c => c.Sortiernummer))
					{
					if(item.PV_Restaufwand > 0)
						{
						// Objects without a template always take a new row; objects with a
						// template take one only for the first member of their pair.
						if(item.Vorlageobjekt == null || !drawnheigth.ContainsKey(Tuple.Create(item.Vorlageobjekt, item.Stockwerk)))
							{
							if (item.Vorlageobjekt != null)
								drawnheigth.Add(Tuple.Create(item.Vorlageobjekt, item.Stockwerk), NOW_POSITION);
							NOW_POSITION += HEIGHT + Y_OFFSET;
							}
						}
					}
				}
			// BASELINE_Y must be final before PrepareGantt and before any Show call, since all row
			// positions are measured from it.
			DiagramHelper.BASELINE_Y = NOW_POSITION + 20;
			DiagramHelper.PrepareGantt(diagram, DateTime.Today, enddate, NOW_POSITION, dtBeginn.SelectedDate, dtEnde.SelectedDate, beginndate);

			NOW_POSITION = 10;
			// Cleared so the drawing pass assigns offsets again from 10, in the same sort order as
			// the counting pass.
			drawnheigth.Clear();
			int nCounter = 0;
			foreach (var typ in Projektvorlagetyp.AllTypen)
				{
				bool linetoDraw = false;
				foreach (var item in pos.Where(c => c.Typ == typ).OrderBy(c => c.Sortiernummer))
					{
					if (item.PV_Restaufwand > 0)
						{
						if(item.Vorlageobjekt != null && drawnheigth.ContainsKey(Tuple.Create(item.Vorlageobjekt, item.Stockwerk)))
							{
							// A later member of an existing group is drawn into the group's row;
							// Show adds no second label for that offset.
							Show(item, Displayed, DateTime.Today, drawnheigth[Tuple.Create(item.Vorlageobjekt, item.Stockwerk)], true, false);
							}
						else
							{
							nCounter++;
							Show(item, Displayed, DateTime.Today, NOW_POSITION, true, true);
							if(item.Vorlageobjekt != null)
								drawnheigth.Add(Tuple.Create(item.Vorlageobjekt, item.Stockwerk), NOW_POSITION);
							NOW_POSITION += HEIGHT + Y_OFFSET;
							}
						linetoDraw = true;
						}
					else
						{
						// An object with no remaining effort still reserves a row for its pair if
						// another object of the same template and floor has more than 0.001
						// remaining. Later members with effort then draw into that row.
						if (item.Vorlageobjekt != null && !drawnheigth.ContainsKey(Tuple.Create(item.Vorlageobjekt, item.Stockwerk)) && pos.Where(c => c.ID != item.ID && c.Vorlageobjekt != null
							 && c.Vorlageobjekt.ID == item.Vorlageobjekt.ID && c.Stockwerk == item.Stockwerk && c.PV_Restaufwand > 0.001).ToList().Count() > 0)
							{
							drawnheigth.Add(Tuple.Create(item.Vorlageobjekt, item.Stockwerk), NOW_POSITION);
							NOW_POSITION += HEIGHT + Y_OFFSET;
							}
						}
					//Nach 3 Zeilen ein Trennstrich
					if (nCounter == 3)
						{
						nCounter = 0;
						DiagramHelper.DrawLineFullWidth(diagram, DiagramHelper.BASELINE_Y - NOW_POSITION + Y_OFFSET * 2, Brushes.LightGray, 1);
						}
					}
				//Unterscheid vor Innenausbau
				if (typ != Projektvorlagetyp.Typen.AusbauInnen && linetoDraw)
					{
					// The counter restarts after a phase separator so the next phase's
					// every-third-row lines start fresh.
					nCounter = 0;
					DiagramHelper.DrawLineFullWidth(diagram, DiagramHelper.BASELINE_Y - NOW_POSITION + Y_OFFSET * 2, Brushes.LightGray, 1);
					}
				}
			diagram.AutoFitAsync(new Thickness(10), true);
			}

		/// <summary>
		/// Berechnet aus einem Projektobjekt Startzeit, Iststartzeit, Endzeit und damit die Breite
		/// </summary>
		/// <param name="projekt"></param>
		/// <param name="typ"></param>
		public static void PreparePOs (Bauplanung.Model.Projekt projekt, Projektvorlagetyp.Typen typ)
			{
			// Works only on objects of the given phase; a phase with no objects is left untouched.
			List<Projektobjekt> pos = projekt.Projektobjekte.Where(c => c.Typ == typ).ToList();
			if(pos == null || pos.Count() == 0)
				return;

			// StartVon is the later of today and the phase's planned start, so work still to be
			// scheduled never starts in the past.
			DateTime StartVon = DateTime.Today;

			//Vor dem übergeordneten Projektbeginn? - Es kann auch ein Neufertigstellungsprojekt sein
			if(projekt.BeginnVon(typ) > StartVon)
				StartVon = projekt.BeginnVon(typ);

			//Bei einer Verkettung hier den Ist-Beginn entsprechend zurücksetzen
			switch (typ)
				{
				case Projektvorlagetyp.Typen.Vorarbeiten:
					break;
				case Projektvorlagetyp.Typen.Rohbau:
					// With chaining, the phase cannot start before the predecessor object ends;
					// the delayed start is also written back to the project's PV_BeginnRohbau.
					if (projekt.RohbauVerketten)
						{
						Projektobjekt vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerRohbau).FirstOrDefault();
						if (vorgaenger != null && vorgaenger.PV_Ende > StartVon)
							{
							StartVon = vorgaenger.PV_Ende;
							projekt.PV_BeginnRohbau = StartVon;
							}
						}
					break;
				case Projektvorlagetyp.Typen.AusbauInnen:
					if (projekt.InnenVerketten)
						{
						Projektobjekt vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerInnen).FirstOrDefault();
						if (vorgaenger != null && vorgaenger.PV_Ende > StartVon)
							{
							StartVon = vorgaenger.PV_Ende;
							projekt.PV_BeginnInnenausbau = StartVon;
							}
						}
					break;
				case Projektvorlagetyp.Typen.AusbauAussen:
					if (projekt.AussenVerketten)
						{
						Projektobjekt vorgaenger = projekt.Projektobjekte.Where(c => c.Nummer == projekt.VorgaengerAussen).FirstOrDefault();
						if (vorgaenger != null && vorgaenger.PV_Ende > StartVon)
							{
							StartVon = vorgaenger.PV_Ende;
							projekt.PV_BeginnAussenausbau = StartVon;
							}
						}
					break;
				default:
					break;
				}

			int LaengeStartphase_Tage = projekt.LaengeStartphase(typ);

			//Verspätung in Tagen
			int verspaetung = StartVon.Subtract(projekt.BeginnVon(typ)).Days;

			// Called before BeginnEndeInPOsSetzen, which then receives the start, staff count,
			// capacity adjustments, phase lengths and delay for this phase.
			Projektverlauf.InitVonIst(pos);

			//Eingabewert für den Beginn der soll-Linie immer der verzögerte Start der Vorarbeiten
			Projektverlauf.BeginnEndeInPOsSetzen(projekt, typ, pos, StartVon, projekt.AnzahlMitarbeiter(typ), projekt.Kapaanpassungen, LaengeStartphase_Tage, verspaetung, projekt.LaengeEndephase(typ), projekt.KapaProjektVolllast(typ));
			}

		/// <summary>
		/// Draws one object as bars from Draw_Beginn to Draw_Ende, split at days with no working
		/// hours, plus one label per row offset. Objects with remaining effort below 0.0009 are
		/// skipped entirely.
		/// </summary>
		void Show(Projektobjekt objekt, Projekt projekt, DateTime baseDate, double yOffset, bool compressed, bool mitBeschriftung)
			{
			if (objekt.PV_Restaufwand < 0.0009) return;

			//String für die Projektobjektnummern der Vorgänger aufbauen
			string vorgaengerstring = "";
			if(objekt.Vorgaenger != null && objekt.Vorgaenger.Count() > 0)
				{
				foreach (Projektobjekt o in objekt.Vorgaenger)
					{
					vorgaengerstring += o.Nummer + ", ";
					}
				}
			// Removes the trailing ", " left by the loop, so predecessors 3 and 7 give "3, 7".
			vorgaengerstring = vorgaengerstring.TrimEnd(' ', ',');

			string text = objekt.Bezeichnung + "(" + objekt.Nummer + ")" + Environment.NewLine +
				"Ausführungszeitraum:   " +
				objekt.PV_Beginn.ToString("dd.MM.") + " - " + objekt.PV_Ende.ToString("dd.MM.") + Environment.NewLine +          
				 "Geplant: " + objekt.AufwandSoll.ToString("N2") + Environment.NewLine +
				 "Vorgänger: " + vorgaengerstring;

			DateTime? beginnTeilblock = objekt.Draw_Beginn;

			bool first = true;
			// A day with zero working hours closes the open segment at the day before. The end day
			// closes the final segment with the last argument true. Segments reopen on the next
			// working day.
			foreach (DateTime date in Utils.EachDay(objekt.Draw_Beginn, objekt.Draw_Ende))
				{
				if (beginnTeilblock == null)
					if (Utils.AnzahlArbeitsstunden(date) > 0)
						beginnTeilblock = date;				//Datum einfügen, nur wenn an diesem Tag gearbeitet werden soll

				if (Utils.AnzahlArbeitsstunden(date) == 0 || date == objekt.Draw_Ende)  //Wenn wir irgendwo am Ende der Schleife anlangen, rechtzeitig abbrechen
					{
					if (Utils.AnzahlArbeitsstunden(date) == 0)
						DiagramHelper.ShowBlock(diagram, beginnTeilblock, date.AddDays(-1), objekt, yOffset, text, first, false);
					else
						DiagramHelper.ShowBlock(diagram, beginnTeilblock, date, objekt, yOffset, text, first, true);
					beginnTeilblock = null;	//Datum wieder leer setzen, bis der nächste Teilverlauf beginnt
					// Only the first segment is drawn with first = true.
					first = false;						//Text nur im ersten Block rechts anzeigen
					}
				}

			//Beschriftung
			string beschriftung = objekt.Bezeichnung;
			// In compressed mode, labels with both "Bauteil" and "Stockwerk" keep the text up to
			// the last '(' and from the last "Stockwerk": "Wand (Bauteil A, Stockwerk 2)" becomes
			// "Wand (Stockwerk 2)".
			if (compressed && !string.IsNullOrEmpty(beschriftung) && beschriftung.Contains("Bauteil") && beschriftung.Contains("Stockwerk"))
				beschriftung = beschriftung.Substring(0, beschriftung.LastIndexOf('(')+1) + beschriftung.Substring(beschriftung.LastIndexOf("Stockwerk", beschriftung.Length-1));
			else 
			if (compressed && !string.IsNullOrEmpty(beschriftung) && beschriftung.LastIndexOf('(') != -1)
				beschriftung = beschriftung.Substring(0,beschriftung.LastIndexOf('('));
			
			// The offset is cast to int for the key, so objects on the same row share a single
			// label.
			if(!LabelDrawnInLine.ContainsKey((int)yOffset) || !LabelDrawnInLine[(int)yOffset])
				{
				LabelDrawnInLine[(int)yOffset] = true;
				// The 300-wide label ends at x = 400, left of the bars; its Y is measured upward
				// from BASELINE_Y, so larger offsets appear higher.
				RadDiagramShape shape = new RadDiagramShape { Width = 300, Height = 25, Position = new System.Windows.Point { X = 100, Y = DiagramHelper.BASELINE_Y - yOffset - 5 } };
				shape.Content = beschriftung;
				// Disabled so the label cannot be selected or moved in the diagram.
				shape.IsEnabled = false;

				shape.Background = Brushes.Transparent;
				shape.BorderBrush = Brushes.Transparent;
				shape.Foreground = Brushes.Black;
				shape.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
				shape.Geometry = ShapeFactory.GetShapeGeometry (CommonShapeType.RectangleShape);
				diagram.Items.Add(shape);
				}
			}

		private void Leistungsstand_Click (object sender, RoutedEventArgs e)
			{
			MainWindow.ShowLeistungsstand(Displayed.ID);
			}

		private void Drucken_Click(object sender, RoutedEventArgs e)
			{
			// Prints the diagram at 96 dpi with no margin, titled with the project name.
			diagram.Print(new Telerik.Windows.Controls.Diagrams.RadDiagramPrintSettings(Displayed.Bezeichnung, new Thickness(0), 96));
			}

		private void Drucken2_Click(object sender, RoutedEventArgs e)
			{
			var settings = new Telerik.Windows.Controls.Diagrams.RadDiagramPrintSettings(Displayed.Bezeichnung, new Thickness(0), 96);
			// Prints the same settings through Telerik's diagram Print command instead of calling
			// Print directly.
			Telerik.Windows.Controls.Diagrams.Extensions.DiagramExtensionCommands.Print.Execute(settings, diagram);
			}

		private void Show_Click(object sender, RoutedEventArgs e)
			{
			MainWindow.EditProjekt(Displayed.ID);
			}

		private void Show_SKurve(object sender, RoutedEventArgs e)
			{
			MainWindow.ShowSKurve(Displayed);
			}

		private void Anpassen_Click (object sender, RoutedEventArgs e)
			{
			try
				{
				// A non-numeric or out-of-range entry throws and falls back to 21 units per day.
				DiagramHelper.DAY_WIDTH = Convert.ToInt32(txtBreite.Text);
				}
			catch
				{
				Message.Msg("Der Wert für die Breite für einen Tag kann nicht in eine Zahl umgewandelt werden. Der Standardwert 21 wird verwendet");
				DiagramHelper.DAY_WIDTH = 21;
				}

			// Redraws in the mode chosen by the checkbox, so the new day width and current filters
			// take effect.
			if(chkCompressed.IsChecked.Value)
				ShowCompressed();
			else
				ShowUncompressed();
			diagram.AutoFit (new Thickness(10), true);
			}

		private void Bild_Click(object sender, RoutedEventArgs e)
			{
			// Exports the current diagram as a PNG image through Telerik's Export.
			diagram.Export("png");
			}
		}
	}
