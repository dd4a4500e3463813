/*
 * Wraps a remote electronic-signature HTTP API using RestSharp. It logs in to two web applications
 * under the service URL, Contralia and eDoc, and keeps a separate cookie container for each. It
 * then sends form requests that create or reopen a transaction, attach a PDF and signatories,
 * invite signers or produce signing and viewing URLs, close or cancel the transaction, and
 * download the signed PDF. One transaction id field links these calls: BeginTransaction or
 * OpenTransaction sets it, and the later methods refuse to run while it is empty. Login is called
 * only by those two methods, or directly, so the other methods rely on an earlier login in the
 * same instance for their session cookies. Each response is scanned for a JSON error message,
 * which is rethrown as an exception.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
namespace CALRITRA.Compagnons.TAI
{
	/// <summary>
	/// TAI Service via open API.
	/// </summary>
	public class Contralia
	{
		/// <summary>
		/// Base address of the server; each call appends a path starting with "/Contralia/..." or
		/// "/eDoc/..." to it.
		/// </summary>
		private string _serviceURL;
		/// <summary>
		/// Sent, together with the password, to both the Contralia and the eDoc login forms.
		/// </summary>
		private string _username;
		private string _password;
		/// <summary>
		/// Contralia session cookies, kept after a successful login. While this is null, Login
		/// performs the Contralia login; once set, that step is skipped. Every /Contralia/api call
		/// in this class attaches this container.
		/// </summary>
		private CookieContainer _loginCookieContainer;
		/// <summary>
		/// eDoc session cookies, filled by the second half of Login and used only by CreateSignUrl
		/// and CreateViewUrl.
		/// </summary>
		private CookieContainer _eDocLoginCookieContainer;
		/// <summary>
		/// Id of the current transaction. The empty string means none, and most methods throw "No
		/// transaction started." when it equals "". No method resets it, so after
		/// TerminateTransaction or CancelTransaction it still holds the old id.
		/// </summary>
		private string _transactionId = "";
		/// <summary>
		/// Pulls an id out of a response body by capturing the text between single quotes that
		/// follows an equals sign. Singleline lets the dots cross line breaks, and RightToLeft
		/// makes the engine scan from the end of the body.
		/// </summary>
		private Regex _regexResult = new Regex(".*='(?<result>[^']*)'.*",RegexOptions.Compiled|RegexOptions.Singleline|RegexOptions.RightToLeft);

		/// <summary>
		/// Build an instance
		/// </summary>
		/// <param name="serviceURL"></param>
		/// <param name="username"></param>
		/// <param name="password"></param>
		public Contralia(string serviceURL,string username,string password)
		{
			// Null, empty and whitespace-only values are all rejected here, each reported as
			// ArgumentNullException.
			if(string.IsNullOrWhiteSpace(serviceURL))
				throw new ArgumentNullException("serviceURL");
			if(string.IsNullOrWhiteSpace(username))
				throw new ArgumentNullException("username");
			if(string.IsNullOrWhiteSpace(password))
				throw new ArgumentNullException("password");
			// Only stores the values; the server is first contacted when Login runs.
			_serviceURL=serviceURL;
			_username=username;
			_password=password;
		}

		/// <summary>
		/// Log with the setted username and password
		/// </summary>
		public void Login()
		{
			// login
			if(this._loginCookieContainer==null)
			{
				// A fresh cookie container is attached before the POST so that the session cookie
				// set during the login exchange is captured by this client.
				RestClient loginClient=new RestClient(_serviceURL+"/Contralia/login/auth");
				loginClient.CookieContainer=new CookieContainer();
				RestRequest loginRequest=new RestRequest("/Contralia/j_spring_security_check",Method.POST);
				loginRequest.AddParameter("j_username",this._username);
				loginRequest.AddParameter("j_password",this._password);
				// Success is judged only by the word "Bienvenue" appearing in the response body.
				// Any other page, such as one returned for wrong credentials, throws.
				var loginResponse=loginClient.Execute(loginRequest);
				//verifier qu'on est bien connecté
				if(!loginResponse.Content.Contains("Bienvenue"))
					throw new Exception("Failed to log to Contralia");
				// The container is stored only after the welcome check passed, so a failed login
				// leaves the field null and a later call retries this step.
				if(loginClient.CookieContainer!=null)
					this._loginCookieContainer=loginClient.CookieContainer;
				else
					throw new Exception("Failed to log to Contralia");
			}
			// log to eDoc
			if(this._eDocLoginCookieContainer==null)
			{
				// Same steps for the eDoc application, with its own container. The two logins are
				// independent: if Contralia succeeded earlier but eDoc failed, a later call
				// repeats only the eDoc step.
				RestClient loginClient=new RestClient(_serviceURL+"/eDoc/login/auth");
				loginClient.CookieContainer=new CookieContainer();
				RestRequest loginRequest=new RestRequest("/eDoc/j_spring_security_check",Method.POST);
				loginRequest.AddParameter("j_username",this._username);
				loginRequest.AddParameter("j_password",this._password);
				var loginResponse=loginClient.Execute(loginRequest);
				//verifier qu'on est bien connecté
				if(!loginResponse.Content.Contains("Bienvenue"))
					throw new Exception("Failed to log to eDoc");
				if(loginClient.CookieContainer!=null)
					this._eDocLoginCookieContainer=loginClient.CookieContainer;
				else
					throw new Exception("Failed to log to eDoc");
			}
		}

		/// <summary>
		/// Shared by every API method right after Execute, so server-reported errors surface as
		/// exceptions instead of being returned or parsed.
		/// </summary>
		private void throwExceptionOnError(IRestResponse response)
		{
			// Matches only a body of the exact shape {"erreur":{"msg":"..."}}. For example,
			// {"erreur":{"msg":"Transaction inconnue"}} throws Exception("Transaction inconnue").
			// Other failure bodies, or messages containing a double quote, do not match and pass
			// without an exception.
			var regexMessage=new Regex("{\"erreur\":{\"msg\":\"(?<message>[^\"]*)\"}}",RegexOptions.Singleline);
			if(regexMessage.IsMatch(response.Content))
				throw new Exception(regexMessage.Match(response.Content).Groups["message"].Value.ToString());
		}
		/// <summary>
		/// Create a transaction
		/// </summary>
		/// <param name="offerCode"></param>
		/// <param name="distributorCode"></param>
		/// <param name="providerReference"></param>
		/// <param name="keywords"></param>
		/// <param name="operative"></param>
		/// <param name="signatories"></param>
		/// <param name="testMode"></param>
		/// <returns></returns>
		public string BeginTransaction(
			string offerCode,
			string distributorCode,
			string providerReference,
			Dictionary<string,string> keywords,
			string operative,
			int signatories,
			bool testMode)
		{
			// offerCode is required because it is also part of the URL path as well as a form
			// field.
			if(string.IsNullOrWhiteSpace(offerCode))
				throw new ArgumentNullException("offerCode");
			if(string.IsNullOrWhiteSpace(distributorCode))
				throw new ArgumentNullException("distributorCode");
			// The exception reports the parameter name "supplierReference".
			if(string.IsNullOrWhiteSpace(providerReference))
				throw new ArgumentNullException("supplierReference");
			// Logs in before the first API call. Both session containers are filled here and
			// reused by the methods that follow.
			Login();
			// The URL embeds the offer code, for example ".../Contralia/api/ABC/transactions" for
			// offerCode "ABC".
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/"+offerCode+"/transactions");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("offre",offerCode);
			request.AddParameter("distributeur",distributorCode);
			request.AddParameter("referenceFournisseur",providerReference);
			
			// Flattens the dictionary into one "key=value, key=value" string in enumeration order.
			// For example, {a:1, b:2} becomes "a=1, b=2". A null or empty dictionary sends an
			// empty string.
			var tmpKeywords="";
			if(keywords!=null)
				foreach(var keyword in keywords)
					tmpKeywords=tmpKeywords+(tmpKeywords==""?"":", ")+keyword.Key+"="+keyword.Value;
			request.AddParameter("keywords",tmpKeywords);
			
			// operative is not validated and is sent as given, even when null or empty.
			request.AddParameter("operateur",operative);
			request.AddParameter("nbSigs",signatories);
			request.AddParameter("testMode",testMode);
			
			IRestResponse response=client.Execute(request);
			// The error check runs before the id extraction, so a server error message takes
			// precedence over "Result Value can not be extracted."
			throwExceptionOnError(response);
			if(!this._regexResult.IsMatch(response.Content))
				throw new Exception("Result Value can not be extracted.");
			
			// The extracted id becomes the current transaction and replaces any previous one held
			// by this instance.
			this._transactionId=this._regexResult.Match(response.Content).Groups["result"].Value;
			return this._transactionId;
		}

		/// <summary>
		/// Open an already existing transaction
		/// </summary>
		/// <param name="transactionId"></param>
		public void OpenTransaction(string transactionId)
		{
			// The id is not checked against the server.
			if(string.IsNullOrWhiteSpace(transactionId))
				throw new ArgumentNullException("transactionId");
			// Logs in so that later calls have session cookies; an unknown id only shows up as an
			// error on the next API call.
			Login();
			this._transactionId=transactionId;
		}
		/// <summary>
		/// Cancel the current transaction
		/// </summary>
		/// <param name="signatoryId">Who cancel the transaction can be null if no name can be specified</param>
		/// <param name="reason">Associated reason if signatoryId is not empty</param>
		public void CancelTransaction(string signatoryId,string reason)
		{
			// A reason is required only when a signatory is named. Both values may be null, and
			// they are then added as parameters unchanged.
			if(!string.IsNullOrWhiteSpace(signatoryId)&&string.IsNullOrWhiteSpace(reason))
				throw new Exception("Reason must be define if signatureId is specified.");
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			// Posts to the "abandon" endpoint of the current transaction. _transactionId stays set
			// afterwards.
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+this._transactionId+"/abandon");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("id",this._transactionId);
			request.AddParameter("signatureId",signatoryId);
			request.AddParameter("raisonAbandon",reason);
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
		}
		/// <summary>
		/// Terminate the current transaction
		/// </summary>
		/// <returns></returns>
		public string TerminateTransaction()
		{
			// Needs a current transaction, but does not check that any document or signatory was
			// added to it.
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			// Posts to the "cloture" endpoint; the response body is only checked for an error
			// message.
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+this._transactionId+"/cloture");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("id",this._transactionId);
			var response=client.Execute(request);
			throwExceptionOnError(response);
			// The returned value is the id that was closed, not data taken from the response.
			var result=this._transactionId;
			return result;
		}
		
		/// <summary>
		/// Return the status of the current transaction
		/// </summary>
		/// <returns></returns>
		public string GetTransactionStatus()
		{
			// Requires a current transaction, set by BeginTransaction or OpenTransaction.
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+this._transactionId);
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.GET);
			request.AddParameter("id",this._transactionId);
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
			// Returns the raw body without parsing; callers must interpret the status format
			// themselves.
			return response.Content;
		}

		/// <summary>
		/// Send a document for signature
		/// </summary>
		/// <param name="pdfFile"></param>
		/// <param name="name"></param>
		/// <param name="fields"></param>
		public void UploadDocumentToSign(string pdfFile,string name,string fields)
		{
			// pdfFile is a local file path.
			if(string.IsNullOrWhiteSpace(pdfFile))
				throw new ArgumentNullException("pdfFile");
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+this._transactionId+"/contrat");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("id",this._transactionId);
			request.AddParameter("file",pdfFile); // to be sure to have a name associated with this string
			// AddFile reads the file at this path for the multipart upload. name and fields are
			// sent without validation.
			request.AddFile("file",pdfFile,"multipart/form-data");
			request.AddParameter("nom",name);
			request.AddParameter("champs",fields);
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
		}

		/// <summary>
		/// Define a signatory in the current transaction
		/// </summary>
		/// <param name="position"></param>
		/// <param name="fieldNumber"></param>
		/// <param name="civility"></param>
		/// <param name="lastName"></param>
		/// <param name="firstName"></param>
		/// <param name="email"></param>
		/// <param name="mobile"></param>
		/// <param name="address1"></param>
		/// <param name="address2"></param>
		/// <param name="zipCode"></param>
		/// <param name="city"></param>
		/// <param name="country"></param>
		/// <param name="companyName"></param>
		/// <param name="grade"></param>
		/// <param name="siren"></param>
		/// <param name="signatureType"></param>
		/// <returns></returns>
		public string DefineContracting(
			int position, 
			int fieldNumber, 
			int civility, 
			string lastName, 
			string firstName, 
			string email, 
			string mobile, 
			string address1, 
			string address2, 
			string zipCode, 
			string city,
			string country,
			string companyName,
			string grade,
			string siren,
			string signatureType)
		{
			// Only the names are required. Email, phone, address and company fields may be null
			// and are passed through.
			if(string.IsNullOrWhiteSpace(lastName))
				throw new ArgumentNullException("lastName");
			if(string.IsNullOrWhiteSpace(firstName))
				throw new ArgumentNullException("firstName");
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			// The position appears both in the URL and as a form field. For example, position 2
			// posts to ".../transactions/{id}/contractant/2".
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+this._transactionId+"/contractant/"+position.ToString());
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("id",this._transactionId);
			request.AddParameter("position",position);
			request.AddParameter("numChamp",fieldNumber);
			// Civility is sent as an integer code, unchanged.
			request.AddParameter("civilite",civility);
			request.AddParameter("nom",lastName);
			request.AddParameter("prenom",firstName);
			request.AddParameter("email",email);
			request.AddParameter("telephone",mobile);
			// Address parts use dotted field names under "adresse".
			request.AddParameter("adresse.rue",address1);
			request.AddParameter("adresse.complementRue",address2);
			request.AddParameter("adresse.codePostal",zipCode);
			request.AddParameter("adresse.ville",city);
			request.AddParameter("adresse.pays",country);
			request.AddParameter("raisonSociale",companyName);
			request.AddParameter("qualite",grade);
			request.AddParameter("siren",siren);
			request.AddParameter("typeSignature",signatureType);
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
			
			// retourne la signatureId
			if(!_regexResult.IsMatch(response.Content))
				throw new Exception("Result Value can not be extracted.");
			// Returns the id extracted from the response. It is not stored on the instance, so
			// callers must keep it for the signature calls that take an id.
			return _regexResult.Match(response.Content).Groups["result"].Value;
		}

		/// <summary>
		/// Invite a signatory to sign
		/// </summary>
		/// <param name="signatureId"></param>
		/// <param name="successUrl"></param>
		/// <param name="failureUrl"></param>
		/// <param name="validity"></param>
		/// <param name="mailSubject"></param>
		/// <param name="mailBody"></param>
		public void InviteToSign(
			string signatureId,
			string successUrl,
			string failureUrl,
			int validity,
			string mailSubject,
			string mailBody)
		{
			// mailSubject is the only text argument not checked, so it may be null.
			if(string.IsNullOrWhiteSpace(signatureId))
				throw new ArgumentNullException("signatureId");
			if(string.IsNullOrWhiteSpace(successUrl))
				throw new ArgumentNullException("successUrl");
			if(string.IsNullOrWhiteSpace(failureUrl))
				throw new ArgumentNullException("failureUrl");
			if(string.IsNullOrWhiteSpace(mailBody))
				throw new ArgumentNullException("mailBody");
			if(_transactionId=="")
				throw new Exception("No transaction started.");

			// Both the transaction id and the signature id are part of the path, and they are
			// repeated as the "id" and "sigId" fields.
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/signatures/"+this._transactionId+"/invitation/"+signatureId);
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("id",this._transactionId);
			request.AddParameter("sigId",signatureId);
			request.AddParameter("urlSuccess",successUrl);
			request.AddParameter("urlFailure",failureUrl);
			// validity is passed through as an integer with no range check.
			request.AddParameter("validity",validity);
			request.AddParameter("mailsubject",mailSubject);
			request.AddParameter("mailbody",mailBody);
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
		}

		/// <summary>
		/// Generate the URL to pass to the user to perform signuture 
		/// </summary>
		/// <param name="signaturesIds"></param>
		/// <param name="doneUrl"></param>
		/// <param name="allSignaturesRequired"></param>
		/// <param name="toDisplaySignaturesIds"></param>
		/// <param name="specificSignatureType"></param>
		/// <param name="agreementText"></param>
		/// <param name="layout"></param>
		/// <param name="hidePreview"></param>
		/// <param name="hideDownload"></param>
		/// <param name="skipWelcome"></param>
		/// <param name="hidePadStorageButtons"></param>
		/// <param name="phoneReadOnly"></param>
		/// <param name="forceReading"></param>
		/// <param name="padMode"></param>
		/// <returns></returns>
		public string CreateSignUrl(
			string signaturesIds,
			string doneUrl,
			bool allSignaturesRequired,
			string toDisplaySignaturesIds,
			string specificSignatureType,
			string agreementText,
			string layout,
			bool hidePreview,
			bool hideDownload,
			bool skipWelcome,
			bool hidePadStorageButtons,
			bool phoneReadOnly,
			int forceReading,
			int padMode)
		{
			// signaturesIds and the other strings are not checked and may be null.
			if(string.IsNullOrWhiteSpace(doneUrl))
				throw new ArgumentNullException("doneUrl");
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			// Uses the eDoc application and its session, so the eDoc half of Login must have
			// succeeded earlier in this instance.
			RestClient client=new RestClient(_serviceURL+"/eDoc/api/document/signUrl");
			client.CookieContainer=this._eDocLoginCookieContainer;
			RestRequest request=new RestRequest("/",Method.GET);
			request.AddParameter("transactionId",this._transactionId);
			request.AddParameter("signaturesIds",signaturesIds);
			request.AddParameter("doneUrl",doneUrl);
			// Booleans are converted explicitly to the lowercase strings "true" and "false".
			request.AddParameter("allSignaturesRequired",allSignaturesRequired?"true":"false");
			request.AddParameter("toDisplaySignaturesIds",toDisplaySignaturesIds);
			request.AddParameter("specificSignatureType",specificSignatureType);
			request.AddParameter("agreementText",agreementText);
			request.AddParameter("layout",layout);
			request.AddParameter("hidePreview",hidePreview?"true":"false");
			request.AddParameter("hideDownload",hideDownload?"true":"false");
			request.AddParameter("skipWelcome",skipWelcome?"true":"false");
			request.AddParameter("hidePadStorageButtons",hidePadStorageButtons?"true":"false");
			request.AddParameter("phoneReadOnly",phoneReadOnly?"true":"false");
			// Maps the integer to a reading mode: 0 becomes "NO", 1 becomes "PARTIAL_READING", and
			// any other value, such as 2 or -1, becomes "FULL_READING".
			request.AddParameter("forceReading",forceReading==1?"PARTIAL_READING":(forceReading==0?"NO":"FULL_READING"));
			// 0 selects "MODAL"; every other value selects "INLINE".
			request.AddParameter("padMode",padMode==0?"MODAL":"INLINE");
			// Asks for XML so that the answer is wrapped as <url>...</url>, which the return
			// statement strips.
			request.AddParameter("format","xml");
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
			// Removes the tags by plain text replacement. Anything else in the body, such as an
			// XML declaration or surrounding whitespace, stays in the returned string.
			return response.Content.Replace("<url>","").Replace("</url>","");
		}
		/// <summary>
		/// Generate the URL to pass to the user to view the documents
		/// </summary>
		/// <param name="signaturesIds"></param>
		/// <param name="layout"></param>
		/// <param name="hideQuit"></param>
		/// <param name="hideDownload"></param>
		/// <param name="skipWelcome"></param>
		/// <returns></returns>
		public string CreateViewUrl(
			string signaturesIds,
			string layout,
			bool hideQuit,
			bool hideDownload,
			bool skipWelcome)
		{
			// Requires a current transaction; no other argument is checked.
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			// Like CreateSignUrl, this goes through the eDoc session rather than the Contralia
			// one.
			RestClient client=new RestClient(_serviceURL+"/eDoc/api/document/viewUrl");
			client.CookieContainer=this._eDocLoginCookieContainer;
			RestRequest request=new RestRequest("/",Method.GET);
			request.AddParameter("transactionId",this._transactionId);
			request.AddParameter("signaturesIds",signaturesIds);
			request.AddParameter("layout",layout);
			request.AddParameter("hideQuit",hideQuit?"true":"false");
			request.AddParameter("hideDownload",hideDownload?"true":"false");
			request.AddParameter("skipWelcome",skipWelcome?"true":"false");
			request.AddParameter("format","xml");
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
			// Same tag stripping as CreateSignUrl, with the same limits.
			return response.Content.Replace("<url>","").Replace("</url>","");
		}

		/// <summary>
		/// Generate the supplier signature from paramètrages
		/// </summary>
		public void PutProviderSignature()
		{
			// Requires a current transaction.
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			// Only the transaction id is posted; no signature data is sent from here.
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+this._transactionId+"/signature-fournisseur");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("id",this._transactionId);
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
		}

		/// <summary>
		/// Defive if a user have accepted the signature or not
		/// </summary>
		/// <param name="signatoryId"></param>
		/// <param name="voucherDescription"></param>
		/// <param name="voucherFile"></param>
		public void DeclareProffOfConsent(
			string signatoryId,
			string voucherDescription,
			string voucherFile)
		{
			// All three values are required; voucherFile is a local file path.
			if(string.IsNullOrWhiteSpace(signatoryId))
				throw new ArgumentNullException("signatoryId");
			if(string.IsNullOrWhiteSpace(voucherDescription))
				throw new ArgumentNullException("voucherDescription");
			if(string.IsNullOrWhiteSpace(voucherFile))
				throw new ArgumentNullException("voucherFile");
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			
			// The signatory id is in the path. In the form, the transaction id goes in "transacid"
			// and the signatory id in "id".
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/signatures/"+this._transactionId+"/consentement/"+signatoryId);
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.POST);
			request.AddParameter("transacid",this._transactionId);
			request.AddParameter("id",signatoryId);
			request.AddParameter("justificatif.description",voucherDescription);
			request.AddParameter("justificatif.file",voucherFile);
			// As in UploadDocumentToSign, the path is added as a form field and also as the
			// uploaded file part under the same name.
			request.AddFile("justificatif.file",voucherFile,"multipart/form-data");
			IRestResponse response=client.Execute(request);
			throwExceptionOnError(response);
		}

		/// <summary>
		/// Get the signed document
		/// </summary>
		/// <param name="transactionId"></param>
		/// <param name="name"></param>
		/// <param name="file"></param>
		[Obsolete]
		public void DownloadSignedDocument(string transactionId,string name,string file)
		{
			// This overload takes the transaction id as an argument and neither checks nor changes
			// _transactionId.
			if(string.IsNullOrWhiteSpace(transactionId))
				throw new ArgumentNullException("transactionId");
			if(string.IsNullOrWhiteSpace(file))
				throw new ArgumentNullException("file");
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+transactionId+"/contratSigne");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.GET);
			request.AddParameter("id",transactionId);
			request.AddParameter("nom",name);
			// contentDisposition is sent empty.
			request.AddParameter("contentDisposition","");
			IRestResponse response=client.Execute(request);
			
			throwExceptionOnError(response);
			// RawBytes is written to the path, replacing any existing file. A body that is neither
			// a PDF nor the JSON error shape is still written as is.
			File.WriteAllBytes(file, response.RawBytes);
		}
		/// <summary>
		/// Get the signed document
		/// </summary>
		/// <param name="name"></param>
		/// <param name="file"></param>
		public void DownloadSignedDocument(string name,string file)
		{
			// name is not checked and may be null.
			if(string.IsNullOrWhiteSpace(file))
				throw new ArgumentNullException("file");
			// Uses the current transaction, unlike the overload that takes an explicit id.
			if(_transactionId=="")
				throw new Exception("No transaction started.");
			RestClient client=new RestClient(_serviceURL+"/Contralia/api/transactions/"+_transactionId+"/contratSigne");
			client.CookieContainer=this._loginCookieContainer;
			RestRequest request=new RestRequest("/",Method.GET);
			request.AddParameter("id",_transactionId);
			request.AddParameter("nom",name);
			request.AddParameter("contentDisposition","");
			IRestResponse response=client.Execute(request);
			
			throwExceptionOnError(response);
			// Same write step as the other overload: after the error check, the body bytes go to
			// the file unchanged.
			File.WriteAllBytes(file, response.RawBytes);
		}
	}
}
