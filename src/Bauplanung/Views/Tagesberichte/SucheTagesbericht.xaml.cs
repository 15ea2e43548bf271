/*
 * Lets a user pick a project and then list its daily reports, open or start the report for one
 * date, open the reports of a date range, or delete a report. The constructor fills the project
 * box once, and changes to either the project or the date picker both run ShowBySelection, which
 * chooses between listing, opening and creating. Each action opens its own short-lived DBContext.
 * Deleting from the list is allowed only for a project's latest report: it rolls the project's
 * Projektobjekte and Taetigkeiten back to the Vorher_ values kept on the report's copies, then
 * removes the report and its dependent rows. RemoveTagesbericht removes the same rows on a
 * caller's context, without that rollback and without saving.
 */
using System;
using System.Linq;
using Bauplanung.Model;
using Melmelix.Logic;
using System.Windows;
using System.Windows.Controls;
using System.Data.Entity;
using System.Windows.Input;

namespace Bauplanung.Views.Tagesberichte
{
    public partial class SucheTagesbericht : UserControl
    {
        /// <summary>
        /// Loads the selectable projects once, so projects created later only appear when the
        /// control is built again.
        /// </summary>
        public SucheTagesbericht()
        {
            InitializeComponent();
            using (DBContext context = new DBContext())
            {
                // Only projects with ErfassungMitTagesbericht set are offered, sorted by
                // Bezeichnung; both responsible users are included because the role filters below
                // read their IDs after the context is gone.
                var lProjekte = context.Projekte.Include(nameof(Projekt.ZustaendigerPolier)).Include(nameof(Projekt.ZustaendigerProjektleiter)).Where(c => c.ErfassungMitTagesbericht).OrderBy(c => c.Bezeichnung).ToList();
                // A Polier sees only projects where they are ZustaendigerPolier, a Projektleiter
                // only those where they are ZustaendigerProjektleiter; any other role keeps the
                // full list.
                if (MainWindow.AngemeldeterBenutzer.Rolle == BenutzerRolle.Polier)
                {
                    lProjekte = lProjekte.Where(c => c.ZustaendigerPolier != null && c.ZustaendigerPolier.ID == MainWindow.AngemeldeterBenutzer.ID).ToList();
                }
                if (MainWindow.AngemeldeterBenutzer.Rolle == BenutzerRolle.Projektleiter)
                {
                    lProjekte = lProjekte.Where(c => c.ZustaendigerProjektleiter != null && c.ZustaendigerProjektleiter.ID == MainWindow.AngemeldeterBenutzer.ID).ToList();
                }
                cmbProjekt.ItemsSource = lProjekte;
            }
        }

        private void cmbProjekt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowBySelection();
        }

        private void dtDatum_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowBySelection();
        }

        /// <summary>
        /// Without a project nothing happens. Without a date, it lists all reports of the project.
        /// With a date, it opens that day's report, or else starts a new one.
        /// </summary>
        private void ShowBySelection()
        {
            if (cmbProjekt.SelectedItem == null)
                return;

            Projekt projekt = cmbProjekt.SelectedItem as Projekt;

            if (!dtDatum.SelectedDate.HasValue)
            {
                using (DBContext context = new DBContext())
                {
                    lstTagesberichte.ItemsSource = null;
                    // Reports are sorted newest first; Projekt is included so Loeschen_Click can
                    // read selected.Projekt.ID from the list item later.
                    var tagesberichte = context.Tagesberichte.Include(nameof(Tagesbericht.Projekt))
                                                    .Where(c => c.Projekt.ID == projekt.ID)
                                                    .OrderByDescending(c => c.Datum)
                                                    .ToList();
                    lstTagesberichte.ItemsSource = tagesberichte;
                }
            }
            else
			{
                DateTime datum = dtDatum.SelectedDate.Value;
                // A date after today is refused, so neither an existing report is opened nor a new
                // one created for it.
                if (datum > DateTime.Today)
                {
                    Message.Msg("Sie können keinen Tagesbericht für die Zukunft erfassen.");
                    return;
                }
                using (DBContext context = new DBContext())
                {
                    // The match uses exact DateTime equality, so a report is found only if its
                    // Datum equals the picked value exactly.
                    Tagesbericht tagesbericht = context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID && c.Datum == datum).FirstOrDefault();
                    if (tagesbericht != null)
                    {
                        MainWindow.ShowTagesbericht(tagesbericht.ID);
                    }
                    else
                    {
                        // If any report of this project has a later date, no report may be created
                        // for an earlier day. For example, with a report on the 10th, picking the
                        // 8th with no report is refused, while picking the 11th starts a new one.
                        if (context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID && c.Datum > datum).Count() > 0)
                        {
                            Message.Msg($"Es ist bereits ein Tagesbericht nach diesem Datum erfasst.{System.Environment.NewLine}Für dieses Datum kann damit kein Tagesbericht mehr erfasst werden.");
                            return;
                        }
                        MainWindow.NeuerTagesbericht(projekt.ID, datum);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the reports of a project for a date range, after checking that both dates and a
        /// project are chosen and that the range holds at least one report.
        /// </summary>
        private void Zeitraum_Click(object sender, RoutedEventArgs e)
        {
            if (!dtDatumVon.SelectedDate.HasValue || !dtDatumBis.SelectedDate.HasValue)
			{
                Message.Msg("Bitte geben Sie ein Beginn- und ein Endedatum ein.");
                return;
            }
            DateTime datumVon = dtDatumVon.SelectedDate.Value;
            DateTime datumBis = dtDatumBis.SelectedDate.Value;
            Projekt projekt = cmbProjekt.SelectedItem as Projekt;
            if(projekt == null)
			{
                Message.Msg("Bitte wählen Sie ein Projekt.");
                return;
            }
            using (DBContext context = new DBContext())
            {
                // One day is added to the end date before the existence check, so reports on the
                // selected end day also count, but not those of the day after.
                datumBis = datumBis.AddDays(1);
                if (context.Tagesberichte.Where(c => c.Projekt.ID == projekt.ID && c.Datum >= datumVon && c.Datum < datumBis).Count() == 0)
                {
                    Message.Msg("In diesem Zeitraum gibt es keine Tagesberichte.");
                    return;
                }
            }
            // The dates as picked are passed on, not the shifted end date used for the check
            // above.
            MainWindow.ShowTagesbericht(projekt.ID, dtDatumVon.SelectedDate.Value, dtDatumBis.SelectedDate.Value);
        }

        private void lstTagesberichte_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ShowSelected();
        }

        private void Anzeigen_Click(object sender, RoutedEventArgs e)
        {
            ShowSelected();
        }

        /// <summary>
        /// Shared by double-click and the show button; without a selected report it does nothing.
        /// </summary>
        private void ShowSelected()
		{
            var selected = lstTagesberichte.SelectedItem as Tagesbericht;
            if (selected == null)
                return;
            MainWindow.ShowTagesbericht(selected.ID);
        }

        /// <summary>
        /// Marks a report and every row tied to it as removed on the given context; the caller must
        /// call SaveChanges. tagesberichtID is expected to name an existing report. Unlike
        /// Loeschen_Click, it neither checks for later reports nor restores any Vorher_ values.
        /// </summary>
        public static void RemoveTagesbericht(long tagesberichtID, DBContext context)
        {
            var selected = context.Tagesberichte.Include(nameof(Tagesbericht.Projekt)).Where(c => c.ID == tagesberichtID).FirstOrDefault();

            context.PersonalTagesberichte.RemoveRange(context.PersonalTagesberichte.Where(c => c.Tagesbericht.ID == selected.ID));
            context.Fremdfirmen.RemoveRange(context.Fremdfirmen.Where(c => c.Tagesbericht.ID == selected.ID).ToList());
            context.Geraete.RemoveRange(context.Geraete.Where(c => c.Tagesbericht.ID == selected.ID).ToList());
            context.Leistungsgeraete.RemoveRange(context.Leistungsgeraete.Where(c => c.Tagesbericht.ID == selected.ID).ToList());
            
            context.ProjektobjekteHT.RemoveRange(context.ProjektobjekteHT.Where(c => c.Tagesbericht.ID == selected.ID));
            context.TaetigkeitHT.RemoveRange(context.TaetigkeitHT.Where(c => c.Tagesbericht.ID == selected.ID));

            // The Taetigkeiten of each Projektobjekt belonging to the report are removed before
            // the Projektobjekte themselves.
            foreach (Projektobjekt vorgang in context.Projektobjekte.Where(c => c.Tagesbericht.ID == selected.ID))
			{
                context.Taetigkeiten.RemoveRange(context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID));
            }
            context.Projektobjekte.RemoveRange(context.Projektobjekte.Where(c => c.Tagesbericht.ID == selected.ID));

            context.Tagesberichte.Remove(context.Tagesberichte.Where(c => c.ID == selected.ID).FirstOrDefault());
        }

        /// <summary>
        /// Deletes the report selected in the list, undoes its effect on the project's data, saves,
        /// and refreshes the list.
        /// </summary>
        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            var selected = lstTagesberichte.SelectedItem as Tagesbericht;
            if(selected != null)
            {
                using (DBContext context = new DBContext())
                {
                    // Only the project's latest report can be deleted. This keeps the Vorher_
                    // values restored below the ones the live records held just before this
                    // report.
                    if (context.Tagesberichte.Where(c => c.Projekt.ID == selected.Projekt.ID && c.Datum > selected.Datum).Count() > 0)
					{
                        Message.Msg($"Es ist bereits ein weiterer Tagesbericht nach diesem Tagesbericht erfasst worden.{Environment.NewLine}Deshalb kann der Tagesbericht nicht mehr gelöscht werden.");
                        return;
                    }

                    context.PersonalTagesberichte.RemoveRange(context.PersonalTagesberichte.Where(c => c.Tagesbericht.ID == selected.ID));
                    context.Fremdfirmen.RemoveRange(context.Fremdfirmen.Where(c => c.Tagesbericht.ID == selected.ID).ToList());
                    context.Geraete.RemoveRange(context.Geraete.Where(c => c.Tagesbericht.ID == selected.ID).ToList());
                    context.Leistungsgeraete.RemoveRange(context.Leistungsgeraete.Where(c => c.Tagesbericht.ID == selected.ID).ToList());

                    context.ProjektobjekteHT.RemoveRange(context.ProjektobjekteHT.Where(c => c.Tagesbericht.ID == selected.ID));
                    context.TaetigkeitHT.RemoveRange(context.TaetigkeitHT.Where(c => c.Tagesbericht.ID == selected.ID));

                    // Each Projektobjekt of the project is checked for a copy in this report whose
                    // TB_Quelle points back to it. When one is found, the eight Abarbeitungsgrad,
                    // Aufwand, TB_ and EigenSoll fields are reset from that copy's Vorher_ fields.
                    var projekt = context.Projekte.Where(c => c.ID == selected.Projekt.ID).FirstOrDefault();
                    foreach (Projektobjekt vorgang in context.Projektobjekte.Where(c => c.Projekt.ID == projekt.ID))
                    {
                        var source = context.Projektobjekte.Where(c => c.TB_Quelle == vorgang.ID && c.Tagesbericht.ID == selected.ID).FirstOrDefault();
                        if(source != null)
						{
                            vorgang.Abarbeitungsgrad = source.Vorher_Abarbeitungsgrad;
                            vorgang.AufwandIst = source.Vorher_AufwandIst;
                            vorgang.TB_Gesamtsoll = source.Vorher_TB_Gesamtsoll;
                            vorgang.TB_Restsoll = source.Vorher_TB_Restsoll;
                            vorgang.TB_ErbrachteStundenSoll = source.Vorher_TB_ErbrachteStundenSoll;
                            vorgang.TB_ErbrachteStundenIst = source.Vorher_TB_ErbrachteStundenIst;
                            vorgang.EigenSoll = source.Vorher_EigenSoll;
                            vorgang.EigenSollRest = source.Vorher_EigenSollRest;
                        }

                        // The same rollback is done per Taetigkeit: a Taetigkeit of this report
                        // whose TB_Quelle is the live Taetigkeit's ID supplies the Vorher_ values
                        // for Geleistet and the four TB_ fields.
                        foreach (Taetigkeit taetigkeit in context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID))
                        {
                            var kopie = context.Taetigkeiten.Where(c => c.Tagesbericht.ID == selected.ID && c.TB_Quelle == taetigkeit.ID).FirstOrDefault();
                            if(kopie != null)
							{
                                taetigkeit.Geleistet = kopie.Vorher_Geleistet;
                                taetigkeit.TB_Gesamtsoll = kopie.Vorher_TB_Gesamtsoll;
                                taetigkeit.TB_Restsoll = kopie.Vorher_TB_Restsoll;
                                taetigkeit.TB_ErbrachteStundenSoll = kopie.Vorher_TB_ErbrachteStundenSoll;
                                taetigkeit.TB_ErbrachteStundenIst = kopie.Vorher_TB_ErbrachteStundenIst;
                            }
                        }
                    }
                    // Only after the rollback are the report's own Projektobjekte and their
                    // Taetigkeiten removed, because the rollback reads their Vorher_ values.
                    foreach(Projektobjekt vorgang in context.Projektobjekte.Where(c => c.Tagesbericht.ID == selected.ID))
					{
                        context.Taetigkeiten.RemoveRange(context.Taetigkeiten.Where(c => c.Projektobjekt.ID == vorgang.ID));
                    }
                    context.Projektobjekte.RemoveRange(context.Projektobjekte.Where(c => c.Tagesbericht.ID == selected.ID));

                    context.Tagesberichte.Remove(context.Tagesberichte.Where(c => c.ID == selected.ID).FirstOrDefault());

                    // The rollback and all removals are written in this single SaveChanges call.
                    context.SaveChanges();

                    // Refreshes the list after the deletion; a date left in the picker would
                    // otherwise open or create a report instead.
                    dtDatum.SelectedDate = null;
                    ShowBySelection();
                }
            }
        }
    }
}
