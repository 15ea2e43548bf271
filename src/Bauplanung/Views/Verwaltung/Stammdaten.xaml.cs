/*
 * Lets the user pick a master-data table from cmbTablename, shows its rows in the lst DataGrid and
 * writes new and edited rows back through one DBContext that lives as long as the window.
 * ReadEntries loads the chosen table into the grid, hides or renames the generated columns and
 * swaps reference columns for combo boxes fed from the same context. Speichern_Click then adds
 * rows with ID 0 to that context and calls SaveChanges, so rows loaded earlier are saved through
 * the context's own tracking. The menu handlers switch between four panels by collapsing all of
 * them and showing one, and three of them build a fresh view into the chosen panel.
 */
using Bauplanung.Model;
using System;
using System.Collections.Generic;
using System.Data.Entity.Validation;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Bauplanung.Views.Verwaltung
{
    /// <summary>
    /// Interaction logic for Stammdaten.xaml
    /// </summary>
    public partial class Stammdaten
    {
        /// <summary>
        /// Each constant is both the text shown in cmbTablename and the key that ReadEntries and
        /// Speichern_Click switch on, so changing one string changes the menu entry and the
        /// matching together.
        /// </summary>
        private const string EINHEITEN_MATERIAL = "Einheiten Material";
        private const string EINHEITEN_VORHALTEGERAET = "Einheiten Vorhaltegeräte";
        private const string EINHEITEN_LEISTUNGSGERAETE = "Einheiten Leistungsgeräte";
        private const string KONFIGURATION = "Konfiguration";
        private const string GEWERKE = "Gewerke";
        private const string MATERIAL = "Material";
        private const string PERSONAL_TYP = "Personal";
        private const string VORHALTEGERAET_TYP = "Vorhaltegeräte";
        private const string LEISTUNGSGERAETE_TYP = "Leistungsgeräte";
        private const string RECHENBASIS_GEWERK = "Rechenbasis Gewerke";
        /// <summary>
        /// One context for the window's whole lifetime: rows loaded by ReadEntries stay tracked
        /// here, which is what lets Speichern_Click save edits to them without adding them again.
        /// </summary>
        DBContext Context = new DBContext();

        /// <summary>
        /// Fills the table list in the order shown; the constructor itself loads no rows.
        /// </summary>
        public Stammdaten()
        {
            InitializeComponent();
            cmbTablename.Items.Add(KONFIGURATION);
            cmbTablename.Items.Add(EINHEITEN_MATERIAL);
            cmbTablename.Items.Add(EINHEITEN_VORHALTEGERAET);
            cmbTablename.Items.Add(EINHEITEN_LEISTUNGSGERAETE);
            cmbTablename.Items.Add(PERSONAL_TYP);
            cmbTablename.Items.Add(VORHALTEGERAET_TYP);
            cmbTablename.Items.Add(LEISTUNGSGERAETE_TYP);
            cmbTablename.Items.Add(GEWERKE);
            cmbTablename.Items.Add(RECHENBASIS_GEWERK);
            cmbTablename.Items.Add(MATERIAL);
        }

        /// <summary>
        /// Rebuilds the grid for one table name: binds a materialised list of that table's
        /// entities, then adjusts the columns the grid generates for it. A name that matches no
        /// case leaves ItemsSource null and the grid empty. Most tables are sorted by Bezeichnung,
        /// Arbeitsfrei by ErsterTag, and Konfiguration is not sorted.
        /// </summary>
        private void ReadEntries(string name)
        {
            // Clearing source and columns first means no column of the previous table, including
            // the combo box columns inserted further down, is left next to the new ones.
            lst.ItemsSource = null;
            lst.Columns.Clear();
            // This list holds the columns to hide; it is skipped for
            // Vorhaltegeräte and Leistungsgeräte, so the raw Gewerk column stays there and gets
            // swapped for a combo box.
            List<string> hiddenColumns = new List<string> { "PWD", "CreatedBy", "CreationDate", "ChangedBy", "ChangedDate", "RowVersion", "Gewerk", "Number", "ID", "Content", "IstEigenleistungString" };
            switch (name)
            {
                case KONFIGURATION:
                    // Rows whose Schluessel contains HIDDEN never reach the grid, so they can't be
                    // edited here.
                    lst.ItemsSource = Context.Konfiguration.Where(c => !c.Schluessel.Contains("HIDDEN")).ToList();
                    break;
                case "Arbeitsfrei":
                    lst.ItemsSource = Context.Arbeitsfrei.OrderBy(c => c.ErsterTag).ToList();
                    break;
                case EINHEITEN_MATERIAL:
                    lst.ItemsSource = Context.EinheitenMaterial.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case EINHEITEN_VORHALTEGERAET:
                    lst.ItemsSource = Context.EinheitVorhaltegeraete.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case EINHEITEN_LEISTUNGSGERAETE:
                    lst.ItemsSource = Context.EinheitLeistungsgeraete.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case GEWERKE:
                    lst.ItemsSource = Context.Gewerke.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case MATERIAL:
                    lst.ItemsSource = Context.Material.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case PERSONAL_TYP:
                    lst.ItemsSource = Context.PersonalTypen.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case VORHALTEGERAET_TYP:
                    lst.ItemsSource = Context.VorhaltegeraetTypen.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case LEISTUNGSGERAETE_TYP:
                    lst.ItemsSource = Context.LeistungsgeraetTypen.OrderBy(c => c.Bezeichnung).ToList();
                    break;
                case RECHENBASIS_GEWERK:
                    lst.ItemsSource = Context.RechenbasenGewerke.OrderBy(c => c.Bezeichnung).ToList();
                    break;
            }

            // Each variable records a generated column that is swapped for a combo box after the
            // loop; the swap can't happen inside the foreach, since changing lst.Columns while
            // enumerating it would throw.
            DataGridColumn einheitVorhaltegeraet = null;
            DataGridColumn gewerkGeraet = null;
            DataGridColumn istEigenleistung = null;
            DataGridColumn einheitLeistungsgeraet = null;
            DataGridColumn einheitMaterial = null;
            DataGridColumn rechenbasisGewerk = null;

            foreach (DataGridColumn item in lst.Columns)
            {
                // For those two device tables every generated column stays visible, ID included,
                // which the next check still makes read-only.
                if (!name.Equals(VORHALTEGERAET_TYP) && !name.Equals(LEISTUNGSGERAETE_TYP) && hiddenColumns.Contains(item.Header.ToString()))
                {
                    item.Visibility = Visibility.Collapsed;
                }

                // ID is read-only for every table; for all but the two device tables it is also
                // collapsed.
                if (item.Header.ToString() == "ID")
                {
                    item.IsReadOnly = true;
                }
                // The renames give German spellings and, for the key and date columns, a width of
                // 120; each later check compares against the header as changed so far.
                if (item.Header.ToString() == "Schluessel")
                {
                    item.Header = "Schlüssel";
                    item.Width = new DataGridLength(120);
                }

                if (item.Header.ToString() == "ErsterTag")
                {
                    item.Header = "Erster Tag";
                    item.Width = new DataGridLength(120);
                }
                if (item.Header.ToString() == "LetzterTag")
                {
                    item.Header = "Letzter Tag";
                    item.Width = new DataGridLength(120);
                }

                if (item.Header.ToString() == "Kuerzel")
                {
                    item.Header = "Kürzel";
                }
                if (item.Header.ToString() == "RechenbasisEnum")
                {
                    item.Header = "ID der Rechenbasis";
                }

                if (item.Header.ToString() == "Einheitskosten")
                {
                    item.Header = "Einheitskosten (€)";
                }

                // Gewerk is captured only for the two device tables; for any other table it is
                // just collapsed by hiddenColumns.
                if (item.Header.ToString() == "Gewerk" && name.Equals(VORHALTEGERAET_TYP))
                {
                    gewerkGeraet = item;
                }

                if (item.Header.ToString() == "Gewerk" && name.Equals(LEISTUNGSGERAETE_TYP))
                {
                    gewerkGeraet = item;
                }
                
                // IstEigenleistung is captured only for Gewerke, while the three Einheit columns
                // and RechenbasisGewerk are captured for whatever table has them.
                if (item.Header.ToString() == "IstEigenleistung" && name.Equals(GEWERKE))
                {
                    istEigenleistung = item;
                }


                if (item.Header.ToString() == "EinheitVorhaltegeraet")
                {
                    einheitVorhaltegeraet = item;
                }

                if (item.Header.ToString() == "EinheitLeistungsgeraet")
                {
                    einheitLeistungsgeraet = item;
                }

                if (item.Header.ToString() == "EinheitMaterial")
                {
                    einheitMaterial = item;
                }

                if (item.Header.ToString() == "RechenbasisGewerk")
                {
                    rechenbasisGewerk = item;
                }

                // Padding runs last, so every comparison above sees the bare property name; for
                // example Kuerzel ends up as "  Kürzel  ", and the combo box headers below carry
                // the same two spaces to match.
                item.Header = "  " + item.Header?.ToString() + "  ";
            }

            // Each replacement takes the old column's index, removes it and inserts the combo box
            // at that index, so the generated column order stays intact. The choices come from the
            // same Context as the rows.
            if (gewerkGeraet != null)
            {
                DataGridComboBoxColumn gewerkGeraetComboBoxColumn = new DataGridComboBoxColumn { Header = "  Gewerk  ", Width = 200 };
                gewerkGeraetComboBoxColumn.ItemsSource = Context.Gewerke.ToList();
                gewerkGeraetComboBoxColumn.DisplayMemberPath = "Bezeichnung";
                // The chosen Gewerk object is written straight into the row's Gewerk property;
                // DisplayMemberPath only sets the text shown.
                gewerkGeraetComboBoxColumn.SelectedItemBinding = new Binding("Gewerk");
                int idx = lst.Columns.IndexOf(gewerkGeraet);
                lst.Columns.Remove(gewerkGeraet);
                lst.Columns.Insert(idx, gewerkGeraetComboBoxColumn);

            }
            
            if (istEigenleistung != null)
            {
                DataGridComboBoxColumn istEigenleistungComboBoxColumn = new DataGridComboBoxColumn { Header = "  EL/FL  ", Width = 200 };
                // Offers just the two Gewerk constants and binds the chosen string to
                // IstEigenleistungString, whose own generated column is collapsed through
                // hiddenColumns.
                istEigenleistungComboBoxColumn.ItemsSource = new List<String>() { Gewerk.EIGENLEISTUNG, Gewerk.FREMDLEISTUNG };
                istEigenleistungComboBoxColumn.SelectedItemBinding = new Binding("IstEigenleistungString");
                int idx = lst.Columns.IndexOf(istEigenleistung);
                lst.Columns.Remove(istEigenleistung);
                lst.Columns.Insert(idx, istEigenleistungComboBoxColumn);
            }

            if (rechenbasisGewerk != null)
            {
                DataGridComboBoxColumn rechenbasisGewerkComboBoxColumn = new DataGridComboBoxColumn { Header = "  Rechenbasis  ", Width = 300 };
                // The choices are all RechenbasenGewerke rows, unsorted here, unlike the grid for
                // that table.
                rechenbasisGewerkComboBoxColumn.ItemsSource = Context.RechenbasenGewerke.ToList();
                rechenbasisGewerkComboBoxColumn.DisplayMemberPath = "Bezeichnung";
                rechenbasisGewerkComboBoxColumn.SelectedItemBinding = new Binding("RechenbasisGewerk");
                int idx = lst.Columns.IndexOf(rechenbasisGewerk);
                lst.Columns.Remove(rechenbasisGewerk);
                lst.Columns.Insert(idx, rechenbasisGewerkComboBoxColumn);
            }

            // The three Einheit replacements follow the same pattern at width 80, each fed from
            // its own unit table.
            if (einheitVorhaltegeraet != null)
            {
                DataGridComboBoxColumn einheitVorhaltegeraeteComboBoxColumn = new DataGridComboBoxColumn { Header = "  Einheit  ", Width = 80 };
                einheitVorhaltegeraeteComboBoxColumn.ItemsSource = Context.EinheitVorhaltegeraete.ToList();
                einheitVorhaltegeraeteComboBoxColumn.DisplayMemberPath = "Bezeichnung";
                einheitVorhaltegeraeteComboBoxColumn.SelectedItemBinding = new Binding("EinheitVorhaltegeraet");
                int idx = lst.Columns.IndexOf(einheitVorhaltegeraet);
                lst.Columns.Remove(einheitVorhaltegeraet);
                lst.Columns.Insert(idx, einheitVorhaltegeraeteComboBoxColumn);
            }

            if (einheitLeistungsgeraet != null)
            {
                DataGridComboBoxColumn einheitLeistungsgeraeteComboBoxColumn = new DataGridComboBoxColumn { Header = "  Einheit  ", Width = 80 };
                einheitLeistungsgeraeteComboBoxColumn.ItemsSource = Context.EinheitLeistungsgeraete.ToList();
                einheitLeistungsgeraeteComboBoxColumn.DisplayMemberPath = "Bezeichnung";
                einheitLeistungsgeraeteComboBoxColumn.SelectedItemBinding = new Binding("EinheitLeistungsgeraet");
                int idx = lst.Columns.IndexOf(einheitLeistungsgeraet);
                lst.Columns.Remove(einheitLeistungsgeraet);
                lst.Columns.Insert(idx, einheitLeistungsgeraeteComboBoxColumn);
            }

            if (einheitMaterial != null)
            {
                DataGridComboBoxColumn einheitMaterialComboBoxColumn = new DataGridComboBoxColumn { Header = "  Einheit  ", Width = 80 };
                einheitMaterialComboBoxColumn.ItemsSource = Context.EinheitenMaterial.ToList();
                einheitMaterialComboBoxColumn.DisplayMemberPath = "Bezeichnung";
                einheitMaterialComboBoxColumn.SelectedItemBinding = new Binding("EinheitMaterial");
                int idx = lst.Columns.IndexOf(einheitMaterial);
                lst.Columns.Remove(einheitMaterial);
                lst.Columns.Insert(idx, einheitMaterialComboBoxColumn);
            }

        }

        /// <summary>
        /// The pattern match ignores a selection that is not a string, where cmbTablename_Selected
        /// casts instead.
        /// </summary>
        private void Bearbeiten_Click(object sender, RoutedEventArgs e)
        {
            if (cmbTablename.SelectedItem is string name)
            {
                ReadEntries(name);
            }
        }

        /// <summary>
        /// Walks every item in the grid and, by the selected table, adds those with ID 0 to the
        /// context as new rows; rows with another ID came from ReadEntries and are already tracked.
        /// The type checks also skip anything in Items that is not that table's entity, such as the
        /// grid's placeholder for a new row.
        /// </summary>
        private void Speichern_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var curSelItem = cmbTablename.SelectedItem;
                // With no table selected nothing is added or saved.
                if (curSelItem != null)
                {
                    string tabellenname = (string)curSelItem;
                    foreach (var item in lst.Items)
                    {
                        switch (tabellenname)
                        {
                            case KONFIGURATION:
                                if (item is Melmelix.Model.Konfiguration && ((Melmelix.Model.Konfiguration)item).ID == 0)
                                {
                                    Context.Konfiguration.Add((Melmelix.Model.Konfiguration)item);
                                }
                                break;
                            case EINHEITEN_MATERIAL:
                                if (item is EinheitMaterial && ((EinheitMaterial)item).ID == 0)
                                {
                                    Context.EinheitenMaterial.Add((EinheitMaterial)item);
                                }
                                break;
                            case EINHEITEN_VORHALTEGERAET:
                                if (item is EinheitVorhaltegeraet && ((EinheitVorhaltegeraet)item).ID == 0)
                                {
                                    Context.EinheitVorhaltegeraete.Add((EinheitVorhaltegeraet)item);
                                }
                                break;
                            case EINHEITEN_LEISTUNGSGERAETE:
                                if (item is EinheitLeistungsgeraet && ((EinheitLeistungsgeraet)item).ID == 0)
                                {
                                    Context.EinheitLeistungsgeraete.Add((EinheitLeistungsgeraet)item);
                                }
                                break;
                            case GEWERKE:
                                if (item is Gewerk && ((Gewerk)item).ID == 0)
                                {
                                    Context.Gewerke.Add((Gewerk)item);
                                }

                                // Checks every Gewerk the context holds, loaded or added, not only
                                // the current item; a single Kürzel of 8 characters such as
                                // ABCDEFGH stops the method before SaveChanges.
                                if (Context.Gewerke.Local.Where(c => !string.IsNullOrEmpty(c.Kuerzel) && c.Kuerzel.Length > 7).Count() > 0)
                                {
                                    Melmelix.Logic.Message.Msg("Die Kürzel dürfen nur maximal 7 Zeichen haben." + Environment.NewLine + "Das Speichern wird abgebrochen.");
                                    // The rows added above are taken out of the context again, so
                                    // they do not slip into a later save of another table.
                                    foreach (var neu in Context.Gewerke.Local.Where(c => c.ID == 0).ToList())
                                    {
                                        Context.Entry(neu).State = System.Data.Entity.EntityState.Detached;
                                    }
                                    return;
                                }
                                break;
                            case MATERIAL:
                                if (item is Material && ((Material)item).ID == 0)
                                {
                                    Context.Material.Add((Material)item);
                                }
                                break;
                            case PERSONAL_TYP:
                                if (item is PersonalTyp && ((PersonalTyp)item).ID == 0)
                                {
                                    Context.PersonalTypen.Add((PersonalTyp)item);
                                }
                                break;
                            case VORHALTEGERAET_TYP:
                                if (item is VorhaltegeraetTyp && ((VorhaltegeraetTyp)item).ID == 0)
                                {
                                    Context.VorhaltegeraetTypen.Add((VorhaltegeraetTyp)item);
                                }
                                break;
                            case LEISTUNGSGERAETE_TYP:
                                if (item is LeistungsgeraetTyp && ((LeistungsgeraetTyp)item).ID == 0)
                                {
                                    Context.LeistungsgeraetTypen.Add((LeistungsgeraetTyp)item);
                                }
                                break;
                            case RECHENBASIS_GEWERK:
                                if (item is RechenbasisGewerk && ((RechenbasisGewerk)item).ID == 0)
                                {
                                    Context.RechenbasenGewerke.Add((RechenbasisGewerk)item);
                                }
                                break;
                            case "Arbeitsfrei":
                                if (item is Arbeitsfrei && ((Arbeitsfrei)item).ID == 0)
                                {
                                    Context.Arbeitsfrei.Add((Arbeitsfrei)item);
                                }


                                // A LetzterTag even one day before ErsterTag stops the method
                                // before SaveChanges; equal days pass.
                                if(item is Arbeitsfrei af)
                                {
                                    if(af.LetzterTag < af.ErsterTag)
                                    {
                                        Melmelix.Logic.Message.Msg("Der letzte Tag '" + af.LetzterTag.ToString("dd.MM.yyyy") + "' liegt vor dem ersten Tag '" + af.ErsterTag.ToString("dd.MM.yyyy") + ".");
                                        return;
                                    }
                                }

                                // Reached for each Arbeitsfrei row that passes the check, so the
                                // cache is reset before SaveChanges runs.
                                Melmelix.Logic.Utils.ResetCache();
                                break;
                        }
                    }

                    // One SaveChanges covers the whole shared Context, so pending changes from a
                    // table shown earlier are written as well.
                    Context.SaveChanges();
                }
            }
            catch (DbEntityValidationException dbEx)
            {
                string txt = "";
                // Builds one block per failing entity: its type name and state, then one indented
                // line per property error, e.g. "Validation Error: Material Added" followed by "
                // Property Bezeichnung: …".
                foreach (var validationErrors in dbEx.EntityValidationErrors)
                {
                    txt += "Validation Error: " + validationErrors.Entry.Entity.GetType().Name + " " + validationErrors.Entry.State.ToString() + Environment.NewLine;

                    foreach (var validationError in validationErrors.ValidationErrors)
                    {
                        txt += "      Property " + validationError.PropertyName + ": " + validationError.ErrorMessage + Environment.NewLine;
                    }
                }

                // One message lists every failing entity.
                Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: " + Environment.NewLine + txt);
            }
            catch (Exception ex)
            {
                // Any other failure, including one from SaveChanges, is reported with the full
                // exception text and not rethrown.
                Melmelix.Logic.Message.Msg("Es ist ein Fehler aufgetreten: " + Environment.NewLine + ex.ToString());
            }
        }


        /// <summary>
        /// Reloads on every selection; the cast relies on each entry being a string, as the
        /// constructor adds them.
        /// </summary>
        private void cmbTablename_Selected(object sender, RoutedEventArgs e)
        {
            var curSelItem = cmbTablename.SelectedItem;
            if (curSelItem != null)
            {
                ReadEntries((string)curSelItem);
            }
        }

        /// <summary>
        /// The four panels share one place in the window; each menu handler collapses all of them
        /// first and then shows at most one.
        /// </summary>
        private void MakeAllGridInvisible()
        {
            grdStammdaten.Visibility = Visibility.Collapsed;
            grdArbeitszeiten.Visibility = Visibility.Collapsed;
            grdArbeitsfrei.Visibility = Visibility.Collapsed;
            grdBenutzer.Visibility = Visibility.Collapsed;
        }

        private void Konfiguration_Click(object sender, RoutedEventArgs e)
        {
            MakeAllGridInvisible();
            grdStammdaten.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Only hides every panel; this handler does no database work.
        /// </summary>
        private void SaveDB_Click(object sender, RoutedEventArgs e)
        {
            MakeAllGridInvisible();
        }

        private void Arbeitszeiten_Click(object sender, RoutedEventArgs e)
        {
            MakeAllGridInvisible();
            grdArbeitszeiten.Visibility = Visibility.Visible;
            grdArbeitszeiten.Children.Clear();
            // Each click replaces any earlier view with a new one around a newly constructed
            // Tagesarbeitszeit.
            grdArbeitszeiten.Children.Add(new Tagesarbeitszeiten(new Tagesarbeitszeit()));
        }

        private void lst_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Generated DateTime columns show day.month.year; DateTime? properties don't match
            // this type check and keep the default format.
            if (e.PropertyType == typeof(DateTime))
                (e.Column as DataGridTextColumn).Binding.StringFormat = "dd.MM.yyyy";
        }

        /// <summary>
        /// Like Arbeitszeiten, the Arbeitsfrei and Benutzer panels get a freshly built view on each
        /// click.
        /// </summary>
        private void Arbeitsfrei_Click(object sender, RoutedEventArgs e)
        {
            MakeAllGridInvisible();
            grdArbeitsfrei.Visibility = Visibility.Visible;
            grdArbeitsfrei.Children.Clear();
            grdArbeitsfrei.Children.Add(new Verwaltung.ArbeitsfreiView());

        }

        private void Benutzer_Click(object sender, RoutedEventArgs e)
        {
            MakeAllGridInvisible();
            grdBenutzer.Visibility = Visibility.Visible;
            grdBenutzer.Children.Clear();
            grdBenutzer.Children.Add(new Verwaltung.BenutzerListe());

        }
    }

}
