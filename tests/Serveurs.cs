/*
 * Three loopback servers for tests. SmtpEcoute and HttpEcoute each run an accept loop on a
 * background thread and append what they receive to a public list, locking on that list.
 * FtpServeur starts an external pyftpdlib process and waits until its port accepts connections.
 * Each is disposed to stop: closing a listener makes the blocked accept call throw, which the loop
 * catches to end its thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CALRITRA.Compagnons.TAI.Tests
{
    /// <summary>
    /// A plain SMTP listener on 127.0.0.1: it accepts every message and keeps its envelope and data.
    /// </summary>
    public sealed class SmtpEcoute : IDisposable
    {
        /// <summary>
        /// One received message. De keeps the sender as sent, angle brackets included; Pour holds
        /// recipients without brackets; Donnees holds the data lines without the closing dot.
        /// </summary>
        public class Courriel
        {
            public string De;
            public List<string> Pour = new List<string>();
            public string Donnees;
        }

        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back.
        /// </summary>
        private readonly TcpListener ecoute = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<Courriel> Recus = new List<Courriel>();

        public SmtpEcoute()
        {
            // Started before the thread, so Port is valid and connections can queue as soon as the
            // constructor returns.
            ecoute.Start();
            new Thread(() =>
            {
                try
                {
                    // Clients are served one after another on this thread, so a second client
                    // waits until the first sends QUIT or disconnects.
                    while (true)
                        servir(ecoute.AcceptTcpClient());
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)ecoute.LocalEndpoint).Port; }
        }

        private void servir(TcpClient client)
        {
            using (client)
            using (StreamReader lecteur = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (StreamWriter ecrivain = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                Courriel courriel = new Courriel();
                ecrivain.WriteLine("220 localhost");
                string ligne;
                while ((ligne = lecteur.ReadLine()) != null)
                {
                    // The upper-cased copy is only for matching commands; values are taken from
                    // the original line so their case is kept.
                    string commande = ligne.ToUpperInvariant();
                    // The prefix is 10 characters long, so "MAIL FROM:<a@b>" stores "<a@b>".
                    if (commande.StartsWith("MAIL FROM:"))
                        courriel.De = ligne.Substring(10).Trim();
                    else if (commande.StartsWith("RCPT TO:"))
                        courriel.Pour.Add(ligne.Substring(8).Trim().Trim('<', '>'));
                    // A plain if, not else if: after MAIL FROM or RCPT TO the chain goes on and
                    // reaches the final else, which answers "250 OK".
                    if (commande.StartsWith("DATA"))
                    {
                        ecrivain.WriteLine("354 fin par .");
                        StringBuilder donnees = new StringBuilder();
                        // Reads up to a lone "." or the end of the stream; lines beginning with
                        // ".." are stored as sent.
                        while ((ligne = lecteur.ReadLine()) != null && ligne != ".")
                            donnees.AppendLine(ligne);
                        courriel.Donnees = donnees.ToString();
                        lock (Recus)
                            Recus.Add(courriel);
                        // A new message, so a second DATA in the same session does not reuse the
                        // first one's recipients.
                        courriel = new Courriel();
                        ecrivain.WriteLine("250 OK");
                    }
                    else if (commande.StartsWith("QUIT"))
                    {
                        ecrivain.WriteLine("221 au revoir");
                        // Returning disposes the reader, the writer and the client.
                        return;
                    }
                    else if (commande.StartsWith("EHLO"))
                        ecrivain.WriteLine("250 localhost");
                    else
                        ecrivain.WriteLine("250 OK");
                }
            }
        }

        public void Dispose()
        {
            ecoute.Stop();
        }
    }

    /// <summary>
    /// Debian's pyftpdlib serving a folder on 127.0.0.1 to one user with write access.
    /// </summary>
    public sealed class FtpServeur : IDisposable
    {
        private readonly Process processus;
        public readonly string Dossier = Travaux.NouveauDossier();
        public readonly int Port;

        public FtpServeur(string utilisateur, string motPasse)
        {
            Port = PortLibre();
            processus = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                string.Format("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d {1} -u {2} -P {3}", Port, Dossier, utilisateur, motPasse))
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            processus.ErrorDataReceived += (s, e) => { };
            // Standard error is read asynchronously and discarded, so the process does not stall
            // on a full pipe.
            processus.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    // A successful connection is closed at once and ends the constructor.
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("Le serveur FTP ne démarre pas.");
        }

        /// <summary>A TCP port of 127.0.0.1 that nothing listens on.</summary>
        public static int PortLibre()
        {
            // The port is bound and released here, so it is only known to be free at that moment.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill is called only on a process that is still running.
            if (!processus.HasExited)
                processus.Kill();
        }
    }
}

namespace CALRITRA.Compagnons.TAI.Tests
{
    /// <summary>
    /// A plain HTTP listener on 127.0.0.1: each request is kept, and answered by the test's handler
    /// from its path and body (status code, then body).
    /// </summary>
    public sealed class HttpEcoute : IDisposable
    {
        /// <summary>
        /// One recorded request. Chemin is the path without the query; Requete_ is the query string
        /// as the URL gives it; Entetes is the headers as text; Corps is the body read as UTF-8.
        /// </summary>
        public class Requete
        {
            public string Methode;
            public string Chemin;
            public string Requete_;
            public string Entetes;
            public string Corps;
        }

        private readonly HttpListener ecoute = new HttpListener();
        public readonly List<Requete> Recues = new List<Requete>();
        public readonly string Adresse;

        public HttpEcoute(Func<Requete, KeyValuePair<int, string>> repondre)
        {
            // HttpListener prefixes must end with "/", hence the trailing slash.
            Adresse = "http://127.0.0.1:" + FtpServeur.PortLibre() + "/";
            ecoute.Prefixes.Add(Adresse);
            ecoute.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a request arrives, or throws once the listener is closed.
                        HttpListenerContext contexte = ecoute.GetContext();
                        Requete requete = new Requete
                        {
                            Methode = contexte.Request.HttpMethod,
                            Chemin = contexte.Request.Url.AbsolutePath,
                            Requete_ = contexte.Request.Url.Query,
                            Entetes = contexte.Request.Headers.ToString(),
                            Corps = new StreamReader(contexte.Request.InputStream, Encoding.UTF8).ReadToEnd()
                        };
                        // The request is recorded before the handler runs.
                        lock (Recues)
                            Recues.Add(requete);
                        // Key is the status code and Value is the body, e.g. (404, "{}") gives a
                        // 404 with body "{}".
                        KeyValuePair<int, string> reponse = repondre(requete);
                        contexte.Response.StatusCode = reponse.Key;
                        byte[] octets = Encoding.UTF8.GetBytes(reponse.Value);
                        // Every answer is labelled JSON, whatever the handler returns.
                        contexte.Response.ContentType = "application/json; charset=utf-8";
                        contexte.Response.OutputStream.Write(octets, 0, octets.Length);
                        // Closing the response sends it to the client.
                        contexte.Response.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Closing makes the blocked GetContext throw, and the catches above end the thread.
            ecoute.Close();
        }
    }
}
