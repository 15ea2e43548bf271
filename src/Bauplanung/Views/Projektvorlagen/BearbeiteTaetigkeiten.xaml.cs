/*
 * Lets the user edit the tasks (Taetigkeiten) of one project object in a window that keeps its own
 * DBContext for its whole lifetime. The constructor loads the object and its tasks into that
 * context and binds the list. Add and remove change both the bound list and the context. On save,
 * task percentages are either checked (effort hidden) or derived from the planned effort. If
 * requested, history copies of changed tasks are queued. One SaveChanges then writes everything,
 * and the optional callback receives the object ID.
 */
using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Melmelix.Logic.Message;

namespace Bauplanung.Views.Projektvorlagen
{
    /// <summary>
    /// Interaktionslogik für BearbeiteTaetigkeiten.xaml
    /// </summary>
    public partial class BearbeiteTaetigkeiten : System.Windows.Window
    {
        /// <summary>
        /// Called after a successful save with the ID of the edited project object.
        /// </summary>
        public delegate void TaetigkeitenBearbeitetCallback(long projektobjektID);
        private Bauplanung.Model.DBContext Context { get; set; }
        private Projektobjekt Projektobjekt { get; set; }
        private List<Taetigkeit> Taetigkeiten { get; set; }
        private TaetigkeitenBearbeitetCallback Callback { get; set; }
        private bool AufwandSichtbar { get; set; }
        private bool HistorieSpeichern { get; set; }
        private bool IstwerteEditierbar { get; set; }

        public BearbeiteTaetigkeiten(long projektobjektID, bool aufwandSichtbar, bool istwerteEditierbar, bool historieSpeichern, TaetigkeitenBearbeitetCallback callback = null)
        {
            InitializeComponent();

            Context = new Bauplanung.Model.DBContext();
            // Nothing uses the tracked tasks once the window is closed by save or cancel.
            Closed += (s, e) => Context.Dispose();
            Callback = callback;
            HistorieSpeichern = historieSpeichern;
            IstwerteEditierbar = istwerteEditierbar;
            AufwandSichtbar = aufwandSichtbar;

            // Loaded through the window's context so that later edits are tracked and written by
            // the single SaveChanges in Speichere_Click.
            Projektobjekt = Context.Projektobjekte.Where(c => c.ID == projektobjektID).FirstOrDefault();
            Taetigkeiten = Context.Taetigkeiten.Include(nameof(Taetigkeit.GewaehltesMaterial)).Include(nameof(Taetigkeit.Gewerk)).Where(c => c.Projektobjekt.ID == projektobjektID).OrderBy(c => c.Sortiernummer).ToList();

            bool aufwandIsReadOnly = false;
            // Once work has started on the object (Abarbeitungsgrad above zero), tasks become
            // read-only and adding or removing tasks is disabled.
            if (Projektobjekt.Abarbeitungsgrad > 0) { aufwandIsReadOnly = true; btnNeu.IsEnabled = false; btnRemove.IsEnabled = false; }
            var gewerke = Context.Gewerke.OrderBy(c => c.Kuerzel).ToList();
            var materialien = Context.Material.Include(nameof(Material.EinheitMaterial)).OrderBy(c => c.Bezeichnung).ToList();
            // Each task gets a reference to the same ordered Gewerke and Materialien lists, so the
            // database is queried only once for all of them.
            Taetigkeiten.ForEach(c => { c.Gewerke = gewerke; });
            Taetigkeiten.ForEach(c => { c.IsReadOnly = aufwandIsReadOnly; });
            Taetigkeiten.ForEach(c => { c.Materialien = materialien; });
            Taetigkeiten.ForEach(c => { c.IstwerteEditierbar = istwerteEditierbar; });

            // With effort hidden, the user types percentages directly. With effort shown, the
            // percent column goes away and Speichere_Click computes the percentages from
            // AufwandSoll.
            if (!AufwandSichtbar)
            {
                grdTaetigkeiten.Columns.Remove(clmAufwandSoll);
                grdTaetigkeiten.Columns.Remove(clmAufwandIst);
                grdTaetigkeiten.Columns.Remove(clmAufwandErledigt);
                grdTaetigkeiten.Columns.Remove(clmIstmenge);
            }
            else
            {
                grdTaetigkeiten.Columns.Remove(clmProzent);
            }

            // The plain List does not notify the view, so add and remove reassign ItemsSource to
            // refresh it.
            lstTaetigkeiten.ItemsSource = Taetigkeiten;

            if (Taetigkeiten != null && Taetigkeiten.Count() > 0)
                lstTaetigkeiten.SelectedIndex = 0;
        }

        private void Speichere_Click(object sender, RoutedEventArgs e)
        {
            if (!AufwandSichtbar)
            { if (!ProzentOK()) return; }
            else
            {
                double gesamtSoll = 0;
                // Local holds the entities tracked by the context, including tasks added in this
                // window. If summing fails, gesamtSoll stays 0 and the even split below is used.
                try { gesamtSoll = Context.Taetigkeiten.Local.Where(c => c.Projektobjekt.ID == Projektobjekt.ID).Sum(c => c.AufwandSoll); } catch (Exception) { }
                int summe = 0;
                int taetigkeitenCount = Context.Taetigkeiten.Local.Where(c => c.Projektobjekt.ID == Projektobjekt.ID).Count();
                foreach (Taetigkeit t in Context.Taetigkeiten.Local.Where(c => c.Projektobjekt.ID == Projektobjekt.ID))
                {
                    // Example: planned efforts 1, 1 and 1 give 33 each, so summe is 99.
                    if (gesamtSoll > 0) { t.Prozentsatz = (int)Math.Round(((t.AufwandSoll / gesamtSoll) * 100), 0); }
                    else { t.Prozentsatz = 100 / taetigkeitenCount; }
                    summe += t.Prozentsatz;
                }
                // Any rounding remainder goes to the first task; in the examples it becomes 34 and
                // the total is 100.
                if (summe != 100 && summe != 0)
                {
                    var ersteTaetigkeit = Context.Taetigkeiten.Local.Where(c => c.Projektobjekt.ID == Projektobjekt.ID).FirstOrDefault();
                    ersteTaetigkeit.Prozentsatz = ersteTaetigkeit.Prozentsatz + 100 - summe;
                }
            }

            // This must run before SaveChanges, because saving resets entity states to Unchanged
            // and the state check would then find nothing.
            if (HistorieSpeichern)
                CreateHistoryEntries();

            Context.SaveChanges();

            if (Callback != null)
                Callback.Invoke(Projektobjekt.ID);

            this.Close();
        }

        /// <summary>
        /// Besides checking that the percentages add up to exactly 100, this also fills
        /// TB_Gesamtsoll and TB_Restsoll on every task, even when the check fails. Example:
        /// AufwandSoll 10 with Geleistet 40 gives a Restsoll of 6.
        /// </summary>
        private bool ProzentOK()
        {
            int summe = 0;
            foreach (Taetigkeit t in Taetigkeiten)
            {
                summe += t.Prozentsatz;
                t.TB_Gesamtsoll = t.AufwandSoll;
                t.TB_Restsoll = Math.Round(t.AufwandSoll * (100 - t.Geleistet) / 100, 2);
            }

            if (summe != 100)
            {
                Msg("Bitte verteilen Sie genau 100 Prozent auf die Tätigkeiten.");
                return false;
            }
            return true;
        }

        // creates new history entries if an update in fields that need to be tracked has occured
        private void CreateHistoryEntries()
        {
            // A separate context queries the database, so the lookup is not answered from the
            // entities tracked by Context. The history rows themselves are added to Context and
            // saved with the tasks.
            using (var db = new Bauplanung.Model.DBContext())
            {
                // Tasks with ID 0 were added in this window and have no stored record yet.
                foreach(var item in Taetigkeiten.Where(c => c.ID != 0))
                {
                    // data has not been updated if equality is true
                    if (Context.Entry(item).State != System.Data.Entity.EntityState.Unchanged)
                    {
                        // an update has occured when the old record in the database has been found
                        if (db.Taetigkeiten.Where(c => c.ID == item.ID).FirstOrDefault() != null)
                        {
                            // create new history entry
                            var newEntry = Melmelix.Logic.Utils.CopyFlat<Taetigkeit, TaetigkeitHT>(item);
                            newEntry.GueltigAb = DateTime.Now;
                            newEntry.TaetigkeitID = item.ID;
                            Context.TaetigkeitHT.Add(newEntry);
                        }
                    }
                }
            }
        }

        private void NeueTaetigkeit_Click(object sender, RoutedEventArgs e)
        {
            // New tasks are not marked IsReadOnly. They get freshly queried Gewerke and
            // Materialien lists instead of the lists shared in the constructor.
            lstTaetigkeiten.ItemsSource = null;
            Taetigkeit t = new Taetigkeit()
            {
                Projektobjekt = Projektobjekt,
                Gewerke = Context.Gewerke.OrderBy(c => c.Kuerzel).ToList(),
                Materialien = Context.Material.Include(nameof(Material.EinheitMaterial)).OrderBy(c => c.Bezeichnung).ToList(),
                IstwerteEditierbar = IstwerteEditierbar
            };

            Taetigkeiten.Add(t);
            // Tracking the task in the context puts it into the Local set that Speichere_Click
            // uses for the percentages, and makes SaveChanges insert it.
            Context.Taetigkeiten.Add(t);
            lstTaetigkeiten.ItemsSource = Taetigkeiten;
        }

        private void TaetigkeitLoeschen_Click(object sender, RoutedEventArgs e)
        {
            if(lstTaetigkeiten.SelectedItem is Taetigkeit t)
            {
                lstTaetigkeiten.ItemsSource = null;
                Taetigkeiten.Remove(t);
                // Removing it from the context marks it for deletion on save, and it no longer
                // appears in Local.
                Context.Taetigkeiten.Remove(t);
                lstTaetigkeiten.ItemsSource = Taetigkeiten;
            }
        }
    }
}
