using System.Data.Entity.Migrations;

namespace CALRITRA.Compagnons.TAI.Database
{
    /// <summary>
    /// Migrations de la base locale : le schéma suit le modèle.
    /// </summary>
    public sealed class Configuration : DbMigrationsConfiguration<ApplicationDb>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = true;
        }
    }
}
