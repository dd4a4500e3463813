using System.Data.Entity;

namespace CALRITRA.Compagnons.TAI.Database
{
    /// <summary>
    /// Base locale du poste client : une configuration par utilisateur, avec ses paramètres Maileva.
    /// </summary>
    public class ApplicationDb : DbContext
    {
        public ApplicationDb() : base("name=ApplicationDb")
        {
        }

        public DbSet<TAI.Configuration> Configurations { get; set; }

        public DbSet<MailevaConfiguration> MailevaConfigurations { get; set; }
    }
}
