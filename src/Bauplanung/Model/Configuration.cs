/*
 * Entity Framework migration setup for DBContext: schema changes are applied automatically unless
 * they would lose data, and Seed fills base data once.
 */
using System;
using System.Linq;
using Melmelix.Logic;
using System.Data.Entity.Migrations;
using Bauplanung.Logic;
using System.Windows;

namespace Bauplanung.Model
{
    internal sealed class Configuration : DbMigrationsConfiguration<DBContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
            AutomaticMigrationDataLossAllowed = false;
            ContextKey = "Liqidity.Model.DBContext";
        }

        protected override void Seed(DBContext context)
        {
            //  This method will be called after migrating to the latest version.
            if (context.Projektvorlagen.Count() == 0)
            {
                // Runs only while no Projektvorlage exists; the message box blocks until OK is
                // pressed, then base data is created.
                MessageBox.Show("Vor der ersten Verwendung muss die Datenbank aufgebaut werden. Dies wird nun einige Minuten in Anspruch nehmen", "Achtung", MessageBoxButton.OK);
                ExecuteSQL.GrunddatenAnlegen();
            }

            context.SaveChanges();
           
        }
    }
}
