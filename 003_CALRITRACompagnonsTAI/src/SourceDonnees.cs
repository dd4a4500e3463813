using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;
using System.Data.OracleClient;
using System.Data;
using System.IO;
using System.Reflection;

namespace CALRITRA.Compagnons.TAI
{
    /// <summary>
    /// Permet de définir les sources de données utilisées dans une procédure.
    /// </summary>
    public class SourceDonnees
    {
        #region Attributs

        // Définition de la table de données contenant les attributs de la source de données.
        private const string tableSourceDonnees = "sourceDonnees";
        /// <summary>
        /// These names must match the embedded SourceDonnees.xsd resource.
        /// </summary>
        private const string colonneNom = "nom";
        private const string colonneFournisseur = "fournisseur";
        private const string colonneChaineConnexion = "chaineConnexion";
        #endregion

        /// <summary>
        /// Constructeur
        /// </summary>
        public SourceDonnees()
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

        /// <summary>
        /// OLEDB is the provider until a definition is loaded or the property is set.
        /// </summary>
        private SourceDonneesFournisseur fournisseur = SourceDonneesFournisseur.OLEDB;
        /// <summary>
        /// Fournisseur de la source de données.
        /// </summary>
        public SourceDonneesFournisseur Fournisseur
        {
            get { return this.fournisseur; }
            set { this.fournisseur = value; }
        }

        private string chaineConnexion = "";
        /// <summary>
        /// Chaine de connexion de la ressource géré par le compagnon TAI.
        /// </summary>
        public string ChaineConnexion
        {
            get { return this.chaineConnexion; }
            set { this.chaineConnexion = value; }
        }
        #endregion

        #region Fonctions Publiques

        /// <summary>
        /// Permet de sauvegarder la définition de source de données dans un fichier XML.
        /// </summary>
        /// <param name="nomFichier">Chemin vers le fichier de sauvegarde (ex: c:\temp\sourceDonnees.bin).</param>
        public void SauverDefinition(string nomFichier)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                this.SauverDefinition(definition);
                // Utiliser la méthode WriteXml() du Dataset pour sauvegarder la définition sous forme de fichier xml
                definition.WriteXml(nomFichier);
            }
            finally
            {
                if (definition != null) { definition.Dispose(); }
            }
        }

        /// <summary>
        /// Permet de sauvegarder la définition de source de données dans un flux.
        /// </summary>
        /// <param name="stream">Flux dans lequel seront sauvegardées les source de données.</param>
        public void SauverDefinition(Stream stream)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                SauverDefinition(definition);

                // Utiliser la méthode WriteXml() du Dataset pour sauvegarder la définition sous forme de fichier xml
                definition.WriteXml(stream);
            }
            finally
            {
                if (definition != null) { definition.Dispose(); }
            }
        }

        /// <summary>
        /// Permet de sauvegarder la définition de source de données dans un dataset.
        /// </summary>
        /// <param name="definition">DataSet de type SchemaTAI</param>
        public void SauverDefinition(DataSet definition)
        {
            // Charger la définition du dataset à partir du schéma XSD de la classe
            definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".SourceDonnees.xsd"));

            DataRow ligneSourceDonnees = definition.Tables[tableSourceDonnees].NewRow();
            ligneSourceDonnees[colonneNom] = this.nom;
            // The enum is stored as its numeric value. For example, a member with value 2 is
            // written as the short 2, not as its name.
            ligneSourceDonnees[colonneFournisseur] = short.Parse(this.Fournisseur.ToString("d"));
            // The connection string is stored in protected form and decrypted again on load.
            ligneSourceDonnees[colonneChaineConnexion] = Cryptage.Proteger(this.ChaineConnexion);

            definition.Tables[tableSourceDonnees].Rows.Add(ligneSourceDonnees);

            // Confirme les changements au dataset
            definition.AcceptChanges();
        }

        /// <summary>
        /// Permet de charger la definition de source de données contenue dans un fichier.
        /// </summary>
        /// <param name="nomFichier">Chemin vers le fichier de sauvegarde (ex: c:\temp\sourceDonnees.bin).</param>
        public void ChargerDefinition(string nomFichier)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                // Charger la définition du dataset à partir du schéma XSD de la classe
                definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".SourceDonnees.xsd"));
                definition.ReadXml(nomFichier);
                ChargerDefinition(definition);
            }
            finally
            {
                if (definition != null) { definition.Dispose(); }
            }
        }

        /// <summary>
        /// Permet de charger la definition de source de données contenue dans un flux.
        /// </summary>
        /// <param name="stream">Flux dans lequel se trouvent les source de données.</param>
        public void ChargerDefinition(Stream stream, string nom)
        {
            DataSet definition = null;

            try
            {
                definition = new DataSet();
                // Charger la définition du dataset à partir du schéma XSD de la classe
                definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".SourceDonnees.xsd"));
                // The schema is read before the data so that the provider column comes back as a
                // number, which Enum.ToObject needs.
                definition.ReadXml(stream);
                ChargerDefinition(definition);
            }
            finally
            {
                if (definition != null) { definition.Dispose(); }
            }
        }

        /// <summary>
        /// Permet de charger la definition de source de données contenue dans un dataset.
        /// </summary>
        /// <param name="definition">DataSet de type SchemaTAI</param>
        public void ChargerDefinition(DataSet definition)
        {
            // Only the first row of the table is used.
            DataRow ligneSourceDonnees = definition.Tables[tableSourceDonnees].Rows[0];

            this.nom = ligneSourceDonnees[colonneNom].ToString();
            // Enum.ToObject accepts any number, including one that no member of the enum defines.
            this.fournisseur = (SourceDonneesFournisseur)Enum.ToObject(typeof(SourceDonneesFournisseur), ligneSourceDonnees[colonneFournisseur]);
            this.chaineConnexion = Cryptage.Deproteger(ligneSourceDonnees[colonneChaineConnexion].ToString());
        }

        /// <summary>
        /// Permet d'obtenir la connexion à la source de données.
        /// </summary>
        public DbConnection Connexion()
        {
            DbProviderFactory fabriqueConnexion = null;

            switch (fournisseur)
            {
                case SourceDonneesFournisseur.ODBC:
                    fabriqueConnexion = OdbcFactory.Instance;
                    break;
                case SourceDonneesFournisseur.OLEDB:
                    fabriqueConnexion = OleDbFactory.Instance;
                    break;
                case SourceDonneesFournisseur.Oracle:
                    fabriqueConnexion = OracleClientFactory.Instance;
                    break;
                case SourceDonneesFournisseur.SQLServer:
                    fabriqueConnexion = SqlClientFactory.Instance;
                    break;
            }

            // The connection is returned closed. The caller opens it and is responsible for
            // disposing of it.
            DbConnection connexion = fabriqueConnexion.CreateConnection();
            connexion.ConnectionString = chaineConnexion;

            return connexion;
        }

        #endregion
    }
}
