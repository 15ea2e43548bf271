using Melmelix.Logic;
using Melmelix.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Windows.Media;
using Telerik.Windows.Controls;
using static Bauplanung.Model.Projektvorlagetyp;

namespace Bauplanung.Model
{
    /// <summary>
    /// Project work item with target and actual effort, dates, predecessor links and drawing data;
    /// dates are stored nullable and exposed through Beginn and Ende.
    /// </summary>
    [Table("Projektobjekt")]
    public class Projektobjekt : ModelBase
    {
        public Projektobjekt()
        {
            // New items default their report date to today, not to DateTime.MinValue.
            ChangedDate = DateTime.Today;
        }

        public string Bezeichnung { get; set; }
        public double ProzentGesamtaufwand { get; set; }

        public double AufwandSoll { get; set; }

        public double EigenSoll { get; set; }

        public double EigenSollRest { get; set; }

        public long Nummer { get; set; }

        public DateTime? _Beginn { get; set; }

        public DateTime? _Ende { get; set; }

        public double Abarbeitungsgrad { get; set; }

        public int TB_GeleistetVorher { get; set; }

        public double TB_Gesamtsoll { get; set; }

        public double TB_Restsoll { get; set; }
        public double TB_ErbrachteStundenSoll { get; set; }
        public double TB_ErbrachteStundenIst { get; set; }

        public long TB_Quelle { get; set; }

        public double AufwandIst { get; set; }

        public int Stockwerk { get; set; }

        public int Bauteil { get; set; }



        public Projektvorlagetyp.Typen Typ { get; set; }

        /// <summary>
        /// Zurückgemeldete Datum des Tagesberichts
        /// Read-Only
        /// </summary>
        public DateTime ChangedDate { get; set; }

        public int Sortiernummer { get; set; }

        #region Attribute im gepseicherten Objekt, die nur der Sollerfassung dienen
        /// <summary>
        /// Snapshot of the values before the current recording, kept next to the live values.
        /// </summary>
        public double Vorher_Abarbeitungsgrad { get; set; }

        public double Vorher_AufwandIst { get; set; }

        public double Vorher_TB_Gesamtsoll { get; set; }

        public double Vorher_TB_Restsoll { get; set; }
        public double Vorher_TB_ErbrachteStundenSoll { get; set; }

        public double Vorher_TB_ErbrachteStundenIst { get; set; }

        public double Vorher_EigenSoll { get; set; }
        public double Vorher_EigenSollRest { get; set; }
        #endregion

        public Projektvorlage Projektvorlage { get; set; }

        public Projektobjekt Vorlageobjekt { get; set; }

        [InverseProperty("Projektobjekte")]
        public Projekt Projekt { get; set; }

        /// <summary>
        /// Für besondere Fälle, brauchen wir auch eine direkte Aufzählung der Vorgänger und Nachfolger
        /// Beispiel: Wand und Decke in der Küche im selben Geschoss oder gleicher Bereich
        /// </summary>
        [InverseProperty("Nachfolger")]
        public List<Projektobjekt> Vorgaenger { get; set; }

        [InverseProperty("Vorgaenger")]
        public List<Projektobjekt> Nachfolger { get; set; }

        /// <summary>
        /// Runde 1: prüfen wenn Baufeld/Bauteil gefiltert wurde ob der realer betroffene Vorgänger angezeigt wird
        /// Runde 2: Alle Projektobjekte, die in der Vorbereitung gelöscht wurden prüfen, ob vielleicht deren Vorgänger noch im Bau tkommt. Dann als Vorgänger setzen, weil ansonsten die Abhängigkeiten weg wären.
        /// </summary>
        
            public long? VorgaengerInBTBeiVorarbeiten_ID { get; set; }

        public long? VorgaengerInAnderenSKurven_ID { get; set; }


        public Tagesbericht Tagesbericht { get; set; }

       

        /// <summary>
        /// Lesen alles, was ein ProjektObjekt hat
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static DbQuery<Projektobjekt> DeepRead(DBContext context)
        {
            // Vorgaenger is included but Nachfolger is not, so successors stay unloaded unless
            // read separately.
            return context.Projektobjekte
            .Include(nameof(Projektvorlage))
            .Include(nameof(Projekt))
            .Include(nameof(Vorgaenger)) // Das liest alle Vorgänger
            .Include(nameof(Vorlageobjekt));
        }

        /// <summary>
        /// Not persisted; only valid for the object graph currently in memory.
        /// </summary>
        [NotMapped]
        public Zyklenstatus ZykleState { get; set; }

        public enum Zyklenstatus { NichtBegonnen, Berbeitung, Erledigt }

        #region NotMapped




        [NotMapped]
        public DateTime Beginn
        {
            get
            {
                // A missing date reads as 01.01.0001 so callers can compare without null checks.
                if (_Beginn == null)
                    return new DateTime(1, 1, 1);
                return _Beginn.Value;
            }
            set
            {
                // Any date before 01.01.2000, including the 01.01.0001 returned by the getter, is
                // stored as null, so reading and writing back keeps the field empty.
                if (value < new DateTime(2000, 1, 1))
                    _Beginn = null;
                else
                    _Beginn = value;
            }
        }

        [NotMapped]
        public DateTime Ende
        {
            get
            {
                if (_Ende == null)
                    return new DateTime(1, 1, 1);
                return _Ende.Value;
            }
            set
            {
                if (value < new DateTime(2000, 1, 1))
                    _Ende = null;
                else
                    _Ende = value;
            }
        }

        [NotMapped]
        public bool PV_Discovered { get; set; }

        /// <summary>
        /// Hier wird zum Speicherzeitpunkt der Restaufwand gespeichert, wenn es vor ist._Beginn
        /// Wird nicht in DB gespeichert, nur in T_.. Tabelle für Sollbasis Stockwerk/Bauteilobjekte
        /// </summary>
        [NotMapped]
        public double PV_Restaufwand { get; set; }

        [NotMapped]
        public double PV_AufwandSoll { get; set; }
        [NotMapped]
        public double PV_Abarbeitungsgrad { get; set; }
        /// <summary>
        /// Hier wird zum Speicherzeitpunkt der Ist-Aufwand gespeichert, wenn es vor _Beginn ist
        /// Wird nicht in DB gespeichert, nur in T_.. Tabelle für Sollbasis Stockwerk/Bauteilobjekte
        /// </summary>
        [NotMapped]
        public double PV_AufwandIst { get; set; }

        /// <summary>
        /// Bleibt immer Beginn
        /// </summary>
        [NotMapped]
        public DateTime PV_Beginn { get; set; }
        /// <summary>
        /// Bleibt immer Ende
        /// </summary>
        [NotMapped]
        public DateTime PV_Ende { get; set; }


        /// <summary>
        /// Für die Berechnung Projektobjekt._Beginn ist es wichtig zu wissen,
        /// wann der Vorgänger aus einer anderen S-Kurve angelegt wurde
        /// Die Abarbeitung von Vorgängern in der selben S-Kurve wird mit dem Tagesbericht in der Berechnung abgegilcht
        /// </summary>
        [NotMapped]
        public DateTime FruehesterBeginnAusVorgaengerSKurve { get; set; }


        /// <summary>
        /// Not persisted; only lives with the in-memory object.
        /// </summary>
        [NotMapped]
        public int BeginnToBeReduced { get; set; }


        [NotMapped]
        public int EndeToBeReduced { get; set; }


        [NotMapped]
        public string TypBezeichnung { get; set; }

        #region Diagramm
        [NotMapped]
        public RadDiagramShape Shape { get; set; }


        [NotMapped]
        public int X { get; set; }

        [NotMapped]
        public int Y { get; set; }


        [NotMapped]
        public int Height { get; set; }

        [NotMapped]
        public int Width
        {
            // 60 units per whole day; e.g. Beginn 01.03. and Ende 04.03. give 3 days, so a width
            // of 180. If Ende lies before Beginn the width is negative.
            get
            {
                return Ende.Subtract(Beginn).Days * 60;
            }
        }
        [NotMapped]
        public DateTime Draw_Beginn { get; set; }
        [NotMapped]
        public DateTime Draw_Ende { get; set; }

        [NotMapped]

        public Brush Color
        {
            get
            {
                // Types without a case here, such as Projekt, are drawn white.
                var farbe = Colors.White;
                switch (Typ)
                {
                    case Projektvorlagetyp.Typen.Rohbau:
                        farbe = System.Windows.Media.Color.FromRgb(210, 35, 43);
                        break;
                    case Projektvorlagetyp.Typen.AusbauAussen:
                        farbe = System.Windows.Media.Color.FromRgb(243, 112, 51);
                        break;
                    case Projektvorlagetyp.Typen.AusbauInnen:
                        farbe = System.Windows.Media.Color.FromRgb(241, 173, 54);
                        break;
                    case Projektvorlagetyp.Typen.Vorarbeiten:
                        farbe = System.Windows.Media.Color.FromRgb(0, 53, 82);
                        break;
                }

                // Without a project or with zero parts, the base colour is used unchanged, which
                // also avoids dividing by zero.
                if (this.Projekt == null || this.Projekt.AnzahlBauteile == 0)
                    return new SolidColorBrush(farbe);

                // Shade grows with the part number; e.g. Bauteil 3 of 4 parts gives a factor of (3
                // - 1) / 4 = 0.5, and Bauteil 1 gives 0.
                return new SolidColorBrush(Utils.ChangeColorBrightness(farbe, (float)(this.Bauteil - 1) / (float)this.Projekt.AnzahlBauteile));
            }
        }


        #endregion
        #endregion
    }
}
