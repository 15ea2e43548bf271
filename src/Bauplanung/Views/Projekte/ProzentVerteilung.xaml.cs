/*
 * Collects, for each building part, a number of floors and then a percentage share for every floor
 * of every part, and hands both back through two callbacks. The constructor shows one editable
 * floor-count row per part. Prozent_Click parses those counts and builds a grid with one row per
 * part and one box per floor, each prefilled with an even split, and locks the count inputs.
 * Button_Click reads the grid and checks that the total is close to 100. It then passes the
 * percentages to the first callback and the re-read floor counts to the second, and closes only
 * after both have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bauplanung.Views.Projekte
{
    public partial class ProzentVerteilung : Window
    {
        /// <summary>
        /// Outer list has one entry per part in row order, inner list one box per floor; stays
        /// empty until the grid is built, and is cleared and refilled on every rebuild.
        /// </summary>
        private  List<List<TextBox>> ProzentBoxes = new List<List<TextBox>>();
        /// <summary>
        /// One box per value given to the constructor, in the same order; read both when the grid
        /// is built and on confirm.
        /// </summary>
        private List<TextBox> StockwerkeBoxes = new List<TextBox>();

        public delegate void CallbackProzentWerte(List<List<double>> werte);
        public delegate void CallbackStockwerkeWerte(List<int> werte);

        private CallbackProzentWerte CallbackProzent;
        private CallbackStockwerkeWerte CallbackStockwerke;

        /// <summary>
        /// The list's length fixes the number of parts; each value is the starting floor count
        /// shown for that part.
        /// </summary>
        public ProzentVerteilung(List<int> stockwerke, CallbackProzentWerte callbackProzent, CallbackStockwerkeWerte callbackStockwerke)
        {
            InitializeComponent();
            CallbackProzent = callbackProzent;
            CallbackStockwerke = callbackStockwerke;
            ShowTableStockwerke(stockwerke);
        }

        private void ShowTableStockwerke(List<int> stockwerke)
        {
            // The loop counts from 1 so the label reads "Bauteil 1" for the first entry, which is
            // then at index i-1.
            for (int i = 1; i <= stockwerke.Count(); i++)
            {
                StackPanel spStockwerk = new StackPanel();
                spStockwerk.Orientation = Orientation.Horizontal;

                Label lblStockwerk = new Label()
                {
                    Content = "Bauteil " + i.ToString(),
                    Width = 100,
                    Margin = new Thickness(5, 2, 5, 5)
                };
                spStockwerk.Children.Add(lblStockwerk);

                TextBox txtStockwerk = new TextBox()
                {
                    Text = stockwerke[i-1].ToString(),
                    Width = 120,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    Margin = new Thickness(5, 2, 5, 5)
                };
                StockwerkeBoxes.Add(txtStockwerk);
                spStockwerk.Children.Add(txtStockwerk);

                stpBauteile.Children.Add(spStockwerk);
            }
        }

        /// <summary>
        /// Every floor box is parsed before any control changes, so a single non-integer entry
        /// leaves both the inputs and any existing grid untouched.
        /// </summary>
        private void ShowTableProzent()
        {
            List<int> AnzahlStockwerke = new List<int>();
            try
            {
                foreach (TextBox txt in StockwerkeBoxes)
                {
                    int stockwerk = Convert.ToInt32(txt.Text);
                    AnzahlStockwerke.Add(stockwerk);
                }
            }
            catch
            {
                Melmelix.Logic.Message.Msg("Es können nicht alle Stockwerke-Werte in eine Zahl umgewandelt werden." + Environment.NewLine +
                    "Bitte geben Sie nur ganzzahlige Werte an.");
                return;
            }

            // Without any floor there is nothing to share out; the inputs stay open.
            if (AnzahlStockwerke.Sum() < 1)
            {
                Melmelix.Logic.Message.Msg("Bitte geben Sie mindestens ein Stockwerk an.");
                return;
            }

            // Nothing in this class enables the floor inputs again, so the counts sent on confirm
            // are the ones this grid was built from.
            stpBauteile.IsEnabled = false;
            //Titelzeile
            StackPanel spTitel = new StackPanel()
            {
                Orientation = Orientation.Horizontal
            };
            // The header gets as many floor columns as the largest part has floors; shorter rows
            // simply hold fewer boxes, aligned from the left.
            int MaxStockwerke = AnzahlStockwerke.Max();
            // Every floor of every part starts with the same share of 100. Example: parts with 3
            // and 2 floors give 100 / 5 = 20 in each box; 3 floors in total gives 33.33.
            string gleichVert = Math.Round(100 / (decimal)AnzahlStockwerke.Sum(), 2).ToString();
            Label lblBauteil = new Label()
            {
                Width = 100,
                Margin = new Thickness(5, 2, 5, 5)
            };
            spTitel.Children.Add(lblBauteil);
            for (int i = 1; i <= MaxStockwerke; i++)
            {
                Label lblGeschoss = new Label()
                {
                    Content = "Geschoß " + i.ToString(),
                    Width = 120,
                    Margin = new Thickness(5, 2, 5, 5)
                };
                spTitel.Children.Add(lblGeschoss);
            }
            // Clearing the panel and the box list together lets a repeated click rebuild the grid
            // without leftover rows, resetting every share to the even split.
            stpProzent.Children.Clear();
            ProzentBoxes.Clear();
            stpProzent.Children.Add(spTitel);

            //Prozentzeilen
            for(int i = 1; i <= AnzahlStockwerke.Count(); i++)
            {
                List<TextBox> boxenBauteil = new List<TextBox>();
                StackPanel spBauteil = new StackPanel();
                spBauteil.Orientation = Orientation.Horizontal;
                Label lblZeileBauteil = new Label()
                {
                    Content = "Bauteil " + i.ToString(),
                    Width = 100,
                    Margin = new Thickness(5, 2, 5, 2)
                };
                spBauteil.Children.Add(lblZeileBauteil);

                for (int j = 1; j <= AnzahlStockwerke[i-1];  j++)
                {
                    TextBox txtStockwerk = new TextBox()
                    {
                        Text = gleichVert,
                        Width = 120,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Margin = new Thickness(5, 2, 5, 2)
                    };
                    spBauteil.Children.Add(txtStockwerk);
                    boxenBauteil.Add(txtStockwerk);
                }

                stpProzent.Children.Add(spBauteil);
                ProzentBoxes.Add(boxenBauteil);
            }
        }
        
        /// <summary>
        /// Percentages are checked and delivered before the floor counts are parsed, so the
        /// percentage callback has already run if the floor step then fails.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<List<double>> prozente = new List<List<double>>();
                double Summe = 0;
                foreach (List<TextBox> boxenBauteil in ProzentBoxes)
                {
                    List<double> prozenteBauteil = new List<double>();
                    foreach (TextBox txt in boxenBauteil)
                    {
                        double prozent = Convert.ToDouble(txt.Text);
                        prozenteBauteil.Add(prozent);
                        Summe += prozent;
                    }
                    prozente.Add(prozenteBauteil);
                }

                // The total is rounded to a whole number, and only 99, 100 or 101 pass: three
                // boxes of 33.33 give 99.99, which rounds to 100 and is accepted. Before the grid
                // exists the total is 0, so confirming too early shows this message.
                if (Math.Round(Summe, 0) > 101 || Math.Round(Summe, 0) < 99)
                {
                    Melmelix.Logic.Message.Msg("Bitte verteilen Sie genau 100% auf die Prozentwerte. (Aktuell verteilt: " + Math.Round(Summe, 2).ToString() + ")");
                    return;
                }

                CallbackProzent(prozente);
            }
            catch
            {
                Melmelix.Logic.Message.Msg("Es können nicht alle Prozent-Werte in eine Zahl umgewandelt werden." + Environment.NewLine +
                    "Bitte geben Sie nur Werte der Form Zahl.Zahl an.");
                return;
            }

            // Reaching this point needs a built grid, and the floor inputs were locked when it was
            // built, so these counts match the grid's rows.
            try
            {
                List<int> stockwerke = new List<int>();
                foreach (TextBox txt in StockwerkeBoxes)
                {
                    int stockwerk = Convert.ToInt32(txt.Text);
                    stockwerke.Add(stockwerk);
                }

                CallbackStockwerke(stockwerke);
            }
            catch
            {
                Melmelix.Logic.Message.Msg("Es können nicht alle Stockwerke-Werte in eine Zahl umgewandelt werden." + Environment.NewLine +
                    "Bitte geben Sie nur ganzzahlige Werte an.");
                return;
            }

            // The window closes only when both callbacks have been called.
            Close();
        }

        private void Prozent_Click(object sender, RoutedEventArgs e)
        {
            ShowTableProzent();
        }
    }
}
