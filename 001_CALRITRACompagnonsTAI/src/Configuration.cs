using System.Data.Entity;
using System.Security;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using CALRITRA.Compagnons.TAI.Database;
using System;

namespace CALRITRA.Compagnons.TAI
{
  public class Configuration : ICloneable
  {
    #region Constructor

    public Configuration()
    {
      User = "";

      UriServerService = "";

      SecurityContextAccount = null;
      CryptedSecurityContextPassword = null;

      ActualPrinting = null;
      AutomaticActualPrinting = false;

      DefaultPrinterName = "";
      DefaultPrintProperties = null;

      ApplicationLogMaxDays = 0;

      // Maileva starts non-null because Clone calls Maileva.Clone() without a check.
      Maileva = new MailevaConfiguration();
    }
    #endregion

    #region Save & load methods

    /// <summary>
    /// Load configuration from database or create new as this not exists yet
    /// </summary>
    /// <returns>Configuration</returns>
    public static Configuration Load()
    {
      Configuration configuration = null;

      bool freshConfiguration = false;

      using (ApplicationDb context = new ApplicationDb())
      {
        configuration = context.Configurations.Include(c => c.Maileva).FirstOrDefault(c => c.User == Global.UserApplicationLauncher);

        if (configuration == null)
        {
          // Search a default configuration

          Configuration defaultConfiguration = context.Configurations.Include(c => c.Maileva).FirstOrDefault(c => true);
          if (defaultConfiguration != null)
          {
            // The first stored row serves as the shared default for a new account. The clone has
            // an empty User, so the Save below inserts it for this account.
            configuration = defaultConfiguration.Clone() as Configuration;
            freshConfiguration = true;
          }
        }
      }

      if (configuration == null)
      {
        // Create new configuration

        configuration = new Configuration();
      }

      // Only a clone taken from an existing row is persisted here. A configuration built from the
      // constructor is returned unsaved and gets stored on the first explicit Save.
      if (freshConfiguration)
      {
        // Fresh configuration, save it for the current account

        configuration.Save();
      }

      return configuration;
    }

    /// <summary>
    /// Save configuration to database
    /// </summary>
    public void Save()
    {
      using (ApplicationDb context = new ApplicationDb())
      {
        // An empty User means this object has never been stored. The current launcher account
        // becomes its key before the insert.
        if (string.IsNullOrWhiteSpace(User))
        {
          User = Global.UserApplicationLauncher;
          context.Configurations.Add(this);
        }
        else
        {
          // Every mapped column is written back, not only the ones that changed. The row for User
          // must already exist; its Maileva row is written with it, or added when it has none yet.
          context.Entry(Maileva).State = Maileva.Id == 0 ? EntityState.Added : EntityState.Modified;
          context.Entry(this).State = EntityState.Modified;
        }

        context.SaveChanges();
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// User is the primary key, so there is one row per account. Load and Save rely on this.
    /// </summary>
    [Key, MaxLength(1024)]
    public string User { get; set; }

    /// <summary>
    /// Of WCF client, implementation of the common and shared interfaces
    /// </summary>
    [MaxLength(1024)]
    public string UriServerService { get; set; }

    #region SecurityContext for server part

    /// <summary>
    /// Account (domain\user) to use for impersonation/delegation on server
    /// </summary>
    [MaxLength(128)]
    public string SecurityContextAccount { get; set; }

    /// <summary>
    /// Save only crypted password. Encrypt/decrypt purposes
    /// </summary>
    [NotMapped]
    public string SecurityContextPassword
    {
      get
      {
        return string.IsNullOrWhiteSpace(CryptedSecurityContextPassword) ? null : Encryption.Decrypt(CryptedSecurityContextPassword, "ENCRYPTION_KEY_PLACEHOLDER");
      }
      set
      {
        // A null, empty or whitespace value is stored as given, without encryption. The getter
        // then returns null for it.
        CryptedSecurityContextPassword = string.IsNullOrWhiteSpace(value) ? value : Encryption.Encrypt(value, "ENCRYPTION_KEY_PLACEHOLDER");
      }
    }

    /// <summary>
    /// Secure string decrypted from database
    /// </summary>
    [NotMapped]
    public SecureString SecureSecurityContextPassword
    {
      get
      {
        // No stored password gives null, while a stored password that decrypts to an empty string
        // gives an empty SecureString. Callers can tell these cases apart.
        if (string.IsNullOrWhiteSpace(CryptedSecurityContextPassword)) return null;

        SecureString securePassword = null;
        string decryptedPassword = Encryption.Decrypt(CryptedSecurityContextPassword, "ENCRYPTION_KEY_PLACEHOLDER");

        securePassword = new SecureString();
        if (decryptedPassword != string.Empty)  decryptedPassword.ToCharArray().ToList().ForEach(c => securePassword.AppendChar(c));
        // Read-only so that consumers cannot alter the credential once it has been handed out.
        securePassword.MakeReadOnly();

        return securePassword;
      }
    }

    /// <summary>
    /// Crypted save password writed on database
    /// </summary>
    [Column("SecurityContextPassword"), MaxLength(1024)]
    public string CryptedSecurityContextPassword { get; set; }
    #endregion

    public ActualPrintingMode? ActualPrinting { get; set; }
    public bool AutomaticActualPrinting { get; set; }

    [MaxLength(128)]
    public string DefaultPrinterName { get; set; }
    [MaxLength]
    public byte[] DefaultPrintProperties { get; set; }

    public int ApplicationLogMaxDays { get; set; }

    public bool NotifyOnPrintingProcessed { get; set; }

    #region Proxy

    [MaxLength(128)]
    public string ProxyAccount { get; set; }


    [MaxLength(128)]
    public string ProxyDomain { get; set; }

    /// <summary>
    /// Save only crypted password. Encrypt/decrypt purposes
    /// </summary>
    [NotMapped]
    public string ProxyPassword
    {
      get
      {
        return string.IsNullOrWhiteSpace(CryptedProxyPassword) ? null : Encryption.Decrypt(CryptedProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");
      }
      set
      {
        // Same rule as the security context password: a blank value is kept unencrypted and reads
        // back as null.
        CryptedProxyPassword = string.IsNullOrWhiteSpace(value) ? value : Encryption.Encrypt(value, "ENCRYPTION_KEY_PLACEHOLDER");
      }
    }

    /// <summary>
    /// Secure string decrypted from database
    /// </summary>
    [NotMapped]
    public SecureString SecureProxyPassword
    {
      get
      {
        // Same rule as SecureSecurityContextPassword: null when nothing is stored, and an empty
        // read-only SecureString when the decrypted value is empty.
        if (string.IsNullOrWhiteSpace(CryptedProxyPassword)) return null;

        SecureString securePassword = null;
        string decryptedPassword = Encryption.Decrypt(CryptedProxyPassword, "ENCRYPTION_KEY_PLACEHOLDER");

        securePassword = new SecureString();
        if (decryptedPassword != string.Empty) decryptedPassword.ToCharArray().ToList().ForEach(c => securePassword.AppendChar(c));
        securePassword.MakeReadOnly();

        return securePassword;
      }
    }

    /// <summary>
    /// Crypted save password writed on database
    /// </summary>
    [Column("ProxyPassword"), MaxLength(1024)]
    public string CryptedProxyPassword { get; set; }
    #endregion
    #region Service Partenaire

    public MailevaConfiguration Maileva { get; set; }
    #endregion
    #endregion 
    #region ICloneable

    /// <summary>
    /// Clone a configuration from another. Will not clone User property as primary key between users
    /// </summary>
    /// <returns>Configuration</returns>
    public object Clone()
    {
      // User is left empty on purpose, so that Save inserts the clone as a new row for the
      // launching account instead of updating the source row.
      return new Configuration
        {
          UriServerService = this.UriServerService,
          SecurityContextAccount = this.SecurityContextAccount,
          CryptedSecurityContextPassword = this.CryptedSecurityContextPassword,
          ActualPrinting = this.ActualPrinting,
          AutomaticActualPrinting = this.AutomaticActualPrinting,
          DefaultPrinterName = this.DefaultPrinterName,
          DefaultPrintProperties = this.DefaultPrintProperties,
          ApplicationLogMaxDays = this.ApplicationLogMaxDays,
          NotifyOnPrintingProcessed = this.NotifyOnPrintingProcessed,
          ProxyAccount = this.ProxyAccount,
          ProxyDomain = this.ProxyDomain,
          CryptedProxyPassword = this.CryptedProxyPassword,

          Maileva = (MailevaConfiguration)this.Maileva.Clone()
        };
    }
    #endregion 
  }
}
