/*
 * Code-behind of a WPF editor for one construction project. Show loads the project, its items
 * (Projektobjekte) and their view models through one long-lived DBContext, then binds them to the
 * head form, the phase grid and the item list. Row edits (insert, move, delete, type change,
 * typing) act on the view-model list and set a dirty flag, while deletions are also staged in the
 * context. Save copies the view models back with ToProjekt, checks for cycles, commits, adds the
 * cross-phase and per-Bauteil predecessor links, commits again and reruns Show. The diagram,
 * S-curve and progress screens open only after CanLeave allows it, and a callback from the
 * activity window recomputes one row's totals and saves.
 */
using Bauplanung.Logic;
using Bauplanung.Model;
using Bauplanung.ViewModel;
using Bauplanung.Views.Projektvorlagen;
using Melmelix.Logic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Bauplanung.Views.Projekte
{
    /// <summary>
    /// Interaction logic for BearbeiteProjekt.xaml
    /// </summary>
    public partial class BearbeiteProjekt : UserControl
    {
        /// <summary>
        /// One context serves the control for its whole life: Show reads through it, Loeschen_Click
        /// and ToProjekt stage changes in it, Save commits them and CanLeave reads its change
        /// tracker.
        /// </summary>
        DBContext Context = new DBContext();

        /// <summary>
        /// Null until Show has run; nearly every handler dereferences it, so they assume Show was
        /// called first.
        /// </summary>
        ProjektVM? Model;
        /// <summary>
        /// Set by typing, adding, moving and combo-box changes, and cleared at the end of Show;
        /// CanLeave reads it alongside the context's own pending changes.
        /// </summary>
        bool ProjektobjekteChanged;

        // Setup View
        public BearbeiteProjekt()
        {
            InitializeComponent();
            Init();
        }

        private void Init()
        {
            // Each time the ListView rebuilds its rows (after every ItemsSource reset in this
            // control) the generator raises StatusChanged, so the row colours are reapplied each
            // time.
            lstProjektobjekte.ItemContainerGenerator
                .StatusChanged += ContainerStatusChanged;
        }

        private void ContainerStatusChanged(object? sender, EventArgs e)
        {
            // Containers exist only once the generator reports ContainersGenerated; earlier states
            // have no rows to colour.
            if (lstProjektobjekte.ItemContainerGenerator.Status
                == GeneratorStatus.ContainersGenerated)
            {
                foreach (ProjektobjektVM poVM in lstProjektobjekte.Items.Cast<ProjektobjektVM>())
                {
                    // A row that is not realised yet has no container and yields null, so it is
                    // skipped.
                    ListViewItem? item = (lstProjektobjekte
                        .ItemContainerGenerator
                        .ContainerFromItem(poVM)) as ListViewItem;

                    if (item != null)
                    {
                        item.Background = (poVM.Color!);
                        // The brush comes from the view model and is forced fully opaque here.
                        item.Background.Opacity = 1;
                    }
                }
            }
        }

        // EVENTS:

        // Show

        public void Show(long projektID)
        {
            // Turns on the wait display; it is switched off only at the end of Show.
            MainWindow.ShowWait(true);

            Projekt projekt = Projekt.DeepRead(Context, projektID);
            // Every user can be chosen as Polier, while the Projektleiter list keeps users whose
            // role is not Polier, including those with no role.
            projekt.AllePolier = Context.Benutzer.ToList();
            projekt.AlleProjektleiter = Context.Benutzer.Where(c => c.Rolle == null || c.Rolle != BenutzerRolle.Polier).ToList();
            Model = new ProjektVM()
            {
                Projekt = projekt,
                Projektobjekte = projekt.Projektobjekte,
                Typen = Context.Projektvorlagetypen.ToList()
            };

            // The own-work actual sums are added up per phase from AufwandSoll * Geleistet / 100,
            // rounded to 2 places for each item. An item whose query throws adds nothing.
            // After saving, Show runs again on the same context and gets the same project object.
            projekt.IstSummeEigenleistungVorarbeiten = projekt.IstSummeEigenleistungRohbau = projekt.IstSummeEigenleistungInnen = projekt.IstSummeEigenleistungAussen = 0;
            // Worked example: an item with own-work activities of 40 h at 25 % and 8 h at 100 %
            // adds round(10 + 8, 2) = 18 to the Vorarbeiten sum. The four loops differ only in the
            // item type and the target property.
            foreach (var po in Context.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten
                && c.Projekt.ID == projekt.ID))
            {
                try
                {
                    Model.Projekt.IstSummeEigenleistungVorarbeiten
                        += Math.Round(Context.Taetigkeiten
                        .Where(c => c.Projektobjekt.ID == po.ID && c.IstEigenleistung)
                        .Select(c => c.AufwandSoll * c.Geleistet / 100)
                        .Sum(), 2);
                }
                catch { }
            }

            foreach (var po in Context.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.Rohbau
                && c.Projekt.ID == projekt.ID))
            {
                try
                {
                    Model.Projekt.IstSummeEigenleistungRohbau
                        += Math.Round(Context.Taetigkeiten
                        .Where(c => c.Projektobjekt.ID == po.ID && c.IstEigenleistung)
                        .Select(c => c.AufwandSoll * c.Geleistet / 100)
                        .Sum(), 2);
                }
                catch { }
            }

            foreach (var po in Context.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauInnen
                && c.Projekt.ID == projekt.ID))
            {
                try
                {
                    Model.Projekt.IstSummeEigenleistungInnen
                        += Math.Round(Context.Taetigkeiten
                        .Where(c => c.Projektobjekt.ID == po.ID && c.IstEigenleistung)
                        .Select(c => c.AufwandSoll * c.Geleistet / 100)
                        .Sum(), 2);
                }
                catch { }
            }

            foreach (var po in Context.Projektobjekte.Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauAussen
                && c.Projekt.ID == projekt.ID))
            {
                try
                {
                    Model.Projekt.IstSummeEigenleistungAussen
                        += Math.Round(Context.Taetigkeiten
                        .Where(c => c.Projektobjekt.ID == po.ID && c.IstEigenleistung)
                        .Select(c => c.AufwandSoll * c.Geleistet / 100)
                        .Sum(), 2);
                }
                catch { }
            }

            // Builds ProjektobjekteVM from the loaded items; the list bindings below depend on it.
            Model.ProjektobjekteToVM();

            // Once performance recording has started, the target-hours reconciliation button is
            // disabled.
            if (Model.Projekt.LeistungserfassungBegonnen)
            {
                btnSollabgleich.IsEnabled = false;
            }

            // Gives the project a reference to the row view models so that bindings under mainGrid
            // can reach the rows through the project.
            Model.Projekt.ProjektobjekteVM = Model.ProjektobjekteVM;
            mainGrid.DataContext = Model.Projekt;
            // After saving, the same project object comes back; clearing first rereads the phase
            // sums. Only their grid: cleared on mainGrid, the emptied lists of the head's combo
            // boxes would write null into Projektleiter and Polier.
            phasenGrid.DataContext = null;
            phasenGrid.DataContext = Model.Projekt;
            // The adjustments list is bound in code, so it changes only when ItemsSource is
            // assigned again, as in LoescheAnpassung_Click.
            lstAnpassungen.ItemsSource = Model.Projekt.Kapaanpassungen;
            lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;
            // The staff-average text boxes are filled by code, not binding, so they must be
            // refreshed after each load.
            DurchschnittlicheAnzahlMitarbeiter();

            // Everything just loaded counts as unchanged; the flag is reset last so that selection
            // events fired during binding do not leave it set.
            ProjektobjekteChanged = false;

            MainWindow.ShowWait(false);
        }

        // Neue Tätigkeiten

        private void NeueTaetigkeitEnde_Click(object sender, RoutedEventArgs e)
        {
            // Appends a row that takes the last row's type, or Vorarbeiten when the list is empty;
            // index -1 makes NeueZeileProjektobjekte append.
            if (Model!.ProjektobjekteVM != null
                && Model.ProjektobjekteVM.Count() > 0)
            {
                var last = Model.ProjektobjekteVM.Last();
                NeueZeileProjektobjekte(-1, last.Typ);
            }
            else
            {
                NeueZeileProjektobjekte(-1, Projektvorlagetyp.Typen.Vorarbeiten);
            }
        }

        private void NeueTaetigkeitVor_Click(object sender, RoutedEventArgs e)
        {
            // The new row is inserted at the selected index, so it lands before the selection.
            int index = lstProjektobjekte.SelectedIndex;

            if (index == -1)
            {
                index = 0;
            }

            // Without a selection the row is appended (index -1) with the first row's type, or
            // Vorarbeiten when there are no rows.
            ProjektobjektVM? poVM = lstProjektobjekte.SelectedItem as ProjektobjektVM;

            if (poVM == null)
            {
                if (Model!.ProjektobjekteVM != null
                    && Model.ProjektobjekteVM.Count() > 0)
                {
                    poVM = Model.ProjektobjekteVM.First();

                    NeueZeileProjektobjekte(-1, poVM.Typ);
                }
                else
                {
                    NeueZeileProjektobjekte(-1, Projektvorlagetyp.Typen.Vorarbeiten);
                }
            }
            else
            {
                NeueZeileProjektobjekte(index, poVM.Typ);
            }
        }

        private void NeueTaetigkeitNach_Click(object sender, RoutedEventArgs e)
        {
            // Same as NeueTaetigkeitVor_Click except that a selected row gets the new row after
            // it.
            int index = lstProjektobjekte.SelectedIndex;

            if (index < 0)
            {
                index = 0;
            }

            ProjektobjektVM? poVM = lstProjektobjekte.SelectedItem as ProjektobjektVM;

            if (poVM == null)
            {
                if (Model!.ProjektobjekteVM != null
                    && Model.ProjektobjekteVM.Count() > 0)
                {
                    poVM = Model.ProjektobjekteVM.First();

                    NeueZeileProjektobjekte(-1, poVM.Typ);
                }
                else
                {
                    NeueZeileProjektobjekte(-1, Projektvorlagetyp.Typen.Vorarbeiten);
                }
            }
            else
            {
                // The index after the selection puts the new row behind it.
                NeueZeileProjektobjekte(index + 1, poVM.Typ);
            }
        }

        /// <summary>
        /// Adds one new row of the given type. Any index that is negative or at least the row count
        /// appends; any other index inserts there and shifts later rows down.
        /// </summary>
        private void NeueZeileProjektobjekte(
            int index,
            Projektvorlagetyp.Typen typ)
        {
            // Detached first so the list does not react while the collection changes; reattaching
            // at the end rebuilds and recolours the rows.
            lstProjektobjekte.ItemsSource = null;

            // The new number is one above the highest in the list, not the count: numbers 3, 7 and
            // 5 give 8, and an empty list gives 1. Gaps left by deletions are never refilled.
            long hoechsteNummer = 0;
            foreach (ProjektobjektVM poVM in Model.ProjektobjekteVM)
            {
                if (poVM.Nummer > hoechsteNummer)
                {
                    hoechsteNummer = poVM.Nummer;
                }
            }

            // A fresh view model has ID 0, which marks it as not yet stored for Taetigkeiten_Click
            // and Loeschen_Click.
            ProjektobjektVM neuesPoVM = new ProjektobjektVM()
            {
                Nummer = hoechsteNummer + 1,
                Typen = Context.Projektvorlagetypen.ToList(),
                Typ = typ
            };

            if (index >= Model.ProjektobjekteVM.Count() || index < 0)
            {
                Model.ProjektobjekteVM.Add(neuesPoVM);
            }
            else
            {
                Model.ProjektobjekteVM.Insert(index, neuesPoVM);
            }
            // Only the flag records the new row; nothing enters the context until ToProjekt runs
            // in Save.
            ProjektobjekteChanged = true;

            lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;
        }

        // Projektablaufdiagramm

        public bool CanLeave()
        {
            // Checks the flag set by typing, adding or moving rows as well as the context's pending
            // changes, since edits made through the view models are not in the context until
            // ToProjekt runs.
            if (ProjektobjekteChanged || Context.ChangeTracker.HasChanges())
            {
                MessageBoxResult result = MessageBox.Show(
                    "Ihre Änderungen wurden noch nicht gespeichert. " +
                    "Möchten Sie das Projekt trotzdem verlassen?" + Environment.NewLine +
                    "Mit 'Ja' verlassen Sie das Projekt ohne Speichern." + Environment.NewLine +
                    "Mit 'Nein' oder 'Abbrechen' bleiben Sie in der Projektbearbeitung.",
                    "Achtung",
                    MessageBoxButton.YesNoCancel);


                // Only Yes leaves; No and Cancel both keep the user on this screen.
                if (result == MessageBoxResult.Yes)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        private void ProjektAblauf_Click(object sender, RoutedEventArgs e)
        {
            // Schauen ob auf einen anderen Bildschirm gewechselt werden darf
            if (!CanLeave())
            {
                return;
            }

            // Reached only when nothing is unsaved or the user chose to drop the changes.
            MainWindow.ShowProjektdiagramm(Model.Projekt);
        }

        // Speichern
        private void ProjektSpeichern_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Saves in a fixed order: copy back, cycle check, commit, add links, commit again, reload.
        /// Both checks stop the save before anything is committed.
        /// </summary>
        private void Save()
        {
            // A false result stops the save with nothing committed.
            if (!Model.ToProjekt(Context))
                return;

            string zykel = "";
            // Zyklenfrei fills zykel with the text shown to the user when the items contain a
            // cycle; the save then stops.
            if (!Zyklen.Zyklenfrei(Model.Projektobjekte, ref zykel))
            {
                Message.Msg(zykel);
                return;
            }

            // Items without activities only produce a message; the save goes on.
            foreach (Projektobjekt po in Model.Projektobjekte)
                if (Context
                    .Taetigkeiten
                    .Where(c => c.Projektobjekt.ID == po.ID)
                    .Count() + Context
                    .Taetigkeiten
                    .Where(c => c.Projektobjekt.ID == po.ID)
                    .Count() == 0)
                {
                    Message.Msg("Für " + po.Bezeichnung
                        + " exisitieren keine Tätigkeiten. Erfassen Sie zum Vorgang"
                        + " mindestens eine Tätigkeit." + Environment.NewLine
                        + "Andernfalls können Sie zu dem Vorgang keinen Fortschritt erfassen.");
                }

            // The first commit stores new items, and the link methods below copy item IDs into the
            // predecessor fields, so the items must be committed before the links are set.
            Context.SaveChanges();

            AbhaengigkeitenFuerTrennungBauteileEinfuegen(
                Model.Projektobjekte,
                Model.Projekt);

            AbhaengigkeitenZwischenSKurvenEinfuegen(
                Model.Projektobjekte,
                Model.Projekt);

            // The second commit stores the predecessor IDs set by the two link methods.
            Context.SaveChanges();

            // Reloads from the same context, which recomputes the phase sums and rebuilds the rows
            // and clears the dirty flag.
            Show(Model.Projekt.ID);
        }

        /// <summary>
        /// For each of the Rohbau, Innen and Aussen phases, when chaining is on and a predecessor
        /// number is set, the first item of that phase gets that item as its predecessor from
        /// another S-curve. In Bauteile 2 and up the same link is repeated between the copies of
        /// the same template objects. When chaining is off or the number is 0, existing links are
        /// left as they are.
        /// </summary>
        public static void AbhaengigkeitenZwischenSKurvenEinfuegen(
            List<Projektobjekt> projektobjekte,
            Projekt projekt)
        {
            if (projekt.VorgaengerRohbau != 0 && projekt.RohbauVerketten)
            {
                // The first Rohbau item in list order, whichever Bauteil it belongs to.
                Projektobjekt? firstInRohbau = projektobjekte
                    .Where(c => c.Typ == Projektvorlagetyp.Typen.Rohbau).FirstOrDefault();

                // The predecessor is looked up by the user-visible Nummer, not by ID; when no item
                // has that number, no Rohbau link is set.
                Projektobjekt? vorgaenger = projektobjekte
                    .Where(c => c.Nummer == projekt.VorgaengerRohbau).FirstOrDefault();

                if (firstInRohbau != null && vorgaenger != null)
                {
                    firstInRohbau.VorgaengerInAnderenSKurven_ID = vorgaenger.ID;

                    if (projekt.AnzahlBauteile > 1)
                    {
                        // Bauteil 1 is not revisited; with AnzahlBauteile 3 the loop runs for i =
                        // 2 and 3.
                        for (int i = 2; i <= projekt.AnzahlBauteile; i++)
                        {
                            // Among the copies of the predecessor's template in Bauteil i, the one
                            // with the highest Nummer is taken: copies numbered 12 and 15 give 15.
                            Projektobjekt? vorgaengerImBauteil = projektobjekte
                                .Where(c => c.Bauteil == i && c.Vorlageobjekt.ID == vorgaenger.Vorlageobjekt.ID)
                                .OrderBy(c => c.Nummer)
                                .LastOrDefault();

                            // The first copy of the first Rohbau item's template in Bauteil i, in
                            // list order.
                            Projektobjekt? erstesImBauteil = projektobjekte
                                .Where(c => c.Bauteil == i && c.Vorlageobjekt.ID == firstInRohbau.Vorlageobjekt.ID)
                                .FirstOrDefault();

                            // A Bauteil lacking either copy keeps its current link.
                            if (erstesImBauteil != null && vorgaengerImBauteil != null)
                            {
                                erstesImBauteil.VorgaengerInAnderenSKurven_ID = vorgaengerImBauteil.ID;
                            }
                        }
                    }
                }
            }

            // Same steps as for Rohbau, with the AusbauInnen type, VorgaengerInnen and
            // InnenVerketten.
            if (projekt.VorgaengerInnen != 0 && projekt.InnenVerketten)
            {
                Projektobjekt? firstInInnen = projektobjekte
                    .Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauInnen).FirstOrDefault();

                Projektobjekt? vorgaenger = projektobjekte
                    .Where(c => c.Nummer == projekt.VorgaengerInnen).FirstOrDefault();

                if (firstInInnen != null && vorgaenger != null)
                {
                    firstInInnen.VorgaengerInAnderenSKurven_ID = vorgaenger.ID;

                    if (projekt.AnzahlBauteile > 1)
                    {
                        for (int i = 2; i <= projekt.AnzahlBauteile; i++)
                        {
                            Projektobjekt? vorgaengerImBauteil = projektobjekte
                                .Where(c => c.Bauteil == i && c.Vorlageobjekt.ID == vorgaenger.Vorlageobjekt.ID)
                                .OrderBy(c => c.Nummer)
                                .LastOrDefault();

                            Projektobjekt? erstesImBauteil = projektobjekte
                                .Where(c => c.Bauteil == i && c.Vorlageobjekt.ID == firstInInnen.Vorlageobjekt.ID)
                                .FirstOrDefault();

                            if (erstesImBauteil != null && vorgaengerImBauteil != null)
                            {
                                erstesImBauteil.VorgaengerInAnderenSKurven_ID = vorgaengerImBauteil.ID;
                            }
                        }
                    }
                }
            }


            // Same steps as for Rohbau, with the AusbauAussen type, VorgaengerAussen and
            // AussenVerketten.
            if (projekt.VorgaengerAussen != 0 && projekt.AussenVerketten)
            {
                Projektobjekt? firstInAussen = projektobjekte
                    .Where(c => c.Typ == Projektvorlagetyp.Typen.AusbauAussen).FirstOrDefault();

                Projektobjekt? vorgaenger = projektobjekte
                    .Where(c => c.Nummer == projekt.VorgaengerAussen).FirstOrDefault();

                if (firstInAussen != null && vorgaenger != null)
                {
                    firstInAussen.VorgaengerInAnderenSKurven_ID = vorgaenger.ID;

                    if (projekt.AnzahlBauteile > 1)
                    {
                        for (int i = 2; i <= projekt.AnzahlBauteile; i++)
                        {
                            Projektobjekt? vorgaengerImBauteil = projektobjekte
                                .Where(c => c.Bauteil == i && c.Vorlageobjekt.ID == vorgaenger.Vorlageobjekt.ID)
                                .OrderBy(c => c.Nummer)
                                .LastOrDefault();

                            Projektobjekt? erstesImBauteil = projektobjekte
                                .Where(c => c.Bauteil == i && c.Vorlageobjekt.ID == firstInAussen.Vorlageobjekt.ID)
                                .FirstOrDefault();

                            if (erstesImBauteil != null && vorgaengerImBauteil != null)
                            {
                                erstesImBauteil.VorgaengerInAnderenSKurven_ID = vorgaengerImBauteil.ID;
                            }
                        }
                    }
                }
            }
        }

        private static void AbhaengigkeitenZwischenSKurvenEinfuegen(
            List<Projektobjekt> projektobjekte, Projekt projekt, Projektvorlagetyp.Typen typ)
        {

        }

        /// <summary>
        /// Chains the Vorarbeiten of consecutive Bauteile: the first Vorarbeiten item of each
        /// Bauteil after the first gets the last one of the Bauteil before it as predecessor. With
        /// one Bauteil, or an offset that is null or not positive, every item's Vorarbeiten
        /// predecessor is reset to 0. The two early returns leave existing links unchanged.
        /// </summary>
        public static void AbhaengigkeitenFuerTrennungBauteileEinfuegen(
            List<Projektobjekt> projektobjekte,
            Projekt projekt)
        {
            if (projekt.AnzahlBauteile > 1)
            {
                if (projekt.VersatzBauteileVorarbeiten != null)
                {
                    if (projekt.VersatzBauteileVorarbeiten > 0)
                    {
                        // Sorted by Sortiernummer so that Last and First below pick the last and
                        // first items in the planned order.
                        List<Projektobjekt> vorarbeitenPOs = projektobjekte.Where(
                            c => c.Typ == Projektvorlagetyp.Typen.Vorarbeiten)
                            .OrderBy(c => c.Sortiernummer).ToList();

                        if (vorarbeitenPOs == null || vorarbeitenPOs.Count() == 0)
                        {
                            return;
                        }

                        // Wenn beginn dach nach ende vorarbeiten, dann warnung dass tage abgezogen werden die nicht da sind.

                        int pauseTage = (int)(projekt.VersatzBauteileVorarbeitenValue * 7 * (projekt.AnzahlBauteile - 1));
                        // The pause is the offset value times 7 days per gap between Bauteile, cut
                        // to whole days: value 2 with 3 Bauteile gives 2 * 7 * 2 = 28 days, and
                        // 1.5 with 2 Bauteile gives 10. If BeginnDach plus the pause reaches
                        // EndeDachAngepasst, no links are added.
                        if (projekt.BeginnDach != null && projekt.EndeDachAngepasst != null && projekt.BeginnDach.Value.AddDays(pauseTage)
                            >= projekt.EndeDachAngepasst)
                        {
                            Message.Msg("Mit den eingegebenen Pausen in den Vorarbeiten bleiben keine Arbeitstage in den Vorarbeiten." + Environment.NewLine
                                + "Die entsprechenden Abhängigkeiten werden nicht in das Projekt eingefügt.");
                            return;
                        }

                        // Pairs each Bauteil with the next: with 3 Bauteile the links are 1 to 2
                        // and 2 to 3.
                        for (int i = 1; i < projekt.AnzahlBauteile; i++)
                        {
                            try
                            {
                                // Last and First throw when a Bauteil has no Vorarbeiten items;
                                // the catch then skips just that pair.
                                Projektobjekt letztesImBauteil = vorarbeitenPOs.Where(c => c.Bauteil == i).Last();
                                Projektobjekt erstesImNaechstenBauteil = vorarbeitenPOs.Where(c => c.Bauteil == i + 1).First();

                                if (letztesImBauteil != null && erstesImNaechstenBauteil != null)
                                {
                                    erstesImNaechstenBauteil.VorgaengerInBTBeiVorarbeiten_ID = letztesImBauteil.ID;
                                }
                            }
                            catch { }
                        }

                        // Returns so that the reset below applies only when no offset is in
                        // effect.
                        return;
                    }
                }
            }

            projektobjekte.ForEach((c) => c.VorgaengerInBTBeiVorarbeiten_ID = 0);
        }

        /// <summary>
        /// Any key press counts as a change, even one that leaves the text as it was.
        /// </summary>
        private void TextBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            ProjektobjekteChanged = true;
        }

        /// <summary>
        /// The staff averages are shown by code, not binding, so they are refreshed when a start or
        /// end date changes.
        /// </summary>
        private void BeginnEnde_SelectedDateChanged(object? sender, SelectionChangedEventArgs e)
        {
            DurchschnittlicheAnzahlMitarbeiter();
        }

        // SKurve
        private void ProjektSKurve_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Schauen ob auf einen anderen Bildschirm gewechselt werden darf
            if (!CanLeave())
            {
                return;
            }

            // Reached only when nothing is unsaved or the user chose to drop the changes.
            MainWindow.ShowSKurve(Model.Projekt);
        }

        // Zur Leistungserfassung

        private void Leistungsstand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Schauen ob auf einen anderen Bildschirm gewechselt werden darf
            if (!CanLeave())
            {
                return;
            }

            // Reached only when nothing is unsaved or the user chose to drop the changes.
            MainWindow.ShowLeistungsstand(Model.Projekt.ID);
        }

        // Kapazitätsanpassungen

        private void NeueAnpassung_Click(object sender, RoutedEventArgs e)
        {
            // Opens the adjustment editor without CanLeave, so unsaved edits here are not asked
            // about.
            MainWindow.EditKapaanpassung(Model.Projekt.ID);
        }

        private void BearbeiteAnpassung_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no adjustment is selected.
            ProjektKapaanpassung? pka = lstAnpassungen.SelectedItem as ProjektKapaanpassung;
            if (pka != null)
            {
                MainWindow.EditKapaanpassung(Model.Projekt.ID, pka.ID);
            }
        }

        private void LoescheAnpassung_Click(object sender, RoutedEventArgs e)
        {
            ProjektKapaanpassung? anpassung = lstAnpassungen.SelectedItem as ProjektKapaanpassung;
            if (anpassung != null)
            {
                if (MessageBox.Show("Möchten Sie die gewählte Anpassung an der " +
                  "Arbeitszeit wirklich löschen?",
                  "Achtung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // A separate context deletes the adjustment in the database at once,
                    // independent of Save and of the form's own context.
                    using (DBContext context = new DBContext())
                    {
                        ProjektKapaanpassung pka =
                            context.ProjektKapaanpassungen
                            .Where(c => c.ID == anpassung.ID).FirstOrDefault();

                        context.ProjektKapaanpassungen.Remove(pka);
                        context.SaveChanges();
                    }

                    // Detaching and reattaching rebuilds the list from
                    // Model.Projekt.Kapaanpassungen; assigning the same collection again alone
                    // would not refresh it.
                    lstAnpassungen.ItemsSource = null;
                    lstAnpassungen.ItemsSource = Model.Projekt.Kapaanpassungen;
                }
            }

        }

        /// <summary>
        /// The Rohbau predecessor number can be edited only while Rohbau chaining is checked; the
        /// Aussen and Innen handlers below do the same for their fields.
        /// </summary>
        private void chkRohbau_Unchecked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerRohbau.IsEnabled = false;
        }

        private void chkRohbau_Checked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerRohbau.IsEnabled = true;
        }

        private void chkAussen_Unchecked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerAussen.IsEnabled = false;
        }

        private void chkAussen_Checked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerAussen.IsEnabled = true;
        }

        private void chkInnen_Unchecked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerInnen.IsEnabled = false;
        }

        private void chkInnen_Checked(object sender, RoutedEventArgs e)
        {
            txtVorgaengerInnen.IsEnabled = true;
        }

        /// <summary>
        /// Opens the activity editor for the selected row and passes TaetigkeitenBearbeitetCallback
        /// so that the row is updated when editing ends.
        /// </summary>
        private void Taetigkeiten_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM? poVM = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            if (poVM != null)
            {
                // An unsaved row has ID 0 and no stored item its activities could point to.
                if (poVM.ID == 0)
                {
                    Message.Msg("Bitte speichern Sie zuerst Ihr Projekt. Andernfalls können die Tätigkeiten nicht korrekt zugeordnet werden.");
                    return;
                }

                // Both middle flags are the negation of ErfassungMitTagesbericht.
                BearbeiteTaetigkeiten view = new BearbeiteTaetigkeiten(poVM.ID,
                    true, !Model.Projekt.ErfassungMitTagesbericht, !Model.Projekt.ErfassungMitTagesbericht, TaetigkeitenBearbeitetCallback);
                view.Show();
            }

        }

        /// <summary>
        /// Recomputes one item's totals from a fresh context, so it reads what the activity window
        /// stored, then saves the project. Each sum that throws leaves its total at 0.
        /// </summary>
        public void TaetigkeitenBearbeitetCallback(long projektobjektID)
        {
            double eigenSoll = 0;
            double tagesberichteAktuell = 0;
            double aufwandSoll = 0;
            double eigenSollRest = 0;
            double abarbeitungsgrad = 0;

            // Disposed after the sums; the results are copied into the row view model afterwards.
            using (DBContext context = new DBContext())
            {
                try
                {
                    // Planned hours of own-work activities only.
                    eigenSoll = context.Taetigkeiten.Where(
                    c => c.Projektobjekt.ID == projektobjektID && c.IstEigenleistung == true)
                    .Select(c => c.AufwandSoll).Sum();
                }
                catch { }

                try
                {
                    // Hours reported in daily reports for the own-work activities.
                    tagesberichteAktuell = context.Taetigkeiten.Where(
                    c => c.Projektobjekt.ID == projektobjektID && c.IstEigenleistung == true)
                    .Select(c => c.TB_ErbrachteStundenIst).Sum();
                }
                catch { }

                try
                {
                    // Planned hours of all activities, own work or not.
                    aufwandSoll = context.Taetigkeiten.Where(
                    c => c.Projektobjekt.ID == projektobjektID)
                    .Select(c => c.AufwandSoll).Sum();
                }
                catch { }

                var eigenleistungen = context.Taetigkeiten.Where(c => c.Projektobjekt.ID == projektobjektID
                        && c.IstEigenleistung == true);

                foreach (Taetigkeit taetigkeit in eigenleistungen)
                {
                    // Remaining own-work hours: an activity planned at 40 h and 25 % done adds 40
                    // - 10 = 30.
                    eigenSollRest += taetigkeit.AufwandSoll - taetigkeit.AufwandSoll * taetigkeit.Geleistet / 100;
                }

                var taetigkeiten = context.Taetigkeiten.Where(c => c.Projektobjekt.ID == projektobjektID);
                foreach (Taetigkeit taetigkeit in taetigkeiten)
                {
                    // Progress weighted by each activity's share: 50 % done on an activity with
                    // Prozentsatz 20 adds 10. Geleistet is converted to an int before weighting.
                    double geleisteterAnteil = (double)Convert.ToInt32(taetigkeit.Geleistet) * taetigkeit.Prozentsatz / 100;
                    abarbeitungsgrad += geleisteterAnteil;
                }
            }

            // The row with this ID gets all five totals; ItemsSource is reset afterwards so the
            // list shows them.
            Model.ProjektobjekteVM.Where(c => c.ID == projektobjektID).FirstOrDefault().EigenSoll = eigenSoll;
            Model.ProjektobjekteVM.Where(c => c.ID == projektobjektID).FirstOrDefault().AufwandIst = tagesberichteAktuell;
            Model.ProjektobjekteVM.Where(c => c.ID == projektobjektID).FirstOrDefault().EigenSollRest = eigenSollRest;
            Model.ProjektobjekteVM.Where(c => c.ID == projektobjektID).FirstOrDefault().Abarbeitungsgrad = abarbeitungsgrad;
            Model.ProjektobjekteVM.Where(c => c.ID == projektobjektID).FirstOrDefault().AufwandSoll = aufwandSoll;

            lstProjektobjekte.ItemsSource = null;
            lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;

            // Save runs Show again on success, which rebuilds Model; if Save stops early, the list
            // keeps the figures set above.
            Save();

            // Any progress marks recording as begun and locks the reconciliation button. These are
            // set after Save has run, so that Save does not store them.
            if (abarbeitungsgrad > 0)
            {
                this.Model.Projekt.LeistungserfassungBegonnen = true;
                chkLeistungserfassungBegonnen.IsChecked = true;
                btnSollabgleich.IsEnabled = false;
            }
        }

        /// <summary>
        /// An item is deleted only if no history rows exist for it. Its activities and activity
        /// history are removed in the context as well, but they reach the database only on the next
        /// save. A row added since the last save has no stored item and only leaves the list.
        /// </summary>
        private void Loeschen_Click(object sender, RoutedEventArgs e)
        {
            // Rows with history rows cannot be deleted; otherwise the row leaves the list and its
            // stored item, activities and activity history are removed from the context.
            ProjektobjektVM? poVM = lstProjektobjekte.SelectedItem as ProjektobjektVM;

            if (poVM != null)
            {
                // A new row only has the item that a save refused by the cycle check added.
                Projektobjekt? po = poVM.ID == 0 ? poVM.Original : Model.Projektobjekte
                    .Where(c => c.ID == poVM.ID).FirstOrDefault();

                // Any entry in ProjektobjekteHT for the item blocks the deletion.
                if (po != null && Context.ProjektobjekteHT
                    .Where(c => c.ProjektobjektID == po.ID).Count() > 0)
                {
                    Message.Msg("Der Vorgang kann nicht mehr gelöscht werden, da bereits Werte erfasst wurden.");
                    return;
                }

                // Nothing sets ProjektobjekteChanged here; for a stored item, CanLeave sees the
                // pending removals through the change tracker.
                Model.ProjektobjekteVM.Remove(poVM);
                if (po != null)
                {
                    // The activities and history are staged first, then the item is removed from
                    // the context and from the model's item list, so ToProjekt no longer sees it.
                    Context.Taetigkeiten.RemoveRange(
                        Context.Taetigkeiten.Where(c => c.Projektobjekt.ID == po.ID));
                    Context.TaetigkeitHT.RemoveRange(
                        Context.TaetigkeitHT.Where(c => c.Projektobjekt.ID == po.ID));
                    Context.Projektobjekte.Remove(po);
                    Model.Projektobjekte.Remove(po);
                }

                // Detaching and reattaching rebuilds the rows and reapplies their colours.
                lstProjektobjekte.ItemsSource = null;
                lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;
            }
        }

        /// <summary>
        /// Moves the selected row up by moving the row above it down one place: with A, B, C and C
        /// selected, B is removed and inserted at index 2, giving A, C, B.
        /// </summary>
        private void NachOben_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM? poVM = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            int index = lstProjektobjekte.SelectedIndex;

            // The top row cannot move up; without a selection the index is -1 and poVM is null, so
            // nothing happens.
            if (index == 0)
            {
                return;
            }

            if (poVM != null)
            {
                // The row above is read from the ListView's items, which mirror ProjektobjekteVM
                // because the list is its ItemsSource.
                ProjektobjektVM? poVMDarueber = lstProjektobjekte.Items[index - 1] as ProjektobjektVM;
                Model.ProjektobjekteVM.RemoveAt(index - 1);
                Model.ProjektobjekteVM.Insert(index, poVMDarueber);
                ProjektobjekteChanged = true;

                lstProjektobjekte.ItemsSource = null;
                lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;
            }
        }

        /// <summary>
        /// Moves the selected row down one place: with A, B, C and A selected, A is removed and
        /// inserted at index 1, giving B, A, C.
        /// </summary>
        private void NachUnten_Click(object sender, RoutedEventArgs e)
        {
            ProjektobjektVM? poVM = lstProjektobjekte.SelectedItem as ProjektobjektVM;
            int index = lstProjektobjekte.SelectedIndex;

            // The bottom row cannot move down.
            if (index == lstProjektobjekte.Items.Count - 1)
            {
                return;
            }

            if (poVM != null)
            {
                Model.ProjektobjekteVM.RemoveAt(index);
                Model.ProjektobjekteVM.Insert(index + 1, poVM);
                ProjektobjekteChanged = true;

                lstProjektobjekte.ItemsSource = null;
                lstProjektobjekte.ItemsSource = Model.ProjektobjekteVM;
            }
        }

        /// <summary>
        /// A change counts only while the combo box has a source, so selection changes while its
        /// list is empty or being replaced are ignored.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox? cmb = sender as ComboBox;
            if (cmb!.ItemsSource != null)
            {
                ProjektobjekteChanged = true;
            }
        }

        /// <summary>
        /// Empties a field showing "0" on focus so that the user can type a value straight away.
        /// </summary>
        private void TextBox_GotFocus_1(object sender, RoutedEventArgs e)
        {
            TextBox? txt = sender as TextBox;
            if (txt!.Text == "0")
                txt.Text = "";
        }

        /// <summary>
        /// An emptied field falls back to "0", so a numeric field is never left blank.
        /// </summary>
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox? txt = sender as TextBox;
            if (string.IsNullOrEmpty(txt!.Text))
            {
                txt.Text = "0";
            }
        }

        /// <summary>
        /// Shows the average staff counts of the four phases with one decimal; 3 is shown as 3.0,
        /// with the decimal separator of the current culture.
        /// </summary>
        private void DurchschnittlicheAnzahlMitarbeiter()
        {
            this.txtAnzahlMitarbeiterRohbau.Text = this.Model.Projekt.AnzahlMitarbeiterRohbau.ToString("0.0");
            this.txtAnzahlMitarbeiterAussenausbau.Text = this.Model.Projekt.AnzahlMitarbeiterAussenausbau.ToString("0.0");
            this.txtAnzahlMitarbeiterInnenausbau.Text = this.Model.Projekt.AnzahlMitarbeiterInnenausbau.ToString("0.0");
            this.txtAnzahlMitarbeiterDach.Text = this.Model.Projekt.AnzahlMitarbeiterDach.ToString("0.0");
        }

        /// <summary>
        /// Opens the cost calculation of a stored project: an existing one is shown, and when none
        /// exists a dialog lets the user choose a template.
        /// </summary>
        private void SollIst_Click(object sender, RoutedEventArgs e)
        {
            // A project with ID 0 has not been stored, so no cost calculation can refer to it.
            if (Model.Projekt.ID == 0)
            {
                Message.Msg("Kosten können erst angelegt und bearbeitet werden wenn das Projekt gespeichert wurde.");
                return;
            }

            // Nach bestehenden Kostenrechnungen suchen, Wenn vorhanden einfach bearbeiten, sonst Auswahl zwischen Sys- und User-Vorlage

            using (DBContext context = new DBContext())
            {
                // Only the first cost calculation found for the project is used.
                Kostenrechnung? kostenrechnung = context.Kostenrechnungen
                    .Where(c => c.Projekt.ID == Model.Projekt.ID).FirstOrDefault();

                // The template dialog is modal, so this handler waits until it closes.
                if (kostenrechnung == null)
                {
                    Kostenrechnungen.WaehleKostenvorlage waehle =
                        new Kostenrechnungen.WaehleKostenvorlage(Model.Projekt.ID);

                    waehle.ShowDialog();
                }
                else
                {
                    MainWindow.ShowKostenrechnung(kostenrechnung.ID);
                }
            }
        }

        /// <summary>
        /// Starts the target-hours reconciliation, which needs the project's stored ID.
        /// </summary>
        private void AbgleichKalkulation_Click(object sender, RoutedEventArgs e)
        {
            if (Model.Projekt.ID == 0)
            {
                Message.Msg("Die Funktion kann erst ausgeführt werden wenn das Projekt gespeichert wurde.");
                return;
            }

            // Unlike the screens opened after CanLeave, this runs without asking about unsaved
            // edits.
            MainWindow.Sollstundenabgleich(Model.Projekt.ID);
        }
    }
}
