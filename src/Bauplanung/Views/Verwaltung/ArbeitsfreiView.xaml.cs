using Melmelix.Logic;
using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bauplanung.Views.Verwaltung
{
    public partial class ArbeitsfreiView : UserControl
    {
        /// <summary>
        /// One context lives as long as the view, so rows edited in the grid stay tracked and are
        /// written by the next SaveChanges.
        /// </summary>
        DBContext Context = new DBContext();

        public ArbeitsfreiView()
        {
            InitializeComponent();

            ReadEntries("Arbeitsfrei");


        }

        private void ReadEntries(string name)
        {
            // Listed properties are hidden in the generated grid; matching is on the property
            // name, so renamed headers below are unaffected.
            var removeHeaders = new List<string>() { "PWD", "CreatedBy", "CreationDate", 
                "ChangedBy", "ChangedDate", "RowVersion", "Number", "ID" };

            if (name == "Arbeitsfrei")
            {
                this.lst.ItemsSource = Context.Arbeitsfrei.OrderBy(c => c.ErsterTag).ToList();
            }

          foreach (DataGridColumn column in this.lst.Columns)
            {
                if (removeHeaders.Contains(column.Header.ToString()))
                    column.Visibility = Visibility.Hidden;

                if (column.Header.ToString() == "ID")
                    column.IsReadOnly = true;

                if (column.Header.ToString() == "Schluessel")
                { 
                    column.Header = "Schlüssel"; 
                    column.Width = new DataGridLength(120);
                }

                if (column.Header.ToString() == "ErsterTag")
                {
                    column.Header = "Erster Tag";
                    column.Width = new DataGridLength(120);
                }

                if (column.Header.ToString() == "LetzterTag")
                {
                    column.Header = "Letzter Tag"; 
                    column.Width = new DataGridLength(120);
                }
            }


        }

        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            var nameTable = "Arbeitsfrei";
                
            foreach (object o in this.lst.Items)
            {
                if (nameTable == "Arbeitsfrei")
                {
                    // New grid rows carry ID 0 and are attached here before validation, so a row
                    // rejected below stays added in the context until a later save.
                    if (o is Arbeitsfrei && ((Arbeitsfrei)o).ID == 0)
                        Context.Arbeitsfrei.Add((Arbeitsfrei)o);

                    var arbeitsfrei = o as Arbeitsfrei;
                    if (arbeitsfrei != null)
                    {
                        // Checking stops at the first period whose last day lies before its first
                        // day, and nothing is saved; equal days, a one-day period, pass.
                        if (arbeitsfrei.LetzterTag < arbeitsfrei.ErsterTag)
                        {
                            Message.Msg("Der letzte Tag '" + arbeitsfrei.LetzterTag.ToString("dd.MM.yyyy") + "' liegt vor dem ersten Tag '" +
                                arbeitsfrei.ErsterTag.ToString("dd.MM.yyyy") + "'.");
                            return;
                        }

                    }

                    // Runs once per grid item, even when the save is later aborted by the date
                    // check.
                    Utils.ResetCache();

                }
            }

            // Reached only if every period passed the date check, so a save writes all rows or
            // none of this batch.
            Context.SaveChanges();
  
        }

        private void lst_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Only non-nullable DateTime columns get the day format; other date types keep the
            // default rendering.
            if (e.PropertyType == typeof(DateTime))
                (e.Column as DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy";
        }

        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            var selectedfrei = this.lst.SelectedItem as Arbeitsfrei;

            if (selectedfrei != null)
            {
                // The source is detached before removal so the grid does not keep showing the
                // removed row; the list is rebuilt after saving.
                this.lst.ItemsSource = null;

                Context.Arbeitsfrei.Remove(selectedfrei);
                Context.SaveChanges();

                this.lst.ItemsSource = Context.Arbeitsfrei.OrderBy(c => c.ErsterTag).ToList();
            }


        }
    }
}
