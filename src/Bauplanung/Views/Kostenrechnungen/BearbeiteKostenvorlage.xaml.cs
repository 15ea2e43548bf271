/*
 * Edits a cost template: a Kostenrechnung flagged IstVorglage together with its ordered
 * GewerkInProjekt rows. One DBContext lives as long as the control, so rows loaded by the ID
 * constructor stay tracked and Speichern persists their edits and deletions with a single
 * SaveChanges. Gewerke is the list's ItemsSource. Every insert, move or delete renumbers LfdNr
 * from 1 in list order, which is the order in which the ID constructor loads the rows back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Bauplanung.Logic;
using Bauplanung.Model;
using Bauplanung.ViewModel;

using Melmelix.Logic;
using System.Collections.ObjectModel;


namespace Bauplanung.Views.Kostenrechnungen
{
    public partial class BearbeiteKostenvorlage : UserControl
    {

        /// <summary>
        /// Rows shown in lstGewerke; their position in this collection is the source of each row's
        /// LfdNr.
        /// </summary>
        private ObservableCollection<GewerkInProjekt> Gewerke { get; set; }

        private Kostenrechnung Displayed { get; set; }
        /// <summary>
        /// Kept for the control's lifetime and not disposed here, so additions, edits and removals
        /// accumulate until Speichern saves them.
        /// </summary>
        private DBContext Context { get; set; }


        public BearbeiteKostenvorlage()
        {
            InitializeComponent();
            Displayed = new Kostenrechnung
            {
                IstVorglage = true
            };
            Context = new DBContext();
            Gewerke = new ObservableCollection<GewerkInProjekt>();
            lstGewerke.ItemsSource = Gewerke;
            mainGrid.DataContext = Displayed;
        }




        public BearbeiteKostenvorlage(long id)
        {
            InitializeComponent();
            Context = new DBContext();
            Displayed = Context.Kostenrechnungen.Where(c => c.ID == id).FirstOrDefault();
            // Each row then receives the same name-sorted list of trade types.
            Gewerke = new ObservableCollection<GewerkInProjekt>(Context.GewerkeInProjekten.Where(c => c.Kostenrechnung.ID == id).OrderBy(c => c.LfdNr));
            var gewerktypen = Context.Gewerke.OrderBy(c => c.Bezeichnung).ToList();
            Gewerke.ToList().ForEach(c => c.Gewerke = gewerktypen);
            lstGewerke.ItemsSource = Gewerke;
            mainGrid.DataContext = Displayed;
        }



        private void NeueZeileEnde_Click(object sender, RoutedEventArgs e)
        {
            int index = Gewerke.Count();
            NeueZeile(index);
        }

        private void NeueZeileVor_Click(object sender, RoutedEventArgs e)
        {
            int index = lstGewerke.SelectedIndex;
            if (index == -1)
            {
                index = 0;
            }
            NeueZeile(index);
        }

        private void NeueZeileNach_Click(object sender, RoutedEventArgs e)
        {
            int index = lstGewerke.SelectedIndex;
            if (index < 0)
            {
                index = 0;
            }
            // An empty list has no position 1, so the row is then appended.
            NeueZeile(Math.Min(index + 1, Gewerke.Count));
        }


        /// <summary>
        /// Inserts a blank row linked to the displayed template and renumbers all rows; for
        /// example, inserting at 1 into rows A, B gives A = 1, new = 2, B = 3.
        /// </summary>
        private void NeueZeile(int index)
        {
            var neu = new GewerkInProjekt
            {
                Gewerke = Context.Gewerke.OrderBy(c => c.Bezeichnung).ToList(),
                Kostenrechnung = Displayed
            };
            Gewerke.Insert(index, neu);

            int lfd = 1;
            foreach (var item in Gewerke)
            {
                item.LfdNr = lfd;
                lfd++;
            }

        }






        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            // A single row without a chosen trade blocks the whole save.
            if (Gewerke.Where(c => c.Gewerk == null).Any())
            {
                Message.Msg("In einer der Zeilen wurde kein Gewerk gewählt. Bitte füllen Sie dies vor dem Speichern.");
                return;
            }
            // ID 0 marks a template or row not yet stored; these are added to the context, while
            // loaded ones are saved through tracking.
            if (Displayed.ID == 0)
            {
                Context.Kostenrechnungen.Add(Displayed);
            }
            foreach (var item in Gewerke.Where(c => c.ID == 0))
            {
                Context.GewerkeInProjekten.Add(item);
            }
            Context.SaveChanges();
        }




        private void NachOben_Click(object sender, RoutedEventArgs e)
        {
            var index = lstGewerke.SelectedIndex;
            // The first row cannot move up; with no selection, SelectedItem is null and nothing
            // moves.
            if (index == 0)
            {
                return;
            }
            var aktuellesGewerk = lstGewerke.SelectedItem as GewerkInProjekt;
            if (aktuellesGewerk != null)
            {
                // Moves the previous row below the selected one; for example, with the selection
                // at 2, the row at 1 is removed and reinserted at 2, which puts the selected row
                // at 1.
                var vorher = lstGewerke.Items[index - 1] as GewerkInProjekt;
                Gewerke.RemoveAt(index - 1);
                Gewerke.Insert(index, vorher);

                int lfd = 1;
                foreach (var item in Gewerke)
                {
                    item.LfdNr = lfd;
                    lfd++;
                }
            }
        }

        private void NachUnten_Click(object sender, RoutedEventArgs e)
        {
            var index = lstGewerke.SelectedIndex;
            // The last row cannot move down.
            if (index == lstGewerke.Items.Count - 1)
            {
                return;
            }
            var aktuellesGewerk = lstGewerke.SelectedItem as GewerkInProjekt;
            if (aktuellesGewerk != null)
            {
                Gewerke.RemoveAt(index);
                Gewerke.Insert(index + 1, aktuellesGewerk);

                int lfd = 1;
                foreach (var item in Gewerke)
                {
                    item.LfdNr = lfd;
                    lfd++;
                }
            }
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            var aktuellesGewerk = lstGewerke.SelectedItem as GewerkInProjekt;
            if (aktuellesGewerk != null)
            {
                Gewerke.Remove(aktuellesGewerk);
                // Only rows that are already stored are marked for deletion, and the delete
                // reaches the database with Speichern's SaveChanges.
                if (aktuellesGewerk.ID != 0)
                {
                    Context.GewerkeInProjekten.Remove(aktuellesGewerk);
                }
            }

            // Renumbering also runs without a selection, in which case the numbers stay the same.
            int lfd = 1;
            foreach (var item in Gewerke)
            {
                item.LfdNr = lfd;
                lfd++;
            }
        }

    }
}
