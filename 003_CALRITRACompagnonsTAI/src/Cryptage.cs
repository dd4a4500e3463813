/*
 * Encrypts text into Base64 and back with the Rijndael (AES) implementation, using one static
 * 32-byte key and 16-byte IV that both methods share. A string decrypts correctly in Deproteger
 * only if Proteger produced it with the same static values. Each method returns its input
 * unchanged when any step throws, so a caller gets no error and cannot tell from the result alone
 * whether the value was transformed.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Fonction permetant de crypter et décrypter des informations en utilisant les technologies Microsoft.
    /// </summary>
    public static class Cryptage
    {
        /********************************************************************************
		 * Données pour la seule utilisation de l'assemblage TAI .NET                   *
		 ********************************************************************************/

		/// <summary>
		/// Clé de cryptage (valeur à définir, 32 octets).
		/// </summary>
		private static byte[] cleCryptage = new byte[32];

		/// <summary>
		/// Vecteur d'initialisation de cryptage (valeur à définir, 16 octets).
		/// </summary>
		private static byte[] vecteurInitialisationCryptage = new byte[16];

        /********************************************************************************
		 * Fonctions publiques                                                          *
		 ********************************************************************************/

        /// <summary>
        /// Permet de crypter une information.
        /// </summary>
        /// <param name="information">Information a cryptée.</param>
        /// <returns>Information cryptée.</returns>
        public static string Proteger(string information)
        {
            RijndaelManaged cryptageAES = null;

            try
            {
                cryptageAES = new RijndaelManaged();

                using (MemoryStream memoire = new MemoryStream())
                {
                    // A 32-byte key selects 256-bit AES, and RijndaelManaged defaults to a 128-bit
                    // block with CBC mode and PKCS7 padding. The output length is therefore the
                    // UTF-8 length rounded up to the next multiple of 16: 5 bytes give 16, and 16
                    // bytes give 32.
                    using (CryptoStream fluxCrypte = new CryptoStream(memoire, cryptageAES.CreateEncryptor(Cryptage.cleCryptage, Cryptage.vecteurInitialisationCryptage), CryptoStreamMode.Write))
                    {
                        byte[] informationUTF8 = new UTF8Encoding().GetBytes(information);
                        fluxCrypte.Write(informationUTF8, 0, informationUTF8.Length);
                        // FlushFinalBlock writes the padded last block into the memory stream, and
                        // ToArray must come after it or the final block would be missing from the
                        // Base64 result.
                        fluxCrypte.FlushFinalBlock();

                        return Convert.ToBase64String(memoire.ToArray());
                    }
                }
            }
            catch
            {
                return information;
            }
            finally
            {
                if (cryptageAES != null)
                {
                    cryptageAES.Clear();
                }
            }
        }

        /// <summary>
        /// Permet de décrypter une information.
        /// </summary>
        /// <param name="informationProtegee">Information à décrypter.</param>
		/// <returns>Information décryptée.</returns>
		public static string Deproteger(string informationProtegee)
        {
            RijndaelManaged cryptageAES = null;

            try
            {
                cryptageAES = new RijndaelManaged();

                // Text that is not valid Base64 throws here and falls into the catch, so
                // unencrypted input comes back as is.
                using (MemoryStream memoire = new MemoryStream(Convert.FromBase64String(informationProtegee)))
                {
                    using (CryptoStream fluxDecrypte = new CryptoStream(memoire, cryptageAES.CreateDecryptor(Cryptage.cleCryptage, Cryptage.vecteurInitialisationCryptage), CryptoStreamMode.Read))
                    {
                        // The ciphertext length is an upper bound on the plaintext because padding
                        // only adds bytes. The loop fills the buffer until Read returns 0 and
                        // leaves the unused tail as zero bytes: a 16-byte ciphertext for a 5-byte
                        // text leaves 11 zeros.
                        byte[] informationUTF8 = new byte[memoire.Length];
                        int totalLu = 0;
                        int lu;
                        while ((lu = fluxDecrypte.Read(informationUTF8, totalLu, informationUTF8.Length - totalLu)) > 0)
                        {
                            totalLu += lu;
                        }

                        // Trimming NUL characters drops that zero tail, and any NUL characters at
                        // the end of the original text are dropped as well.
                        return Encoding.UTF8.GetString(informationUTF8).TrimEnd("\0".ToCharArray());
                    }
                }
            }
            catch
            {
                return informationProtegee;
            }
            finally
            {
                if (cryptageAES != null)
                {
                    cryptageAES.Clear();
                }
            }
        }
    }
}
