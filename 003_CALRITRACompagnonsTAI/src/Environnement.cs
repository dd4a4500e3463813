/*
 * Holds the persisted settings and records of the print-job engine: an SMTP server definition, a
 * print job, a user list, a postal address check, and an error record. ServeurSMTP and Users save
 * through a DataSet whose schema comes from an embedded .xsd resource, and pass the password or
 * Windows account through Cryptage.Proteger on save and Cryptage.Deproteger on load. A
 * TravailImpression is built from the files sharing its number in one folder: a binary .inf
 * header, an optional error file, and a required .emf that an EMF reader then pages through.
 * Delete, move and ToError all pick the job's files by the pattern number + ".*". ToError copies a
 * job into Moteur.DossierErreurs under a fresh name and writes an Erreur beside it, which the
 * Erreur(string) constructor can read back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
namespace CALRITRA.Compagnons.TAI
{
	public class ServeurSMTP
	{
    #region Attributs
    private string nom = "";
		private string serveur = "";
		private int port = 25;
		private string utilisateur = "";
		private string motPasse = "";
		private bool chiffrerConnexion = false;
    #endregion
    #region Constantes
    private const string tableServeur = "serveur";
		private const string colonneNom = "nom";
		private const string colonneServeur = "serveur";
		private const string colonnePort = "port";
		private const string colonneUtilisateur = "utilisateur";
		private const string colonneMotPasse = "motPasse";
		private const string colonneChiffrerConnexion = "chiffrerConnexion";
    #endregion
    #region Constructeurs
    public ServeurSMTP()
		{
		}
    #endregion
    #region Propriétés
		public string Nom
		{
			get { return nom; }
			set { nom = value; }
		}
		public string Serveur
		{
			get { return serveur; }
			set { serveur = value; }
		}
		public int Port
		{
			get { return port; }
			set { port = value; }
		}
		public string Utilisateur
		{
			get { return utilisateur; }
			set { utilisateur = value; }
		}
		public string MotPasse
		{
			get { return motPasse; }
			set { motPasse = value; }
		}
		public bool ChiffrerConnexion
		{
			get { return chiffrerConnexion; }
			set { chiffrerConnexion = value; }
		}
    #endregion
    #region Méthodes
    /// <summary>
    /// Fills a new DataSet with this definition and writes it as XML to the named file, disposing
    /// the DataSet even if writing fails.
    /// </summary>
    public void SauverDefinition(string nomFichier)
    {
      DataSet definition = null;

      try
      {
        definition = new DataSet();

        SauverDefinition(definition);

        definition.WriteXml(nomFichier);
      }
      finally
      {
        if (definition != null) definition.Dispose();
      }
    }
    public void SauverDefinition(Stream stream)
    {
      DataSet definition = null;

      try
      {
        definition = new DataSet();

        SauverDefinition(definition);

        definition.WriteXml(stream);
      }
      finally
      {
        if (definition != null) definition.Dispose();
      }
    }
    /// <summary>
    /// Loads the embedded schema into the given DataSet, so it must not already hold a "serveur"
    /// table, then adds exactly one row. The password column holds the Cryptage.Proteger form,
    /// never the plain text.
    /// </summary>
    public void SauverDefinition(DataSet definition)
		{ 
      definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".ServeurSMTP.xsd"));

      DataRow dr = definition.Tables[tableServeur].NewRow();

			dr[colonneNom] = nom;
			dr[colonneServeur] = serveur;
			dr[colonnePort] = port;
			dr[colonneUtilisateur] = utilisateur;
			dr[colonneMotPasse] = Cryptage.Proteger(motPasse);
			dr[colonneChiffrerConnexion] = chiffrerConnexion;

			definition.Tables[tableServeur].Rows.Add(dr);

			// Marks the added row as unchanged before the DataSet is written or handed back.
			definition.AcceptChanges();
		}
		public void ChargerDefinition(string nomFichier)
    {
      DataSet definition = null;

      try
      {
        definition = new DataSet();
        // The schema is read before the data so the columns get their declared types; otherwise
        // ReadXml would infer string columns and the (int) and (bool) casts in
        // ChargerDefinition(DataSet) would fail.
        definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".ServeurSMTP.xsd"));
        definition.ReadXml(nomFichier);

        ChargerDefinition(definition);
      }
      finally
      {
        if (definition != null) definition.Dispose();
      }
    }
    /// <summary>
    /// Same load as the file overload, but from a stream; the nom argument is not read.
    /// </summary>
    public void ChargerDefinition(Stream stream, string nom)
		{ 
      DataSet definition = null;

      try
      {
        definition = new DataSet();
        definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".ServeurSMTP.xsd"));
        definition.ReadXml(stream);

        ChargerDefinition(definition);
      }
      finally
      {
        if (definition != null) definition.Dispose();
      }
    }
    /// <summary>
    /// Reads only the first row of the "serveur" table and throws if it has none. string.Concat
    /// turns a DBNull cell into "", so missing text columns load as empty strings. Port is unboxed
    /// directly, so its cell must hold an int.
    /// </summary>
    public void ChargerDefinition(DataSet definition)
    {
			DataRow dr = definition.Tables[tableServeur].Rows[0];

			nom = string.Concat(dr[colonneNom]);
			serveur = string.Concat(dr[colonneServeur]);
			port = (int)dr[colonnePort];
			utilisateur = string.Concat(dr[colonneUtilisateur]);
			motPasse = Cryptage.Deproteger(string.Concat(dr[colonneMotPasse]));
			// A missing encryption flag loads as false instead of failing the cast.
			if (dr[colonneChiffrerConnexion] == DBNull.Value)
				chiffrerConnexion = false;
			else
				chiffrerConnexion = (bool)dr[colonneChiffrerConnexion];
		}
    /// <summary>
    /// Builds a client for the stored host and port. Credentials are set only when a user name is
    /// given; with an empty user the client keeps its default credential settings. EnableSsl
    /// follows the stored flag.
    /// </summary>
    public System.Net.Mail.SmtpClient CreateSmtpClient()
		{
			System.Net.Mail.SmtpClient smtpClient;

			smtpClient = new System.Net.Mail.SmtpClient(serveur, this.port);
			if (Utilisateur != "")
			{
				smtpClient.UseDefaultCredentials = false;
				smtpClient.Credentials = new System.Net.NetworkCredential(utilisateur, motPasse);
			}
			smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
			smtpClient.EnableSsl = chiffrerConnexion;

			return smtpClient;
		}
    #endregion
	}

	/// <summary>
	/// One print job, identified by its number inside a folder. The constructor loads the .inf
	/// header and any error record, and opens the .emf through a reader; paging, page extraction
	/// and embedded fonts all go through that reader.
	/// </summary>
	public class TravailImpression : IDisposable
	{ 
    #region Attributs
    private string numero;
		private string nom;
		private CALRITRA.Compagnons.TAI.TravauxImpression.ILecteur lecteur;
		private CALRITRA.Compagnons.TAI.TravauxImpression.ParametresImpression parametres;
		private int orientation;
		private int papier;
		private int largeur;
		private int hauteur;
		private int echelle;
		private int resolutionX;
		private int resolutionY;
		private short copies;
		private string signature = "";
		private string utilisateur = "";
    private FormatTravailImpression format;
		private DateTime dateHeure;
		private List<string> proceduresCibles = new List<string>();
		private CALRITRA.Compagnons.TAI.TravauxImpression.Erreur erreur;
		private int pagesCiblesDe;
		private int pagesCiblesA;
    private string dossier;
    #endregion
    #region Constructeurs
    /// <summary>
    /// Needs dossier\numero.inf, else chargerInformations throws, and dossier\numero.emf, else
    /// TravailImpressionException. The error file is optional and left null when absent.
    /// </summary>
    public TravailImpression(string dossier, string numero)
		{
			string nomFichier;
      this.dossier = dossier;
      this.numero = numero;
			nomFichier = dossier + "\\" + numero;
			chargerInformations(nomFichier + ".inf");

			if (File.Exists(nomFichier + Moteur.ExtensionFichierErreur))
				erreur = new CALRITRA.Compagnons.TAI.TravauxImpression.Erreur(nomFichier + Moteur.ExtensionFichierErreur);

			nomFichier += ".emf";
			if (File.Exists(nomFichier))
      {
				lecteur = new CALRITRA.Compagnons.TAI.TravauxImpression.LecteurEMF(nomFichier, this);
				format = FormatTravailImpression.EMF;
			}
			else
				throw new TravailImpressionException("Fichier des données (.emf) introuvable.");
		}
    #endregion
    #region Destructeur
    /// <summary>
    /// Releases only the page reader; the job's files stay on disk.
    /// </summary>
    public void Dispose()
    { 
      if (lecteur != null)
        lecteur.Dispose();
    }
    #endregion
    #region Méthodes
    /// <summary>
    /// Parses the binary .inf header. The first Int16 combines a version in its low 15 bits with a
    /// flag in bit 0x8000. Example: 0x8003 (read as -32765) gives version 3, so orientation and
    /// copies are read as separate fields, and the flag is set, so the page range and procedure
    /// block follow.
    /// </summary>
    private void chargerInformations(string nomFichier)
    {
      FileStream stream = null;
      BinaryReader reader = null;

      try
      {
        if (!File.Exists(nomFichier))
				  throw new TravailImpressionException("Fichier d'informations (.inf) introuvable.");

			  // The job's date and time is the creation time of the .inf file, not a value stored
			  // inside it.
			  dateHeure = File.GetCreationTime(nomFichier);
			  stream = new FileStream(nomFichier, FileMode.Open);
			  reader = new BinaryReader(stream);
			  int version = reader.ReadInt16();
        orientation = 0;
				// Before version 3 there is no separate orientation field: the first Int16 itself
				// is used as the orientation.
				if ((version & 0x7FFF) < 3)
          orientation = version;
				else
          orientation = reader.ReadInt16();
			  papier = reader.ReadInt16();
			  largeur = reader.ReadInt16();
			  hauteur = reader.ReadInt16();
			  echelle = reader.ReadInt16();
			  resolutionX = reader.ReadInt16();
			  resolutionY = reader.ReadInt16();
				// Before version 3 no copy count is stored and one copy is assumed.
				if ((version & 0x7FFF) >= 3)
					copies = reader.ReadInt16();
				else
					copies = 1;
				parametres = new CALRITRA.Compagnons.TAI.TravauxImpression.ParametresImpression(orientation, papier, largeur, hauteur, echelle, resolutionX, resolutionY, copies);
				int n = 0;
				byte[] bytesChienes = null;
				// The flagged block holds two Int32 page bounds, then a byte count n, then n bytes
				// of UTF-16 procedure names, each ended by '\0'. Empty entries are dropped, so the
				// terminators yield no blank names.
				if((version & 0x8000) != 0)
				{
					this.pagesCiblesDe = reader.ReadInt32();
					this.pagesCiblesA = reader.ReadInt32();
					n = reader.ReadInt32();
					if (n > 0)
					{
						bytesChienes = new byte[n];
						stream.Read(bytesChienes, 0, n);
						proceduresCibles.AddRange(Encoding.Unicode.GetString(bytesChienes).Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries));
					}
				}
				// All remaining bytes are UTF-16 text split on '\0' with empty entries kept.
				// Example: "A\0B\0C\0" gives ["A","B","C",""], which sets name A, signature B and
				// user C; shorter text leaves later fields at their defaults.
				n = (int)(stream.Length - stream.Position);
				bytesChienes = new byte[n];
				stream.Read(bytesChienes, 0, n);
				string[] chiens = Encoding.Unicode.GetString(bytesChienes).Split(new char[] { '\0' });
				if(chiens.Length >= 1)
					nom = chiens[0];
				if (chiens.Length >= 2)
					signature = chiens[1];
				if (chiens.Length >= 3)
					utilisateur = chiens[2];
			}
			finally
			{
				if (reader != null)
					reader.Close();
				if(stream != null)
				{ 
					stream.Close();
					stream.Dispose();
				}
			}
		}
    #region Propriétés
		public string Numero
		{ 
			get { return numero; }
		}
    public FormatTravailImpression Format
    {
      get { return format; }
    }
		public string Nom
		{ 
			get { return nom; }
		}
		public CALRITRA.Compagnons.TAI.TravauxImpression.ParametresImpression Parametres
		{ 
			get { return parametres; }
		}
		public string Signature
		{ 
			get { return signature; }
			set { signature = value; }
		}
		public string Utilisateur
		{ 
			get { return utilisateur; }
			set { utilisateur = value; }
		}
		public DateTime DateHeure
		{ 
			get { return dateHeure; }
			set { dateHeure = value; }
		}
		public CALRITRA.Compagnons.TAI.TravauxImpression.Erreur Erreur
		{
			get { return erreur; }
		}
		public List<string> ProceduresCibles
		{
			get { return proceduresCibles; }
		}
		public int PagesCiblesDe
		{
			get { return pagesCiblesDe; }
			set { pagesCiblesDe = value; }
		}
		public int PagesCiblesA
		{
			get { return pagesCiblesA; }
			set { pagesCiblesA = value; }
		}		
    /// <summary>
    /// AllerAuDebut and the LirePage overloads forward to the EMF reader, which holds the reading
    /// position.
    /// </summary>
    public void AllerAuDebut()
		{
			lecteur.AllerAuDebut();
		}
		public CALRITRA.Compagnons.TAI.TravauxImpression.Page LirePage()
		{
			return lecteur.LirePage();
		}

		public CALRITRA.Compagnons.TAI.TravauxImpression.Page LirePage(int indiceGlyphEspace)
		{
			return lecteur.LirePage(indiceGlyphEspace);
		}

		public CALRITRA.Compagnons.TAI.TravauxImpression.Page LirePage(bool splitTextOut)
		{
			return lecteur.LirePage(splitTextOut);
		}
		/// <summary>
		/// Disposes the reader, then deletes every file in the folder named numero.*; the object
		/// should not be read afterwards.
		/// </summary>
		public void Supprimer()
    {
      lecteur.Dispose();

      foreach (string nomFichier in Directory.GetFiles(dossier, numero + ".*", SearchOption.TopDirectoryOnly))
        File.Delete(nomFichier);
    }
		/// <summary>
		/// Disposes the reader, then moves every numero.* file into destination, keeping each file
		/// name.
		/// </summary>
		public void Deplacer(string destination)
		{
			lecteur.Dispose();

			foreach (string nomFichier in Directory.GetFiles(dossier, numero + ".*", SearchOption.TopDirectoryOnly))
			{ 
				File.Move(nomFichier, destination + "\\" + nomFichier.Substring(nomFichier.LastIndexOf('\\') + 1));
			}
		}
		/// <summary>
		/// Writes dossier\numero.inf, replacing any existing file, always in the newest layout:
		/// header word 0x8003 (version 3 with the flag set), so a later chargerInformations reads
		/// orientation, copies, the page range and the procedure block.
		/// </summary>
		public void SauverInformations(string dossier)
		{
			FileStream stream = null;
			BinaryWriter writer = null;

			try
			{
				stream = new FileStream(dossier + "\\" + numero + ".inf", FileMode.Create, FileAccess.ReadWrite);
				writer = new BinaryWriter(stream);

				writer.Write((UInt16)0x8003);
				writer.Write((Int16)orientation);
				writer.Write((Int16)papier);
				writer.Write((Int16)largeur);
				writer.Write((Int16)hauteur);
				writer.Write((Int16)echelle);
				writer.Write((Int16)resolutionX);
				writer.Write((Int16)resolutionY);
				writer.Write(copies);
				writer.Write(pagesCiblesDe);
				writer.Write(pagesCiblesA);
				// The procedure block is prefixed by its byte length, each name counted with its
				// '\0' terminator, which is the n that chargerInformations reads back.
				int n = 0;
				foreach(string p in proceduresCibles)
				{ 
					n += Encoding.Unicode.GetByteCount(p + '\0');
				}
				writer.Write(n);
				foreach (string p in proceduresCibles)
				{
					writer.Write(Encoding.Unicode.GetBytes(p + '\0'));
				}

				// Name, signature and user each end with '\0', the trailing text
				// chargerInformations splits.
				writer.Write(Encoding.Unicode.GetBytes(nom + '\0'));
				writer.Write(Encoding.Unicode.GetBytes(signature + '\0'));
				writer.Write(Encoding.Unicode.GetBytes(utilisateur + '\0'));

				stream.Flush();
			}
			finally
			{
				if (writer != null)
					writer.Close();
				if(stream != null)
        {
        	stream.Close();
        	stream.Dispose();
        }
			}
		}
		/// <summary>
		/// Copies the job into Moteur.DossierErreurs under an uppercase GUID name, keeping each
		/// file's extension, then writes the error record under the same name with
		/// Moteur.ExtensionFichierErreur.
		/// </summary>
		public void ToError(ProcedureTraitement procedure, Exception exception, List<KeyValuePair<string, string>> variables, int pageFrom, int pageTo)
		{
			string nom = Guid.NewGuid().ToString("N").ToUpper();
			foreach (string fileName in Directory.GetFiles(dossier, numero + ".*", SearchOption.TopDirectoryOnly))
			{
				// pageFrom 0 means the whole job, so the .emf is copied as is; otherwise every
				// file but the .emf is copied and the reader writes only pages pageFrom to pageTo
				// into the new .emf.
				if (!fileName.ToUpper().EndsWith(".EMF") || pageFrom == 0)
					File.Copy(fileName, Moteur.DossierErreurs + "\\" + nom + fileName.Substring(fileName.LastIndexOf('.')));
			}
			if (pageFrom != 0)
				lecteur.EnregistrerPages(Moteur.DossierErreurs + "\\" + nom + ".emf", pageFrom, pageTo);

			// The stored range is 0 to 0 for a whole job, otherwise 1 to the page count. Example:
			// pageFrom 5 and pageTo 7 give pageDe 1 and pageA 3.
			CALRITRA.Compagnons.TAI.TravauxImpression.Erreur err = new CALRITRA.Compagnons.TAI.TravauxImpression.Erreur(procedure, this, exception, variables, pageFrom == 0 ? 0 : 1, pageFrom == 0 ? 0 : pageTo - pageFrom + 1);
			
			err.Sauver(Moteur.DossierErreurs + "\\" + nom + Moteur.ExtensionFichierErreur);
		}
		/// <summary>
		/// Empty list when no reader was created.
		/// </summary>
		public List<string> FilesEmbeddedFonts
		{
			get
			{
				if (lecteur != null)
					return lecteur.FilesEmbeddedFonts;
				else
					return new List<string>();
			}
		}
		#endregion
		#endregion
	}

	/// <summary>
	/// Email and Name start as ""; WindowsAccount is left null until set.
	/// </summary>
	public class User
	{
		public string Name { get; set; }
		public string WindowsAccount { get; set; }
		public string Email { get; set; }
		public User()
		{
			Email = "";
			Name = "";
		}
	}
	/// <summary>
	/// Users keyed by Windows account, compared case-insensitively through ToUpper. Duplicates are
	/// not checked on Add.
	/// </summary>
	public class Users
	{
		#region Attributs
		private List<User> users = new List<User>();
		#endregion 
		#region Constantes
		private const string tableUser = "user";
		private const string columnName = "name";
		private const string columnWindowsAccount = "windowsAccount";
		private const string columnEmail = "email";
		#endregion
		#region Constructeurs
		public Users()
		{ 
		}
		#endregion
		#region Propriétés
		public List<User> Values
		{ 
			get { return users; }
		}
		public User this[int index]
		{ 
			get { return users[index]; }
		}
		/// <summary>
		/// Returns the first user whose account matches regardless of case, or null when none does.
		/// </summary>
		public User this[string windowsAccount]
		{
			get 
			{
				return users.FirstOrDefault(u => u.WindowsAccount.ToUpper() == windowsAccount.ToUpper());
			}
		}
		#endregion Propriétés
		#region Méthodes
		public void Add(User user)
		{
			users.Add(user);
		}
		public void Add(string windowsAccount)
		{
			User user = new User();
			user.WindowsAccount = windowsAccount;
			Add(user);
		}
		public bool Remove(User user)
		{ 
			return users.Remove(user);
		}
		/// <summary>
		/// Exists is checked first, so an unknown account returns false without attempting removal.
		/// </summary>
		public bool Remove(string windowsAccount)
		{
			return Exists(windowsAccount) && Remove(this[windowsAccount]);
		}
		public bool Exists(string windowsAccount)
		{ 
			return users.Exists(u => u.WindowsAccount.ToUpper() == windowsAccount.ToUpper());
		}
		/// <summary>
		/// The list is cleared first, so a missing file leaves it empty. Accounts are stored
		/// protected and pass through Cryptage.Deproteger here.
		/// </summary>
		public void Load(string fileName)
		{ 
			users.Clear();
			if(File.Exists(fileName))
			{ 
				DataSet definition = new DataSet();
				definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".User.xsd"));
				definition.ReadXml(fileName);
				foreach (DataRow row in definition.Tables[tableUser].Rows)
				{
					Add(new User()
					{
						Name = string.Concat(row[columnName]),
						WindowsAccount = Cryptage.Deproteger(string.Concat(row[columnWindowsAccount])),
						Email = string.Concat(row[columnEmail]),
					});
				}
			}
		}
		/// <summary>
		/// Writes every user as one row, account through Cryptage.Proteger, overwriting the file;
		/// the embedded schema gives the table its columns.
		/// </summary>
		public void Save(string fileName)
		{ 
			DataSet definition = new DataSet();
			definition.ReadXmlSchema(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".User.xsd"));
			foreach(User user in users)
			{
				DataRow row = definition.Tables[tableUser].NewRow();
				row[columnName] = user.Name;
				row[columnWindowsAccount] = Cryptage.Proteger(user.WindowsAccount);
				row[columnEmail] = user.Email;
				definition.Tables[tableUser].Rows.Add(row);
			}
			definition.AcceptChanges();
			definition.WriteXml(fileName);
		}
		#endregion 
	}
	class PostalAddress
	{
    public string Caption { get; set; }
    public string Civility { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Line1 { get; set; }
    public string Line2 { get; set; }
    public string Line3 { get; set; }
    public string Line4 { get; set; }
    public string Line5 { get; set; }
    public string PostCode { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
    public bool IsInvalid(int maxLineLength, out string reason)
    {
      // Création du message de rapport d'anomalie
      StringBuilder stringBuilder = new StringBuilder();

      if (Helpers.IsNullOrWhiteSpace(Line1))
        stringBuilder.AppendLine("La ligne 1 doit être renseignée.");

      if (Helpers.IsNullOrWhiteSpace(Line4))
        stringBuilder.AppendLine("La ligne 4 doit être renseignée.");

      if (Helpers.IsNullOrWhiteSpace(PostCode))
      {
        if (Helpers.IsNullOrWhiteSpace(Country))
          stringBuilder.AppendLine("Ni le code postal, ni le pays ne sont renseignés.");
        else if (Country.Equals("France", StringComparison.OrdinalIgnoreCase))
          stringBuilder.AppendLine("Le code postal doit être renseigné pour une adresse en France.");
        else if (Helpers.IsNullOrWhiteSpace(City))
          stringBuilder.AppendLine("Ni le code postal, ni la ville ne sont renseignés.");
      }

      // Length checks run only for a positive maxLineLength; the fixed caps of 8 for the postal
      // code and 30 for the city also apply only then. A null field compares as not too long.
      if (maxLineLength > 0)
      {
        if (Line1?.Length > maxLineLength)
          stringBuilder.AppendLine($"La ligne 1 dépasse la longueur maximale autorisée de '{maxLineLength}' caractères");

        if (Line2?.Length > maxLineLength)
          stringBuilder.AppendLine($"La ligne 2 dépasse la longueur maximale autorisée de '{maxLineLength}' caractères");

        if (Line3?.Length > maxLineLength)
          stringBuilder.AppendLine($"La ligne 3 dépasse la longueur maximale autorisée de '{maxLineLength}' caractères");

        if (Line4?.Length > maxLineLength)
          stringBuilder.AppendLine($"La ligne 4 dépasse la longueur maximale autorisée de '{maxLineLength}' caractères");

        if (Line5?.Length > maxLineLength)
          stringBuilder.AppendLine($"La ligne 5 dépasse la longueur maximale autorisée de '{maxLineLength}' caractères");

        int maxPostcodeLength = 8;
        if (PostCode?.Length > maxPostcodeLength)
          stringBuilder.AppendLine($"Le code postal dépasse la longueur maximale autorisée de '{maxPostcodeLength}' caractères");

        int maxCityLength = 30;
        if (City?.Length > maxCityLength)
          stringBuilder.AppendLine($"La ville dépasse la longueur maximale autorisée de '{maxCityLength}' caractères");
      }

      reason = stringBuilder.ToString();
      return stringBuilder.Length > 0;
    }
  }
}
namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
  /// <summary>
  /// Error record of a job: procedure name, message, detail text and a page range. It is written by
  /// Sauver and read back by the file constructor.
  /// </summary>
  public class Erreur
  {
    #region Attributs
    private int pageDe;
		private int pageA;
    private string nomProcedure = "";
    private string messageErreur = "";
    private string detailErreur = "";
    #endregion
    #region Constructeurs
    /// <summary>
    /// Builds the detail text from the variables, the inner exception messages and the stack trace.
    /// A null procedure gives an empty name; exception must not be null.
    /// </summary>
    public Erreur(ProcedureTraitement procedure, TravailImpression travailImpression, Exception exception, List<KeyValuePair<string, string>> variables, int pageDe, int pageA)
    {
      nomProcedure = procedure == null ? "" : procedure.Nom;
      messageErreur = exception.Message;

      detailErreur = "";
      if (variables != null && variables.Count != 0)
      {
        detailErreur += "Variables :" + Environment.NewLine;
        foreach (KeyValuePair<string, string> v in variables)
        {
          detailErreur += v.Key + " = " + v.Value + Environment.NewLine;
        }
      }

      string secondaireErreurs = "";
			// Each inner message is put before the previous ones, so the innermost appears first.
			// Example: exception with inner A wrapping B gives "B" then "A".
			for(Exception e = exception.InnerException; e != null; e = e.InnerException)
			{ 
				secondaireErreurs = e.Message + Environment.NewLine + secondaireErreurs;
			}
			if(secondaireErreurs != "")
				detailErreur += Environment.NewLine + "Erreur(s) interne(s) :" + Environment.NewLine + secondaireErreurs + Environment.NewLine;
			detailErreur += Environment.NewLine + "Pile des appels :" + Environment.NewLine + exception.StackTrace;
			this.pageDe = pageDe;
			this.pageA = pageA;
    }
    /// <summary>
    /// Reads a file written by Sauver. A leading '\0' marks that the two page lines are present;
    /// without it the file begins with the procedure name. Any read error is ignored, keeping the
    /// fields read so far.
    /// </summary>
    public Erreur(string nomFichier)
		{ 
			StreamReader reader = null;

			try
			{
				reader = new StreamReader(nomFichier);
				if (reader.Peek() == 0)
				{
					reader.Read();
					this.pageDe = int.Parse(reader.ReadLine());
					this.PageA = int.Parse(reader.ReadLine());
				}
				this.nomProcedure = reader.ReadLine();
				this.messageErreur = reader.ReadLine();
				this.detailErreur = reader.ReadToEnd();
			}
			catch
			{
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
					reader.Dispose();
				}
			}
		}
    #endregion
    #region Propriétés
		public string NomProcedure
		{
			get { return nomProcedure; }
		}
		public string MessageErreur
		{
			get { return messageErreur; }
		}
		public string DetailErreur
		{
			get { return detailErreur; }
		}
		public int PageDe
		{
			get { return pageDe; }
			set { pageDe = value; }
		}
		public int PageA
		{
			get { return pageA; }
			set { pageA = value; }
		}
    #endregion
    #region Méthodes
    /// <summary>
    /// Layout: '\0' marker, pageDe, pageA, procedure name and message each on its own line, then
    /// the detail text up to the end. Write errors are ignored.
    /// </summary>
    public void Sauver(string nomFichier)
		{ 
			StreamWriter writer = null;

			try
			{
				writer = new StreamWriter(nomFichier);
				writer.Write('\0');
				writer.WriteLine(pageDe.ToString());
				writer.WriteLine(pageA.ToString());
				writer.WriteLine(nomProcedure);
				writer.WriteLine(messageErreur);
				writer.Write(detailErreur);
			}
			catch
			{
			}
			finally
			{
				if (writer != null)
				{
					writer.Close();
					writer.Dispose();
				}
			}
		}
    #endregion
  }
}
