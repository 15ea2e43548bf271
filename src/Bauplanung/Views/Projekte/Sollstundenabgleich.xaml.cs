/*
 * Compares, for each trade, the summed planned hours of own-work activities with an editable
 * calculated figure, and on save scales the activities so their sum moves to that figure. The
 * constructor adds up AufwandSoll over the project's own-work activities that have a trade, giving
 * one row per trade. It drops rows whose sum rounds to zero and binds the rest to the list.
 * Speichern_Click applies the ratio and adds each project object's change in hours to its three
 * totals. One database context opened in the constructor serves until saving or cancelling
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bauplanung.Model;

namespace Bauplanung.Views.Projekte
{
    public partial class Sollstundenabgleich : UserControl
    {
        /// <summary>
        /// Kalkulation starts equal to SollstundenSummeEL; saving treats any difference between the
        /// two as a target to scale to.
        /// </summary>
        private class WerteJeGewerk
        {
            public Gewerk Gewerk { get; set; }
            public decimal SollstundenSummeEL { get; set; }
            public decimal Kalkulation { get; set; }
        }

        /// <summary>
        /// Disposed by both Speichern_Click and Abbrechen_Click, so the control cannot save again
        /// after either.
        /// </summary>
        private DBContext Context { get; set; }
        private long ProjektID { get; set; }

        private List<WerteJeGewerk> WerteJeGewerke { get; set; } = new List<WerteJeGewerk>();

        public Sollstundenabgleich(long projektID)
        {
            InitializeComponent();
            Context = new DBContext();
            ProjektID = projektID;
            Context.Projekte.Where(c => c.ID == projektID).FirstOrDefault();

            foreach (Projektobjekt po in Context.Projektobjekte.Where(c => c.Projekt.ID == projektID))
            {
                foreach (Taetigkeit taetigkeit in Context.Taetigkeiten.Include("Gewerk").Where(c => c.Projektobjekt.ID == po.ID && c.IstEigenleistung && c.Gewerk != null))
                {
                    // Rows are keyed by trade ID across all project objects: activities of 2.5 and
                    // 4 hours in one trade yield a single row with 6.5.
                    var werksatz = WerteJeGewerke.Where(c => c.Gewerk.ID == taetigkeit.Gewerk.ID).FirstOrDefault();
                    if(werksatz == null)
                    {
                        werksatz = new WerteJeGewerk()
                        {
                            Gewerk = taetigkeit.Gewerk
                        };
                        WerteJeGewerke.Add(werksatz);
                    }
                    werksatz.SollstundenSummeEL += (decimal)taetigkeit.AufwandSoll;
                    werksatz.Kalkulation += (decimal)taetigkeit.AufwandSoll;
                }
            }

            // Trades whose sum rounds to zero below are removed here because saving divides by
            // that sum.
            if(WerteJeGewerke.Where(c=>Math.Round(c.SollstundenSummeEL, 1) == 0).Count() > 0)
            {
                Melmelix.Logic.Message.Msg("Alle Gewerke, bei denen die Sollstundensumme (nur Eigenleistung) 0 ist werden in der Tabelle ausgefiltert.");
                WerteJeGewerke = WerteJeGewerke.Where(c => Math.Round(c.SollstundenSummeEL, 1) != 0).ToList();
            }


            // Both values are rounded to one decimal after filtering, so the displayed totals and
            // the saved ratio use the same figures.
            WerteJeGewerke.ForEach(c => c.Kalkulation = Math.Round(c.Kalkulation, 1));
            WerteJeGewerke.ForEach(c => c.SollstundenSummeEL = Math.Round(c.SollstundenSummeEL, 1));

            lstGewerke.ItemsSource = WerteJeGewerke;

            FuelleAnzeigeSummen();            
        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            foreach (var gewerk in WerteJeGewerke.Where(c => c.Kalkulation != c.SollstundenSummeEL))
            {
                // Example: a sum of 40 and a calculation of 50 give 1.25, so an 8-hour activity
                // becomes 10.0. Each activity is rounded on its own, so the new total can miss
                // Kalkulation slightly.
                decimal quotient = gewerk.Kalkulation / gewerk.SollstundenSummeEL;
                foreach (Projektobjekt po in Context.Projektobjekte.Where(c => c.Projekt.ID == ProjektID))
                {
                    double diff = 0;
                    foreach (Taetigkeit taetigkeit in Context.Taetigkeiten.Where(c => c.Gewerk.ID == gewerk.Gewerk.ID && c.Projektobjekt.ID == po.ID && c.IstEigenleistung))
                    {
                        double start = taetigkeit.AufwandSoll;
                        taetigkeit.AufwandSoll = Math.Round(taetigkeit.AufwandSoll * (double)quotient, 1);
                        diff += taetigkeit.AufwandSoll - start;
                    }

                    // diff is the net change of this object's scaled activities, added alike to
                    // its three hour fields so they move together.
                    po.AufwandSoll += diff;
                    po.EigenSollRest += diff;
                    po.EigenSoll += diff;
                }
            }
            // All scaled activities and object totals are written in one SaveChanges before the
            // project is reopened.
            Context.SaveChanges();
            Context.Dispose();
            MainWindow.EditProjekt(ProjektID);
        }

        private void Abbrechen_Click(object sender, RoutedEventArgs e)
        {
            Context.Dispose();
            MainWindow.Clear();
        }

        /// <summary>
        /// The totals refresh when a field loses focus, not on every keystroke.
        /// </summary>
        private void Kalkulation_LostFocus(object sender, RoutedEventArgs e)
        {
            FuelleAnzeigeSummen();
        }

        private void FuelleAnzeigeSummen()
        {
            lblSummen.Content = "Summe Planung: " + Math.Round(WerteJeGewerke.Select(c=>c.SollstundenSummeEL).Sum(), 1) + ", " +
                "Summe Kalkulation: " + Math.Round(WerteJeGewerke.Select(c=>c.Kalkulation).Sum(), 1);

        }
    }
}
