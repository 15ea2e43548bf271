using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Bauplanung.Model;
using Melmelix.Model;
using static Bauplanung.Model.Projektvorlagetyp;

namespace Bauplanung.Logic
{
    /// <summary>
    /// Builds the data a new database needs before first use: phase types, calculation bases,
    /// trades, staff types, units, working hours, the first user, the phase settings and one
    /// project template per phase plus a cost template. It runs inside the migration seed, before
    /// the main window exists, so it uses its own context and no UI helpers.
    /// </summary>
    public static class ExecuteSQL
    {
        /// <summary>
        /// Called only while no project template exists. The master data is written only into
        /// empty tables, so a database whose templates were all deleted gets new templates without
        /// a second set of everything else.
        /// </summary>
        public static void GrunddatenAnlegen()
        {
            using (DBContext db = new DBContext())
            {
                // NeuesProjekt, Leistungsstand and Kapaanpassung look these four up by Typ; there is
                // no row for Typen.Projekt.
                var typen = Fuellen(db, db.Projektvorlagetypen,
                    new Projektvorlagetyp { Typ = Typen.Vorarbeiten, Bezeichnung = "Vorarbeiten" },
                    new Projektvorlagetyp { Typ = Typen.Rohbau, Bezeichnung = "Rohbau" },
                    new Projektvorlagetyp { Typ = Typen.AusbauAussen, Bezeichnung = "Ausbau außen" },
                    new Projektvorlagetyp { Typ = Typen.AusbauInnen, Bezeichnung = "Ausbau innen" });

                var rechenbasen = Fuellen(db, db.RechenbasenGewerke,
                    new RechenbasisGewerk { RechenbasisEnum = RechenbasisEnum.Standard, Bezeichnung = "Nach Stunden" },
                    new RechenbasisGewerk { RechenbasisEnum = RechenbasisEnum.Gesamtprojekt_F3, Bezeichnung = "Gesamtprojekt" },
                    new RechenbasisGewerk { RechenbasisEnum = RechenbasisEnum.AnfangEndeRohbau_F0, Bezeichnung = "Projektbeginn bis Ende Rohbau" },
                    new RechenbasisGewerk { RechenbasisEnum = RechenbasisEnum.NurRohbau_F1, Bezeichnung = "Nur Rohbau" },
                    new RechenbasisGewerk { RechenbasisEnum = RechenbasisEnum.RohbauBisEndeInnenAusbau_F2, Bezeichnung = "Rohbau bis Ende Innenausbau" });

                var gewerke = Fuellen(db, db.Gewerke, new (string Kuerzel, string Bezeichnung, bool Eigen, RechenbasisEnum Basis)[]
                {
                    ("BE", "Baustelleneinrichtung", true, RechenbasisEnum.Gesamtprojekt_F3),
                    ("KRAN", "Kran und Geräte", true, RechenbasisEnum.AnfangEndeRohbau_F0),
                    ("ERD", "Erdarbeiten", false, RechenbasisEnum.Standard),
                    ("ROH", "Maurer- und Betonarbeiten", true, RechenbasisEnum.Standard),
                    ("GER", "Gerüst", false, RechenbasisEnum.NurRohbau_F1),
                    ("DACH", "Dacharbeiten", false, RechenbasisEnum.Standard),
                    ("FAS", "Fenster und Fassade", false, RechenbasisEnum.Standard),
                    ("TGA", "Haustechnik", false, RechenbasisEnum.Standard),
                    ("TRO", "Trockenbau", true, RechenbasisEnum.Standard),
                    ("MAL", "Maler und Bodenbelag", false, RechenbasisEnum.Standard),
                }.Select(g => new Gewerk { Kuerzel = g.Kuerzel, Bezeichnung = g.Bezeichnung, IstEigenleistung = g.Eigen, RechenbasisGewerk = rechenbasen.FirstOrDefault(r => r.RechenbasisEnum == g.Basis) }).ToArray());

                Fuellen(db, db.PersonalTypen,
                    new PersonalTyp { Kuerzel = "PO", Bezeichnung = "Polier", Einheitskosten = 55m },
                    new PersonalTyp { Kuerzel = "FA", Bezeichnung = "Facharbeiter", Einheitskosten = 45m },
                    new PersonalTyp { Kuerzel = "HE", Bezeichnung = "Helfer", Einheitskosten = 35m });

                Fuellen(db, db.EinheitenMaterial, new[] { "Stück", "m", "m²", "m³", "kg", "t" }.Select(b => new EinheitMaterial { Bezeichnung = b }).ToArray());
                Fuellen(db, db.EinheitVorhaltegeraete, new[] { "Tag", "Woche", "Monat" }.Select(b => new EinheitVorhaltegeraet { Bezeichnung = b }).ToArray());
                Fuellen(db, db.EinheitLeistungsgeraete, new[] { "Stunde", "Tag" }.Select(b => new EinheitLeistungsgeraet { Bezeichnung = b }).ToArray());

                // The empty password is set at the first login.
                Fuellen(db, db.Benutzer, new Benutzer { Kennung = "admin", Name = "Administrator", Aktiv = true, Rolle = BenutzerRolle.Admin, PWD = "" });

                // Tagesarbeitszeit.ArbeitszeitFuerTag reads the rows by position, Monday first. Each
                // row is saved on its own so that the IDs, and with them the order, run from Monday
                // to Sunday.
                if (!db.Arbeitszeiten.Any())
                {
                    string[] tage = { "Montag", "Dienstag", "Mittwoch", "Donnerstag", "Freitag", "Samstag", "Sonntag" };
                    for (int i = 0; i < tage.Length; i++)
                    {
                        db.Arbeitszeiten.Add(new Tagesarbeitszeit { Tag = tage[i], Arbeitszeit = TimeSpan.FromHours(i < 5 ? 8 : 0) });
                        db.SaveChanges();
                    }
                }

                // NeuesProjekt reads these without a warning and takes 0 when a key is missing.
                foreach (var (schluessel, hilfe) in new[]
                {
                    (Konfiguration.VorarbeitenStartPhase, Konfiguration.VorarbeitenStartPhaseHelp),
                    (Konfiguration.VorarbeitenEndePhase, Konfiguration.VorarbeitenEndePhaseHelp),
                    (Konfiguration.RohbauStartPhase, Konfiguration.RohbauStartPhaseHelp),
                    (Konfiguration.RohbauEndePhase, Konfiguration.RohbauEndePhaseHelp),
                    (Konfiguration.AussenStartPhase, Konfiguration.AussenStartPhaseHelp),
                    (Konfiguration.AussenEndePhase, Konfiguration.AussenEndePhaseHelp),
                    (Konfiguration.InnenStartPhase, Konfiguration.InnenStartPhaseHelp),
                    (Konfiguration.InnenEndePhase, Konfiguration.InnenEndePhaseHelp),
                })
                {
                    if (!db.Konfiguration.Any(c => c.Schluessel == schluessel))
                        db.Konfiguration.Add(new Konfiguration { Schluessel = schluessel, Beschreibung = hilfe, Wert = "5" });
                }

                // One template per phase. Work item shares add up to 100, and so do the activity
                // shares of each work item; every work item follows the one before it. Activities
                // name their trade by Kuerzel.
                var vorlagen = new (Typen Typ, string Bezeichnung, (string Bezeichnung, double Prozent, (string Bezeichnung, string Gewerk, int Prozent)[] Taetigkeiten)[] Objekte)[]
                {
                    (Typen.Vorarbeiten, "Vorarbeiten Standard", new[]
                    {
                        ("Baustelleneinrichtung", 30.0, new[] { ("Baustelle einrichten", "BE", 70), ("Kran aufstellen", "KRAN", 30) }),
                        ("Erdarbeiten", 70.0, new[] { ("Baugrube ausheben", "ERD", 80), ("Arbeitsraum verfüllen", "ERD", 20) }),
                    }),
                    (Typen.Rohbau, "Rohbau Massivbau", new[]
                    {
                        ("Wände", 55.0, new[] { ("Mauerwerk erstellen", "ROH", 80), ("Gerüst stellen", "GER", 20) }),
                        ("Decke", 45.0, new[] { ("Schalung und Bewehrung", "ROH", 60), ("Beton einbringen", "ROH", 40) }),
                    }),
                    (Typen.AusbauAussen, "Außenausbau Standard", new[]
                    {
                        ("Dach", 40.0, new[] { ("Dachstuhl und Eindeckung", "DACH", 100) }),
                        ("Fenster und Fassade", 60.0, new[] { ("Fenster einbauen", "FAS", 40), ("Fassade erstellen", "FAS", 60) }),
                    }),
                    (Typen.AusbauInnen, "Innenausbau Standard", new[]
                    {
                        ("Rohinstallation", 30.0, new[] { ("Elektro- und Sanitärinstallation", "TGA", 100) }),
                        ("Trockenbau", 40.0, new[] { ("Wände und Decken beplanken", "TRO", 100) }),
                        ("Oberflächen", 30.0, new[] { ("Malerarbeiten", "MAL", 60), ("Bodenbelag", "MAL", 40) }),
                    }),
                };
                foreach (var v in vorlagen)
                {
                    var vorlage = new Projektvorlage { Bezeichnung = v.Bezeichnung, Typ = typen.First(c => c.Typ == v.Typ), Projektobjekte = new List<Projektobjekt>() };
                    db.Projektvorlagen.Add(vorlage);
                    Projektobjekt vorgaenger = null;
                    foreach (var o in v.Objekte)
                    {
                        int nummer = vorlage.Projektobjekte.Count + 1;
                        var objekt = new Projektobjekt { Bezeichnung = o.Bezeichnung, ProzentGesamtaufwand = o.Prozent, Nummer = nummer, Sortiernummer = nummer, Typ = v.Typ, Projektvorlage = vorlage, Vorgaenger = new List<Projektobjekt>() };
                        if (vorgaenger != null)
                            objekt.Vorgaenger.Add(vorgaenger);
                        vorlage.Projektobjekte.Add(objekt);
                        vorgaenger = objekt;

                        int sortiernummer = 1;
                        foreach (var t in o.Taetigkeiten)
                        {
                            // A trade the user has since renamed or removed falls back to the first one.
                            var gewerk = gewerke.FirstOrDefault(g => g.Kuerzel == t.Gewerk) ?? gewerke.First();
                            db.Taetigkeiten.Add(new Taetigkeit { Bezeichnung = t.Bezeichnung, Prozentsatz = t.Prozent, Gewerk = gewerk, IstEigenleistung = gewerk.IstEigenleistung, Sortiernummer = sortiernummer++, Projektobjekt = objekt });
                        }
                    }
                }

                // WaehleKostenvorlage offers only templates; a new cost calculation copies Gewerk
                // and LfdNr of each row.
                if (!db.Kostenrechnungen.Any(c => c.IstVorglage))
                {
                    var kostenvorlage = new Kostenrechnung { IstVorglage = true, BezeichnungVorlage = "Standard", MittellohnSoll = 55m };
                    db.Kostenrechnungen.Add(kostenvorlage);
                    int lfdNr = 1;
                    foreach (var gewerk in gewerke.OrderBy(c => c.ID))
                    {
                        db.GewerkeInProjekten.Add(new GewerkInProjekt { Kostenrechnung = kostenvorlage, Gewerk = gewerk, LfdNr = lfdNr++ });
                    }
                }

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Adds the rows only while the table is empty and returns all rows the table then holds.
        /// </summary>
        private static List<T> Fuellen<T>(DBContext db, DbSet<T> tabelle, params T[] zeilen) where T : ModelBase
        {
            if (!tabelle.Any())
            {
                tabelle.AddRange(zeilen);
                db.SaveChanges();
            }
            return tabelle.ToList();
        }
    }
}
