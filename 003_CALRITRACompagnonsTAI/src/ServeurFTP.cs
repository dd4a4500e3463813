using System;
using System.Data;
using System.IO;
using System.Reflection;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Représente les attributs d'un serveur FTP.
    /// </summary>
    /// <version>2.0.21</version>
    public class ServeurFTP
    {
        #region Attributs

        /// <summary>
        /// No initializer, so both flags start as false.
        /// </summary>
        private bool tlsExplicite;
        private bool journaliser;

        // Définition de la table de données contenant les attributs du serveur FTP.
        private const string tableServeur = "serveur";
        /// <summary>
        /// Column and table names must match the embedded ServeurFTP.xsd resource. Renaming one
        /// here without changing the schema breaks loading and saving.
        /// </summary>
        private const string colonneNom = "nom";
        private const string colonneServeur = "serveur";
        private const string colonnePort = "port";
        private const string colonneTlsExplicite = "tlsExplicite";
        private const string colonneUtilisateur = "utilisateur";
        private const string colonneMotPasse = "motPasse";
        private const string colonneModePassif = "modePassif";
        private const string colonneTimeOut = "timeOut";
        private const string colonneTentatives = "tentatives";
        private const string colonneServeurProxy = "serveurProxy";
        private const string colonnePortProxy = "portProxy";
        private const string colonneUtilisateurProxy = "utilisateurProxy";
        private const string colonneMotPasseProxy = "motPasseProxy";
        private const string colonneJournaliser = "journaliser";
        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        public ServeurFTP()
        {
        }

        #region Proprietes

        private string nom = "";
        /// <summary>
        /// Nom de la ressource géré par le compagnon TAI.
        /// </summary>
        public string Nom
        {
            get { return this.nom; }
            set { this.nom = value; }
        }

        private string serveur = "";
        /// <summary>
        /// Adresse IP ou DNS du serveur FTP.
        /// </summary>
        public string Serveur
        {
            get { return this.serveur; }
            set { this.serveur = value; }
        }

        private int port = 21;
        /// <summary>
        /// Porte du serveur FTP.
        /// </summary>
        public int Port
        {
            get { return this.port; }
            set { this.port = value; }
        }

        /// <summary>
        /// Type de connexion FTP utilisée avec le serveur.
        /// Expicit SSL ou TLS = true;
        /// Mode FTP Standard = false
        /// </summary>
        public bool TlsExplicite
        {
            get { return this.tlsExplicite; }
            set { this.tlsExplicite = value; }
        }

        private string utilisateur = "";
        /// <summary>
        /// Utilisateur du serveur FTP.
        /// </summary>
        public string Utilisateur
        {
            get { return this.utilisateur; }
            set { this.utilisateur = value; }
        }

        private string motPasse = "";
        /// <summary>
        /// Mot de passe de l'utilisateur connecté au serveur FTP.
        /// </summary>
        public string MotPasse
        {
            get { return this.motPasse; }
            set { this.motPasse = value; }
        }

        private bool modePassif = true;
        /// <summary>
        /// Type de connexion FTP utilisée avec le serveur.
        /// Mode Actif = false;
        /// Mode Passif = true
        /// </summary>
        public bool ModePassif
        {
            get { return this.modePassif; }
            set { this.modePassif = value; }
        }

        private int timeOut = -1;
        /// <summary>
        /// Délai en millisecondes pour le transfert de fichier. Représente aussi le temps d'attente d'un nouvelle donnée à recevoir.
        /// 0 = Timeout max
        /// -1 = Timeout infini
        /// </summary>
        public int TimeOut
        {
            get { return this.timeOut; }
            set { this.timeOut = value; }
        }

        /// <summary>
        /// Passed to FTPClient as the number of attempts per exchange. ClientFTP does not use it.
        /// </summary>
        private short tentatives = 1;
        /// <summary>
        /// Nombre de tentatives pour chaque échange.
        /// </summary>
        public short Tentatives
        {
            get { return this.tentatives; }
            set { this.tentatives = value; }
        }

        private string serveurProxy = "";
        /// <summary>
        /// Adresse IP ou DNS du serveur proxy à traverser.
        /// </summary>
        public string ServeurProxy
        {
            get { return this.serveurProxy; }
            set { this.serveurProxy = value; }
        }

        private int portProxy = 80;
        /// <summary>
        /// Porte du serveur proxy.
        /// </summary>
        public int PortProxy
        {
            get { return this.portProxy; }
            set { this.portProxy = value; }
        }

        private string utilisateurProxy = "";
        /// <summary>
        /// Utilisateur du serveur proxy à passer pour atteindre le serveur FTP.
        /// </summary>
        public string UtilisateurProxy
        {
            get { return this.utilisateurProxy; }
            set { this.utilisateurProxy = value; }
        }

        private string motPasseProxy = "";
        /// <summary>
        /// Mot de passe de l'utilisateur du serveur proxy à passer pour atteindre le serveur FTP.
        /// </summary>
        public string MotPasseProxy
        {
            get { return this.motPasseProxy; }
            set { this.motPasseProxy = value; }
        }

        public bool Journaliser
        {
            get { return this.journaliser; }
            set { this.journaliser = value; }
        }
        #endregion

        #region Fonctions Publiques

        /// <summary>
        /// Permet de sauvegarder la définition du serveur FTP dans un fichier XML.
        /// </summary>
        /// <param name="nomFichier">Chemin vers le fichier de sauvegarde (ex: c:\temp\serveurFTP.bin).</param>
        public void SauverDefinition(string nomFichier)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                // Builds the schema and the single row first. The DataSet is then written out as
                // XML.
                this.SauverDefinition(definition);
                // Utiliser la méthode WriteXml() du Dataset pour sauvegarder la définition sous forme de fichier xml
                definition.WriteXml(nomFichier);
            }
            finally
            {
                if (definition != null)
                {
                    definition.Dispose();
                }
            }
        }

        /// <summary>
        /// Permet de sauvegarder la définition du serveur FTP dans un flux.
        /// </summary>
        /// <param name="stream">Flux dans lequel seront sauvegardées les info du serveur FTP.</param>
        public void SauverDefinition(Stream stream)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                this.SauverDefinition(definition);
                // Utiliser la méthode WriteXml() du Dataset pour sauvegarder la définition sous forme de fichier xml
                definition.WriteXml(stream);
            }
            finally
            {
                if (definition != null)
                {
                    definition.Dispose();
                }
            }
        }

        /// <summary>
        /// Permet de sauvegarder la définition du serveur FTP dans un dataset.
        /// </summary>
        /// <param name="definition">DataSet de type SchemaTAI</param>
        public void SauverDefinition(DataSet definition)
        {
            // Charger la définition du dataset à partir du schéma XSD de la classe
            definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".ServeurFTP.xsd"));

            DataRow ligneServeurFTP = definition.Tables[tableServeur].NewRow();
            ligneServeurFTP[colonneNom] = this.nom;
            ligneServeurFTP[colonneServeur] = this.serveur;
            ligneServeurFTP[colonnePort] = this.port;
            ligneServeurFTP[colonneTlsExplicite] = this.tlsExplicite;
            ligneServeurFTP[colonneUtilisateur] = this.utilisateur;
            // Both passwords are stored through Cryptage.Proteger and read back through
            // Cryptage.Deproteger.
            ligneServeurFTP[colonneMotPasse] = Cryptage.Proteger(this.motPasse);
            ligneServeurFTP[colonneModePassif] = this.modePassif;
            ligneServeurFTP[colonneTimeOut] = this.timeOut;
            ligneServeurFTP[colonneTentatives] = this.tentatives;
            ligneServeurFTP[colonneServeurProxy] = this.serveurProxy;
            ligneServeurFTP[colonnePortProxy] = this.portProxy;
            ligneServeurFTP[colonneUtilisateurProxy] = this.utilisateurProxy;
            ligneServeurFTP[colonneMotPasseProxy] = Cryptage.Proteger(this.motPasseProxy);
            ligneServeurFTP[colonneJournaliser] = this.journaliser;

            // Marks the row as unchanged so the dataset holds committed data, not pending
            // additions.
            definition.Tables[tableServeur].Rows.Add(ligneServeurFTP);

            // Confirme les changements au dataset
            definition.AcceptChanges();
        }

        /// <summary>
        /// Permet de charger la definition de source de données contenue dans un fichier.
        /// </summary>
        /// <param name="nomFichier">Chemin vers le fichier de sauvegarde (ex: c:\temp\serveurFTP.bin).</param>
        public void ChargerDefinition(string nomFichier)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                // Charger la définition du dataset à partir du schéma XSD de la classe
                definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".ServeurFTP.xsd"));
                definition.ReadXml(nomFichier);
                this.ChargerDefinition(definition);
            }
            finally
            {
                if (definition != null)
                {
                    definition.Dispose();
                }
            }
        }

        /// <summary>
        /// Permet de charger la definition de serveur contenue dans un flux.
        /// </summary>
        /// <param name="stream">Flux dans lequel se trouvent les info du serveur FTP.</param>
        public void ChargerDefinition(Stream stream, string nom)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                // Charger la définition du dataset à partir du schéma XSD de la classe
                definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".ServeurFTP.xsd"));
                definition.ReadXml(stream);
                this.ChargerDefinition(definition);
            }
            finally
            {
                if (definition != null)
                {
                    definition.Dispose();
                }
            }
        }

        /// <summary>
        /// Permet de charger la definition de serveur contenue dans un dataset.
        /// </summary>
        /// <param name="definition">DataSet de type SchemaTAI</param>
        public void ChargerDefinition(DataSet definition)
        {
            // Only the first row is read. An empty table throws here.
            DataRow ligneServeurFTP = definition.Tables[tableServeur].Rows[0];

            this.nom = ligneServeurFTP[colonneNom].ToString();
            this.serveur = ligneServeurFTP[colonneServeur].ToString();
            // Direct casts require the schema types: int for ports and timeout, bool for flags,
            // short for attempts. A missing value throws an InvalidCastException.
            this.port = (int)ligneServeurFTP[colonnePort];
            this.tlsExplicite = (bool)ligneServeurFTP[colonneTlsExplicite];
            this.utilisateur = ligneServeurFTP[colonneUtilisateur].ToString();
            this.motPasse = Cryptage.Deproteger(ligneServeurFTP[colonneMotPasse].ToString());
            this.modePassif = (bool)ligneServeurFTP[colonneModePassif];
            this.timeOut = (int)ligneServeurFTP[colonneTimeOut];
            this.tentatives = (short)ligneServeurFTP[colonneTentatives];
            this.serveurProxy = ligneServeurFTP[colonneServeurProxy].ToString();
            this.portProxy = (int)ligneServeurFTP[colonnePortProxy];
            this.utilisateurProxy = ligneServeurFTP[colonneUtilisateurProxy].ToString();
            this.motPasseProxy = Cryptage.Deproteger(ligneServeurFTP[colonneMotPasseProxy].ToString());
            this.journaliser = (bool)ligneServeurFTP[colonneJournaliser];
        }

        #endregion

        #region ClientFTP

        /// <summary>
        /// Creer un ClientFTP simple, ne gérant pas la sécurité ou les proxys.
        /// </summary>
        public ClientFTP ClientFTP
        {
            get
            {
                // Creates a new client on each read. TLS, proxy, attempts and logging are not
                // passed to it.
                return new ClientFTP(this.serveur, this.port, this.utilisateur, this.motPasse, this.modePassif, this.timeOut);
            }
        }

        /// <summary>
        /// Crée un ClientFTP complet qui respecte tous les paramètres.
        /// </summary>
        public FTPClient FTPClient
        {
            get
            {
                // An empty log path is passed when logging is off. Otherwise FTP.log is placed in
                // Moteur.Dossier.
                return new FTPClient(this.serveur, this.port, this.tlsExplicite, this.utilisateur, this.motPasse, this.modePassif, this.timeOut, this.tentatives, this.journaliser ? Moteur.Dossier + "\\FTP.log" : "", this.serveurProxy, this.portProxy, this.utilisateurProxy, this.motPasseProxy);
            }
        }
        #endregion
    }
}
