/*
 * Holds the settings for sending mail through Maileva: a working directory, login, FTP server, and
 * a sender address of six lines plus a country, annotated for database mapping. The password is
 * stored only in encrypted form, and a plaintext view is computed on each read and write. Clone
 * builds a detached copy of the whole configuration, with Id left at 0.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace CALRITRA.Compagnons.TAI
{
    public class MailevaConfiguration : System.ICloneable
    {
      /// <summary>
      /// Every string starts empty rather than null, and Directory defaults to a Maileva folder
      /// under Global.CommonApplicationData.
      /// </summary>
      public MailevaConfiguration()
        {
            Id = 0;
            Directory = Global.CommonApplicationData + @"\Maileva";
            User = string.Empty;
            // Goes through the Password setter, so CryptedPassword becomes an empty string and
            // Password then reads back as null.
            Password = string.Empty;
            SenderAddressLine1 = string.Empty;
            SenderAddressLine2 = string.Empty;
            SenderAddressLine3 = string.Empty;
            SenderAddressLine4 = string.Empty;
            SenderAddressLine5 = string.Empty;
            SenderAddressLine6 = string.Empty;
            SenderCountry = string.Empty;
            SenderCountryCode = string.Empty;

            FTPServer = new CALRITRA.Compagnons.TAI.Models.IO.FTPServer();
        }

        [Key]
        public int Id { get; set; }

        [MaxLength(1024)]
        public string Directory { get; set; }

        [MaxLength(64)]
        public string User { get; set; }

        /// <summary>
        /// Not persisted; the database column named Password holds CryptedPassword instead. Reading
        /// decrypts and writing encrypts with the same fixed key, so both must change together.
        /// </summary>
        [NotMapped()]
        public string Password
        {
            get
            {
                if(string.IsNullOrWhiteSpace(CryptedPassword))
                    return null;

                return Encryption.Decrypt(CryptedPassword, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            set
            {
                // Blank input is stored unencrypted as given: setting "  " stores "  ", and the
                // getter then returns null.
                CryptedPassword = (string.IsNullOrWhiteSpace(value)) ? value : Encryption.Encrypt(value, "ENCRYPTION_KEY_PLACEHOLDER");
            }
        }

        [MaxLength(1024)]
        [Column("Password")]
        public string CryptedPassword { get; set; }

        public Models.IO.FTPServer FTPServer { get; set; }

        [MaxLength(38)]
        public string SenderAddressLine1 { get; set; }

        [MaxLength(38)]
        public string SenderAddressLine2 { get; set; }

        [MaxLength(38)]
        public string SenderAddressLine3 { get; set; }

        [MaxLength(38)]
        public string SenderAddressLine4 { get; set; }

        [MaxLength(38)]
        public string SenderAddressLine5 { get; set; }

        [MaxLength(38)]
        public string SenderAddressLine6 { get; set; }

        [MaxLength(38)]
        public string SenderCountry { get; set; }

        [MaxLength(2)]
        public string SenderCountryCode { get; set; }

        public object Clone()
        {
            // Id stays 0 from the constructor, so the copy carries no key of this record.
            var result = new MailevaConfiguration(); 
            result.Directory = this.Directory;
            result.User = this.User;
            // The encrypted text is copied directly, so no decrypt and re-encrypt round trip
            // happens.
            result.CryptedPassword = this.CryptedPassword;
            // FTPServer goes through its own Clone rather than sharing the reference, while
            // strings are assigned directly since they are immutable.
            result.FTPServer = (Models.IO.FTPServer)this.FTPServer.Clone();
            result.SenderAddressLine1 = this.SenderAddressLine1;
            result.SenderAddressLine2 = this.SenderAddressLine2;
            result.SenderAddressLine3 = this.SenderAddressLine3;
            result.SenderAddressLine4 = this.SenderAddressLine4;
            result.SenderAddressLine5 = this.SenderAddressLine5;
            result.SenderAddressLine6 = this.SenderAddressLine6;
            result.SenderCountry = this.SenderCountry;
            result.SenderCountryCode = this.SenderCountryCode;

            return result;
        }
    }
}
