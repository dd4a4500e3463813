/*
 * Runs a minimal FTP client directly over TCP sockets: a control connection to port 21 carries
 * text commands, and each transfer opens its own passive-mode data connection. Connecter must
 * succeed before any other call, since every command goes through EnvoyerCommande, which refuses
 * to run without a connected control socket. Each command sends one CRLF-terminated line and then
 * reads the reply, leaving its three-digit code in dernierStatut and its last line in
 * derniereReponse; callers test the code and pass the client to FTPException. Listing, upload and
 * download share one order of steps: TYPE I, PASV, open the data socket, send the command, move
 * the bytes, close the data socket, then read the completion reply.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace CALRITRA.Communication
{
    /// <summary>
    /// Holds one control connection and the last reply, so calls on the same instance have to run
    /// one after another.
    /// </summary>
    public class ClientFTP
    {
        /// <summary>
        /// Control connection; null while disconnected and replaced on each Connecter call.
        /// </summary>
        Socket canalCommunication;
        /// <summary>
        /// Code of the last complete reply; LireReponse resets it to 0 and loops until a final
        /// reply line sets it.
        /// </summary>
        int dernierStatut;
        /// <summary>
        /// Last reply line with CR and LF removed, exposed through DerniereReponse.
        /// </summary>
        string derniereReponse = "";

        public ClientFTP()
        {
        }

        /// <summary>
        /// Reconnecting first ends any previous session; only the first address DNS returns for the
        /// host is tried.
        /// </summary>
        public void Connecter(string HoteFTP, string Utilisateur, string MotDePasse)
        {
            if (canalCommunication != null)
            {
                Deconnecter();
            }
            try
            {
                IPAddress adresseHote = Dns.GetHostEntry(HoteFTP).AddressList[0];
                canalCommunication = new Socket(adresseHote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                // Two-minute send and receive timeouts (120000 ms): a blocked Receive then fails
                // with a SocketException instead of waiting indefinitely.
                canalCommunication.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 120000);
                canalCommunication.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 120000);
                canalCommunication.Connect(new IPEndPoint(adresseHote, 21));
            }
            catch (Exception EX)
            {
                // Discards a half-open socket so the instance is left disconnected before the
                // error is wrapped.
                if (canalCommunication != null)
                {
                    if (canalCommunication.Connected)
                    {
                        canalCommunication.Close();
                    }
                    canalCommunication = null;
                }
                throw (new FTPException("Connexion au site FTP impossible !",EX));
            }
            LireReponse();
            // The server greets with 220 when ready; any other code ends the session.
            if (dernierStatut != 220)
            {
                Deconnecter();
                throw (new FTPException(this));
            }
            EnvoyerCommande("USER " + Utilisateur);
            // 230 means logged in without a password, 331 that a password is required; any other
            // code is a refusal.
            if (dernierStatut != 230 && dernierStatut != 331)
            {
                Deconnecter();
                throw (new FTPException(this));
            }
            if (dernierStatut == 331)
            {
                EnvoyerCommande("PASS " + MotDePasse);
                if (dernierStatut != 230)
                {
                    Deconnecter();
                    throw (new FTPException(this));
                }
            }
        }
        /// <summary>
        /// Does nothing when already disconnected; QUIT is sent only while the socket reports
        /// connected.
        /// </summary>
        public void Deconnecter()
        {
            if (canalCommunication != null)
            {
                if (canalCommunication.Connected)
                {
                    EnvoyerCommande("QUIT");
                }
                canalCommunication.Close();
                canalCommunication = null;
            }
        }
        /// <summary>
        /// Only 250 counts as a successful directory change.
        /// </summary>
        public void ChangerDossier(string NomDossier)
        {
            EnvoyerCommande("CWD " + NomDossier);
            if (dernierStatut != 250)
            {
                throw (new FTPException(this));
            }
        }
        /// <summary>
        /// Returns the names matching Masque through NLST; reply 550 (file unavailable in FTP reply
        /// codes) yields an empty array instead of an error.
        /// </summary>
        public string[] ListerRepertoire(string Masque)
        {
            Socket canalDonnees = null;
            string DonneesStream = "";

            ActiverModeBinaire();

            try
            {
                // The passive data connection must exist before NLST, because the server sends the
                // listing on it.
                canalDonnees = CreerCanalDonneesPassif();

                EnvoyerCommande("NLST " + Masque);
                if (dernierStatut == 550)
                {
                    return (new string[0]);
                }
                // 125 and 150 mean the transfer is starting; 226 means it already finished, in
                // which case no second reply is read below.
                if (dernierStatut != 125 && dernierStatut != 150 && dernierStatut != 226)
                {
                    throw (new FTPException(this));
                }

                byte[] donnees = new byte[4096];
                int octetsrecus;

                do
                {
                    // Reads until Receive returns 0, which happens when the server closes the data
                    // connection after the list; ASCII decoding turns any byte above 127 into "?".
                    octetsrecus = canalDonnees.Receive(donnees, 0, 4096, SocketFlags.None);
                    DonneesStream += Encoding.ASCII.GetString(donnees, 0, octetsrecus);
                } while (octetsrecus > 0);

                if (canalDonnees.Connected)
                {
                    canalDonnees.Close();
                }
                // The completion reply is read only if it was not already the reply to NLST.
                if (dernierStatut != 226)
                {
                    LireReponse();
                }
                if (dernierStatut != 226)
                {
                    throw (new FTPException(this));
                }
            }
            finally
            {
                // Also closes the data socket on the early 550 return and on exceptions.
                if (canalDonnees != null)
                {
                    if (canalDonnees.Connected)
                    {
                        canalDonnees.Close();
                    }
                }
            }

            if (DonneesStream == "")
            {
                return (new string[0]);
            }
            else
            {
                // Drops the final two characters as the closing CRLF, then splits on line ends:
                // "a.txt\r\nb.txt\r\n" gives "a.txt" and "b.txt".
                return (DonneesStream.Substring(0, DonneesStream.Length - 2).Replace("\r\n", "\n").Split('\n'));
            }
        }
        /// <summary>
        /// Uploads under the local file's name without its directory, into the current remote
        /// directory.
        /// </summary>
        public void EnvoyerFichier(string NomFichier)
        {
            FileStream fichier = null;
            Socket canalDonnees = null;
            ActiverModeBinaire();

            try
            {
                // Opened before PASV, so a missing or locked local file fails before any data
                // connection is made; FileShare.None keeps others from opening it during the
                // upload.
                fichier = new FileStream(NomFichier, FileMode.Open, FileAccess.Read, FileShare.None);
                canalDonnees = CreerCanalDonneesPassif();
                EnvoyerCommande("STOR " + Path.GetFileName(NomFichier));
                if (dernierStatut != 125 && dernierStatut != 150)
                {
                    throw (new FTPException(this));
                }

                byte[] donnees = new byte[4096];
                int octetsenvoyes;

                while ((octetsenvoyes = fichier.Read(donnees, 0, 4096)) > 0)
                {
                    canalDonnees.Send(donnees, 0, octetsenvoyes, SocketFlags.None);
                }
                // Closing the data socket tells the server the file is complete; only then does it
                // send the 226 or 250 read next.
                if (canalDonnees.Connected)
                {
                    canalDonnees.Close();
                }
                LireReponse();
                if (dernierStatut != 226 && dernierStatut != 250)
                {
                    throw (new FTPException(this));
                }
            }
            finally
            {
                if (fichier != null)
                {
                    fichier.Close();
                }
                if (canalDonnees != null)
                {
                    if (canalDonnees.Connected)
                    {
                        canalDonnees.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Same upload sequence, but the remote name goes to STOR exactly as given, so it may carry
        /// a remote path.
        /// </summary>
        public void EnvoyerFichier(string nomFichierLocal, string nomFichier)
        {
            FileStream fichier = null;
            Socket canalDonnees = null;
            ActiverModeBinaire();

            try
            {
                fichier = new FileStream(nomFichierLocal, FileMode.Open, FileAccess.Read, FileShare.None);
                canalDonnees = CreerCanalDonneesPassif();
                EnvoyerCommande("STOR " + nomFichier);
                if (dernierStatut != 125 && dernierStatut != 150)
                {
                    throw (new FTPException(this));
                }

                byte[] donnees = new byte[4096];
                int octetsenvoyes;

                while ((octetsenvoyes = fichier.Read(donnees, 0, 4096)) > 0)
                {
                    canalDonnees.Send(donnees, 0, octetsenvoyes, SocketFlags.None);
                }
                if (canalDonnees.Connected)
                {
                    canalDonnees.Close();
                }
                LireReponse();
                if (dernierStatut != 226 && dernierStatut != 250)
                {
                    throw (new FTPException(this));
                }
            }
            finally
            {
                if (fichier != null)
                {
                    fichier.Close();
                }
                if (canalDonnees != null)
                {
                    if (canalDonnees.Connected)
                    {
                        canalDonnees.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Uploads from the stream's current position to its end; the stream is neither rewound nor
        /// closed here, so the caller keeps ownership of it.
        /// </summary>
        public void EnvoyerFlux(Stream fluxLocal, string NomFichier)
        {
            Socket canalDonnees = null;
            ActiverModeBinaire();

            try
            {
                canalDonnees = CreerCanalDonneesPassif();
                EnvoyerCommande("STOR " + Path.GetFileName(NomFichier));
                if (dernierStatut != 125 && dernierStatut != 150)
                {
                    throw (new FTPException(this));
                }

                byte[] donnees = new byte[4096];
                int octetsenvoyes;

                while ((octetsenvoyes = fluxLocal.Read(donnees, 0, 4096)) > 0)
                {
                    canalDonnees.Send(donnees, 0, octetsenvoyes, SocketFlags.None);
                }
                if (canalDonnees.Connected)
                {
                    canalDonnees.Close();
                }
                LireReponse();
                if (dernierStatut != 226 && dernierStatut != 250)
                {
                    throw (new FTPException(this));
                }
            }
            finally
            {
                if (canalDonnees != null)
                {
                    if (canalDonnees.Connected)
                    {
                        canalDonnees.Close();
                    }
                }
            }
        }
        /// <summary>
        /// The destination file is created or truncated before RETR is sent, so it exists even when
        /// the server refuses the transfer.
        /// </summary>
        public void  RecevoirFichier(string NomFichierSource, string NomFichierDestination)
        {
            FileStream fichier = null;
            Socket canalDonnees = null;
            ActiverModeBinaire();

            try
            {
                fichier = new FileStream(NomFichierDestination, FileMode.Create, FileAccess.Write, FileShare.None);
                canalDonnees = CreerCanalDonneesPassif();
                EnvoyerCommande("RETR " + NomFichierSource);
                // Accepts start codes and final codes, since a server may already report
                // completion in its reply to RETR.
                if (dernierStatut != 125 && dernierStatut != 150 && dernierStatut != 226 && dernierStatut != 250)
                {
                    throw (new FTPException(this));
                }

                byte[] donnees = new byte[4096];
                int octetsrecus;

                do
                {
                    octetsrecus = canalDonnees.Receive(donnees, 0, 4096, SocketFlags.None);
                    if (octetsrecus != 0)
                    {
                        fichier.Write(donnees, 0, octetsrecus);
                        // Flushes after each chunk, so data received so far is on disk if a later
                        // Receive fails.
                        fichier.Flush();
                    }
                } while (octetsrecus != 0);

                if (canalDonnees.Connected)
                {
                    canalDonnees.Close();
                }
                // Reads the completion reply only when RETR's own reply was not already final.
                if (dernierStatut != 226 && dernierStatut != 250)
                {
                    LireReponse();
                }
                if (dernierStatut != 226 && dernierStatut != 250)
                {
                    throw (new FTPException(this));
                }
            }
            finally
            {
                if (fichier != null)
                {
                    fichier.Close();
                }
                if (canalDonnees != null)
                {
                    if (canalDonnees.Connected)
                    {
                        canalDonnees.Close();
                    }
                }
            }
        }
        public void SupprimerFichier(string NomFichier)
        {
            EnvoyerCommande("DELE " + NomFichier);
            if (dernierStatut != 250)
            {
                throw (new FTPException(this));
            }
        }
        /// <summary>
        /// Image type makes transfers byte for byte; each transfer method sets it first.
        /// </summary>
        public void ActiverModeBinaire()
        {
            EnvoyerCommande("TYPE I");
            if (dernierStatut != 200)
            {
                throw (new FTPException(this));
            }
        }
        /// <summary>
        /// Each transfer method calls ActiverModeBinaire, so a type set here lasts only until the
        /// next transfer.
        /// </summary>
        public void ActiverModeAscii()
        {
            EnvoyerCommande("TYPE A");
            if (dernierStatut != 200)
            {
                throw (new FTPException(this));
            }
        }
        private void EnvoyerCommande(String Commande)
        {
            string templateErreur = "La connexion au site FTP doit d'abord être établie !";
            if (canalCommunication == null)
            {
                 throw (new FTPException(templateErreur));
            }
            if (!canalCommunication.Connected)
            {
                throw (new FTPException(templateErreur));
            }
            // CR and LF are stripped so the command stays one line, then CRLF is appended as FTP
            // requires; ASCII encoding turns non-ASCII characters into "?".
            Byte[] infosCommande = Encoding.ASCII.GetBytes((Commande.Replace("\r", "").Replace("\n", "") + "\r\n").ToCharArray());
            canalCommunication.Send(infosCommande);
            // Reading the reply right away keeps dernierStatut tied to the command just sent.
            LireReponse();
        }
        private void LireReponse()
        {
            byte[] byteReponse = new byte[2048];
            derniereReponse = "";
            dernierStatut = 0;

            do
            {
                int x = canalCommunication.Receive(byteReponse, 0, 2048, SocketFlags.None);
                // Zero bytes means the server closed the control connection.
                if (x == 0)
                {
                    throw (new FTPException("La connexion au site FTP a été fermée par le serveur !"));
                }
                string[] ligneReponse = Encoding.ASCII.GetString(byteReponse, 0, x).Split('\n');
                // A chunk ending in CRLF splits into its lines plus an empty last piece, so the
                // second-to-last piece is the final line: "220-Hello\r\n220 Ready\r\n" gives "220
                // Ready\r".
                if (ligneReponse.Length > 2)
                {
                    derniereReponse = ligneReponse[ligneReponse.Length - 2];
                }
                else
                {
                    derniereReponse = ligneReponse[0];
                }
                // Only a line longer than four characters, starting with three digits and a space,
                // is a final reply; lines such as "220-Hello" continue a multi-line reply and keep
                // the loop reading.
                if (derniereReponse.Length > 4)
                    if (Char.IsDigit(derniereReponse, 0) && Char.IsDigit(derniereReponse, 1) && Char.IsDigit(derniereReponse, 2) && derniereReponse.Substring(3, 1).Equals(" "))
                    {
                        dernierStatut = int.Parse(derniereReponse.Substring(0, 3));
                    }
                derniereReponse = derniereReponse.Replace("\n", "");
                derniereReponse = derniereReponse.Replace("\r", "");
            } while (dernierStatut == 0);
        }
        public string DerniereReponse
        {
            get { return derniereReponse; }
        }
        /// <summary>
        /// Asks for a passive data port and connects to it; the caller sends the transfer command
        /// afterwards on the control connection.
        /// </summary>
        private Socket CreerCanalDonneesPassif()
        {
            Socket canalPassif = null;

            try
            {
                EnvoyerCommande("PASV");
                if (dernierStatut != 227)
                {
                    throw (new FTPException(this));
                }

                int premieroctetipactif, deuxiemeoctetipactif, troisiemeoctetipactif, quatriemeoctetipactif,
                    octetportactif, deuxiemeoctetportactif;

                // The 227 reply carries six comma-separated numbers between the last pair of
                // parentheses: four for the IPv4 address and two for the port.
                string[] donneesConnexion =
                    derniereReponse.Substring(
                        derniereReponse.LastIndexOf("(") + 1,
                        derniereReponse.LastIndexOf(")") - derniereReponse.LastIndexOf("(") - 1
                    ).Split(new char[] {','}, 6);

                // effectuer une analyse syntaxique pour obtenir les informations relatives au PASV de la chaîne de commande reçue.
                premieroctetipactif = int.Parse(donneesConnexion[0]);
                deuxiemeoctetipactif = int.Parse(donneesConnexion[1]);
                troisiemeoctetipactif = int.Parse(donneesConnexion[2]);
                quatriemeoctetipactif = int.Parse(donneesConnexion[3]);
                octetportactif = int.Parse(donneesConnexion[4]);
                deuxiemeoctetportactif = int.Parse(donneesConnexion[5]);

                canalPassif = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Port is the high number times 256 plus the low one: 4 and 1 give 4 × 256 + 1 =
                // 1025; the data socket is IPv4 whatever family the control connection uses.
                canalPassif.Connect(new IPEndPoint(IPAddress.Parse(premieroctetipactif + "." + deuxiemeoctetipactif + "." + troisiemeoctetipactif + "." + quatriemeoctetipactif), 256 * octetportactif + deuxiemeoctetportactif));
                return (canalPassif);
            }
            catch
            {
                // Any failure, including a non-numeric field, closes and disposes the half-built
                // socket and rethrows the original exception.
                if (canalPassif != null)
                {
                    if (canalPassif.Connected)
                    {
                        canalPassif.Close();
                    }
                    canalPassif.Dispose();
                }
                throw;
            }
        }
    }
}
