/*
 * Provides an editor for a project template (Projektvorlage) and its ordered list of project
 * objects. Init builds a fresh DBContext, loads or creates the template, wraps it in a
 * BearbeiteProjektvorlageVM and binds it to the grid and list. The button handlers change the view
 * model's collections, and Speichern writes them back, checks them, saves and reloads through
 * Init. Kopieren duplicates the template, its objects, their activities (Tätigkeiten) and the
 * predecessor links, then opens the copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Bauplanung.Model;
using Bauplanung.Logic;
using Melmelix.Logic;
using Xceed.Words.NET;
using Bauplanung.ViewModel;
using System.Data.Entity;

namespace Bauplanung.Views.Projektvorlagen
{
    /// <summary>
    /// Interaktionslogik für BearbeiteProjektvorlage.xaml
    /// </summary>
    public partial class BearbeiteProjektvorlage : UserControl
    {
        /// <summary>
        /// Recreated by every Init call, so after a save any earlier tracked entities belong to a
        /// disposed context.
        /// </summary>
        DBContext Context;
        /// <summary>
        /// View model bound to mainGrid. Replaced on every Init, so handlers must read it again
        /// rather than cache it.
        /// </summary>
        BearbeiteProjektvorlageVM Displayed;

        /// <summary>
        /// Opens the editor on a new, unsaved template, because ID 0 makes Init create one.
        /// </summary>
        public BearbeiteProjektvorlage()
        {
            InitializeComponent();

            Init(0);
        }

        /// <summary>
        /// Opens the editor on the stored template with this ID.
        /// </summary>
        public BearbeiteProjektvorlage(long ID)
        {
            InitializeComponent();

            Init(ID);
        }

        /// <summary>
        /// Lädt die Daten der Vorlage und aller abhängigen Properties sowie die ItemsSource der Comboboxen und den DataContext
        /// </summary>
        void Init(long vorlageID)
        {
            try
            {
                // The previous context is disposed so a reload starts with no tracked changes from
                // earlier edits.
                Context?.Dispose();
                Context = new DBContext();

                // ID 0 means a new template. It is added to the context so the next SaveChanges
                // inserts it and gives it an ID.
                if (vorlageID == 0)
                {
                    Projektvorlage vorlage = new Projektvorlage();
                    Context.Projektvorlagen.Add(vorlage);

                    Displayed = new BearbeiteProjektvorlageVM();
                    Displayed.FromProjektvorlage(vorlage);
                }
                else
                {
                    // Typ and Projektobjekte are loaded with the query. Each object's Vorgaenger
                    // collection is loaded explicitly in the loop below.
                    Projektvorlage vorlage = Context.Projektvorlagen.Include(x => x.Typ).Include(x => x.Projektobjekte) // Eager load
                        .Where(c => c.ID == vorlageID).FirstOrDefault();

                    // If no template is found, the method returns without replacing Displayed or
                    // rebinding the grid.
                    if (vorlage == null)
                    {
                        Message.Msg("Fehler beim Öffnen der Projektvorlage: Projektvorlage nicht gefunden.");
                        return;
                    }

                    foreach (var item in vorlage.Projektobjekte)
                    {
                        Context.Entry(item).Collection(p => p.Vorgaenger).Load(); // Lazy load
                    }

                    Displayed = new BearbeiteProjektvorlageVM();
                    Displayed.FromProjektvorlage(vorlage);

                    lstProjektobjekte.ItemsSource = Displayed.ProjektobjekteVM;
                }

                cmbTyp.ItemsSource = Projektvorlagetyp.All(Context);
                cmbTyp.DisplayMemberPath = "Bezeichnung";

                mainGrid.DataContext = Displayed;
            }
            catch (Exception x)
            {
                Message.Msg("Es ist ein Fehler aufgetreten: ", x);
            }
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            Speichern();
        }

        /// <summary>
        /// Überträgt die Daten aus der Maske in die Datenbank und führt eine Prüfung durch ob alle Tätigkeiten eine Prozentangabe der Gesamtstunden haben
        /// </summary>
        /// <returns>True, wenn der Vorgang der Speicherung fortgesetzt wird</returns>
        private bool Speichern(bool withChecks = true)
        {
            // ToProjektvorlage writes the form values into the tracked entities. A false result
            // stops the save before any check or database write.
            if (!Displayed.ToProjektvorlage(Context))
                return false;

            // withChecks is false only when NeueZeileProjektobjekte saves automatically, so that
            // save skips the percentage, cycle and activity checks.
            if (withChecks)
            {
                double verteiltProzent = 0;
                foreach (var item in Displayed.Projektobjekte)
                {
                    verteiltProzent += item.ProzentGesamtaufwand;
                }
                // Shares of 60 and 50 give 110, so the save is cancelled. Shares of 60 and 30 give
                // 90, which only warns and continues.
                if (verteiltProzent > 100)
                {
                    Message.Msg("Sie haben " + verteiltProzent.ToString("0.00") + "% verteilt. Sie können aber nur 100% verteilen." + Environment.NewLine + "Das Speichern wird abgebrochen.");
                    return false;
                }
                if (verteiltProzent < 100)
                {
                    Message.Msg("Sie haben " + verteiltProzent.ToString("0.00") + "% verteilt. Sie sollten 100% verteilen um Probleme wie Falschberechnungen zu vermeiden.");
                }

                String msg = "";
                // Zyklenfrei fills msg by reference with the text shown when the predecessor links
                // form a cycle. A cycle cancels the save.
                if (!Zyklen.Zyklenfrei(Displayed.Projektobjekte, ref msg))
                {
                    Message.Msg(msg);
                    return false;
                }

                // An object without activities only produces a warning. The save still goes ahead.
                foreach (var po in Displayed.Projektobjekte)
                {
                    if (Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID).Count() + Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID).Count() == 0)
                    {
                        Message.Msg("Für " + po.Bezeichnung + " exisitieren keine Tätigkeiten. Diese Vorlage kann erst in einem Projekt verwendet werden, wenn zu jedem Vorgang eine Tätigkeit erfasst wurde.");
                    }
                }
            }

            Context.SaveChanges();
            // Reloading by ID rebuilds the context and view model, so rows that were just inserted
            // now carry their database IDs.
            Init(Displayed.Projektvorlage.ID);

            return true;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM line = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            if (line != null)
            {
                // ItemsSource is cleared and set again after the change so the list rebuilds its
                // rows from the collection.
                lstProjektobjekte.ItemsSource = null;

                Displayed.ProjektobjekteVM.Remove(line);

                // Only rows that already have an ID, and exactly one matching entity, are also
                // removed from the template's entity collection. New rows exist only in the view
                // model list.
                if (Displayed.Projektobjekte != null && Displayed.Projektobjekte.Count() > 0 && line.ID != 0 && Displayed.Projektobjekte.Where(c => c.ID == line.ID).Count() == 1)
                {
                    Displayed.Projektobjekte.Remove(Displayed.Projektobjekte.Where(c => c.ID == line.ID).FirstOrDefault());
                }

                lstProjektobjekte.ItemsSource = Displayed.ProjektobjekteVM;
            }
        }

        private void Taetigkeiten_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM projektobjekt = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            if (projektobjekt != null)
            {
                // The activity window is opened with the object's database ID, so an unsaved row
                // with ID 0 cannot be given activities.
                if (projektobjekt.ID == 0)
                {
                    Message.Msg("Bitte speichern Sie zuerst Ihre Vorlage. Andernfalls können die Tätigkeiten nicht korrekt zugeordnet werden.");
                    return;
                }

                BearbeiteTaetigkeiten win = new BearbeiteTaetigkeiten(projektobjekt.ID, false, false, false);
                win.Show();
            }
        }

        private void NeueZeile_Click(object sender, RoutedEventArgs e)
        {
            NeueZeileProjektobjekte();
        }

        private void NeueTaetigkeitVor_Click(object sender, RoutedEventArgs e)
        {
            int i = lstProjektobjekte.SelectedIndex;
            // With no selection, the new row is inserted at the top.
            if (i == -1)
            {
                i = 0;
            }
            NeueZeileProjektobjekte(i);
        }

        private void NeueTaetigkeitNach_Click(object sender, RoutedEventArgs e)
        {
            int i = lstProjektobjekte.SelectedIndex;
            // With no selection, the index becomes 1. In an empty list this is past the end, so
            // the new row is appended.
            if (i < 0)
            {
                i = 0;
            }
            NeueZeileProjektobjekte(i + 1);
        }

        private void NachOben_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM projektobjekt = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            int indexRow = lstProjektobjekte.SelectedIndex;
            // The top row cannot move up. With no selection the index is -1 and the item is null,
            // so nothing happens.
            if (indexRow == 0)
            {
                return;
            }
            if (projektobjekt != null)
            {
                ProjektobjektVM projektobjektHigher = lstProjektobjekte.Items[indexRow - 1] as ProjektobjektVM;

                // Moves the row above down instead of moving the selected row up. For [A,B,C] with
                // B selected, removing A gives [B,C] and inserting A at 1 gives [B,A,C].
                Displayed.ProjektobjekteVM.RemoveAt(indexRow - 1);
                Displayed.ProjektobjekteVM.Insert(indexRow, projektobjektHigher);

                lstProjektobjekte.ItemsSource = null;
                lstProjektobjekte.ItemsSource = Displayed.ProjektobjekteVM;
            }
        }

        private void NachUnten_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM projektobjekt = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            int indexRow = lstProjektobjekte.SelectedIndex;
            // The bottom row cannot move down. In an empty list the index -1 equals Count-1, which
            // also returns.
            if (indexRow == (lstProjektobjekte.Items.Count)-1)
            {
                return;
            }
            if (projektobjekt != null)
            {
                // For [A,B,C] with B selected, removing B gives [A,C] and inserting it at 2 gives
                // [A,C,B].
                Displayed.ProjektobjekteVM.RemoveAt(indexRow);
                Displayed.ProjektobjekteVM.Insert(indexRow+1, projektobjekt);

                lstProjektobjekte.ItemsSource = null;
                lstProjektobjekte.ItemsSource = Displayed.ProjektobjekteVM;
            }
        }

        private void NeueZeileProjektobjekte()
        {
            // Any row with ID 0 triggers an unchecked save first, so the rows get IDs before more
            // are added.
            if (Displayed.ProjektobjekteVM.Where(c => c.ID == 0).Count() > 0)
            {
                Message.Msg("Ihre bisherigen Änderungen werden nun automatisch gespeichert um eine Zuordnung der Tätigkeiten herstellen zu können.");
                Speichern(false);
            }

            lstProjektobjekte.ItemsSource = null;

            // The new number is the highest existing Nummer plus one, so numbers 3, 7 and 5 give
            // 8, and an empty list gives 1. Gaps and the row's position do not affect the number.
            long lastNumber = 0;
            foreach (ProjektobjektVM projektobjekt in Displayed.ProjektobjekteVM)
            {
                if (projektobjekt.Nummer > lastNumber)
                {
                    lastNumber = projektobjekt.Nummer;
                }
            }

            ProjektobjektVM p = new ProjektobjektVM();
            p.Nummer = lastNumber + 1;

            Displayed.ProjektobjekteVM.Add(p);

            lstProjektobjekte.ItemsSource = Displayed.ProjektobjekteVM;
        }

        /// <summary>
        /// Same numbering as the overload without an index, but it inserts at a position and does
        /// not save unsaved rows first.
        /// </summary>
        private void NeueZeileProjektobjekte(Int32 index)
        {

            lstProjektobjekte.ItemsSource = null;

            long lastNumber = 0;
            foreach (ProjektobjektVM projektobjekt in Displayed.ProjektobjekteVM)
            {
                if (projektobjekt.Nummer > lastNumber)
                {
                    lastNumber = projektobjekt.Nummer;
                }
            }

            ProjektobjektVM p = new ProjektobjektVM();
            p.Nummer = lastNumber + 1;

            // An index outside 0 to Count-1 appends the row instead of inserting it.
            if (index >= Displayed.ProjektobjekteVM.Count() || index < 0)
            {
                Displayed.ProjektobjekteVM.Add(p);
            }
            else
            {
                Displayed.ProjektobjekteVM.Insert(index, p);
            }

            lstProjektobjekte.ItemsSource = Displayed.ProjektobjekteVM;
        }

        private void Kopieren_Click(object sender, RoutedEventArgs e)
        {
            // The copy is built in the same context and saved with SaveChanges, so pending edits
            // are saved with checks first. A failed check cancels the copy.
            if (Context.ChangeTracker.HasChanges())
            {
                Message.Msg("Ihre bisherigen Änderungen werden nun gespeichert da der Dialog nach dem Kopieren geschlossen und die neue Vorlage geöffnet wird.");
                if (!Speichern())
                {
                    Message.Msg("Das Kopieren wird abgebrochen, da sonst Ihre Änderungen verloren gehen.");
                    return;
                }
            }

            // Speichern may have rerun Init, so Displayed and Context here are the reloaded ones.
            // The cloned template gets an empty object list, which is filled with cloned objects
            // below.
            Projektvorlage vorlageCopy = Displayed.Projektvorlage.CloneDeep();
            vorlageCopy.Projektobjekte = new List<Projektobjekt>();
            vorlageCopy.Bezeichnung = "Kopie von " + vorlageCopy.Bezeichnung;
            // The copy is given the original's Typ object rather than a clone of it.
            vorlageCopy.Typ = Displayed.Projektvorlage.Typ;
            Context.Projektvorlagen.Add(vorlageCopy);

            // Maps each original object to its copy so the predecessor links can be rebuilt once
            // every copy exists.
            Dictionary<Projektobjekt, Projektobjekt> oldProjektobjektsToNew = new Dictionary<Projektobjekt, Projektobjekt>();

            foreach (Projektobjekt po in Displayed.Projektvorlage.Projektobjekte)
            {
                Projektobjekt copyProjektobjekt = po.CloneDeep();
                copyProjektobjekt.Projektvorlage = vorlageCopy;
                // Links are cleared here and rebuilt in the second loop, because a predecessor's
                // copy may not have been created yet.
                copyProjektobjekt.Vorgaenger = new List<Projektobjekt>();
                copyProjektobjekt.Nachfolger = new List<Projektobjekt>();
                vorlageCopy.Projektobjekte.Add(copyProjektobjekt);

                Context.Projektobjekte.Add(copyProjektobjekt);

                oldProjektobjektsToNew.Add(po, copyProjektobjekt);

                // Activities are read with their material and Gewerk and in Sortiernummer order.
                // Each copy points to the same material and Gewerk objects as the original.
                foreach (Taetigkeit t in Context.Taetigkeiten.Include("GewaehltesMaterial").Include("Gewerk").Where(c => c.Projektobjekt.ID == po.ID).OrderBy(c => c.Sortiernummer).ToList())
                {
                    Taetigkeit taetigkeitCopy = t.CloneDeep();
                    taetigkeitCopy.Projektobjekt = copyProjektobjekt;
                    taetigkeitCopy.GewaehltesMaterial = t.GewaehltesMaterial;
                    taetigkeitCopy.Gewerk = t.Gewerk;
                    Context.Taetigkeiten.Add(taetigkeitCopy);
                }

            }

            // Every original link A→B becomes the link A'→B' in both directions: B' is added to
            // A'.Vorgaenger and A' is added to B'.Nachfolger.
            foreach (Projektobjekt po in Displayed.Projektvorlage.Projektobjekte)
            {
                foreach (Projektobjekt vorgaenger in po.Vorgaenger)
                {
                    oldProjektobjektsToNew[po].Vorgaenger.Add(oldProjektobjektsToNew[vorgaenger]);
                    oldProjektobjektsToNew[vorgaenger].Nachfolger.Add(oldProjektobjektsToNew[po]);
                }
            }

            Context.SaveChanges();

            // Opens the saved copy, which has its new ID only after SaveChanges.
            MainWindow.ShowProjektvorlage(vorlageCopy.ID);
        }
    }


}
