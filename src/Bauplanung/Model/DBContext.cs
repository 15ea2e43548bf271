/*
 * Entity Framework context for the planning application, opened with the name "Bauplanung" as
 * connection name or string. Every construction registers an initializer that migrates the
 * database to the latest version through Configuration, whose Seed runs afterwards. Each DbSet
 * below exposes one entity table, and table names come from the entities' Table attributes.
 */
using Bauplanung.Logic;
using System.Data.Entity;

namespace Bauplanung.Model
{
    public class DBContext : DbContext
    {
       
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

        }

        public DBContext() : base("Bauplanung")
        {
            // Registered before the context is used, so migration and seeding happen the first
            // time a query or save touches the database.
            Database.SetInitializer(new MigrateDatabaseToLatestVersion<DBContext, Configuration>()); 
        }
        /// <summary>
        /// Logging and configuration tables come from the shared Melmelix model.
        /// </summary>
        public DbSet<Melmelix.Model.ErrorLog> ErrorLog { get; set; }
        public DbSet<Melmelix.Model.Konfiguration> Konfiguration { get; set; }
        

        public DbSet<Tagesarbeitszeit> Arbeitszeiten { get; set; }
        public DbSet<Arbeitsfrei> Arbeitsfrei { get; set; }
        public DbSet<Benutzer> Benutzer { get; set; }
        public DbSet<EinheitMaterial> EinheitenMaterial { get; set; }
        public DbSet<EinheitLeistungsgeraet> EinheitLeistungsgeraete { get; set; }
        public DbSet<EinheitVorhaltegeraet> EinheitVorhaltegeraete { get; set; }
        public DbSet<Gewerk> Gewerke { get; set; }
        public DbSet<RechenbasisGewerk> RechenbasenGewerke { get; set; }
        public DbSet<Material> Material { get; set; }
        public DbSet<PersonalTyp> PersonalTypen { get; set; }
        public DbSet<VorhaltegeraetTyp> VorhaltegeraetTypen { get; set; }
        public DbSet<LeistungsgeraetTyp> LeistungsgeraetTypen { get; set; }
        public DbSet<Kunde> Kunde { get; set; }
        public DbSet<Projektvorlagetyp> Projektvorlagetypen { get; set; }
        public DbSet<Projektvorlage> Projektvorlagen { get; set; }
        public DbSet<Projektobjekt> Projektobjekte { get; set; }
        public DbSet<Projekt> Projekte { get; set; }
        public DbSet<ProjektKapaanpassung> ProjektKapaanpassungen { get; set; }
        
        /// <summary>
        /// Tagesbericht and the sets after it hold daily report data; Fremdfirma and Geraet rows
        /// reference a Tagesbericht.
        /// </summary>
        public DbSet<Tagesbericht> Tagesberichte { get; set; }
        public DbSet<PersonalTagesbericht> PersonalTagesberichte { get; set; }
        public DbSet<Fremdfirma> Fremdfirmen { get; set; }
        public DbSet<Geraet> Geraete { get; set; }
        public DbSet<Leistungsgeraet> Leistungsgeraete { get; set; }
        public DbSet<Taetigkeit> Taetigkeiten { get; set; }
        public DbSet<ProjektobjektHT> ProjektobjekteHT { get; set; }
        public DbSet<TaetigkeitHT> TaetigkeitHT { get; set; }
        
        public DbSet<Kostenrechnung> Kostenrechnungen { get; set; }
        public DbSet<GewerkInProjekt> GewerkeInProjekten { get; set; }

    }
}
