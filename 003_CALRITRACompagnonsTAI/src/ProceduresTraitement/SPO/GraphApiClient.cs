/*
 * Wraps Microsoft Graph drive endpoints for one app registration: it gets app-only tokens through
 * the OAuth2 client-credentials grant, checks reachability stage by stage, and moves files between
 * a local folder and a drive folder. Each Graph call first runs the base class's token renewal,
 * then sends the cached bearer token through a new ApiCaller. FormatSubFolderPath turns folder
 * paths inside a drive into the colon-delimited form appended to "/root". DownloadFiles and
 * UploadFiles loop over the single-file methods one file at a time and share one rule: with
 * silentlyFail set, a failed file is skipped and a failed listing gives an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/sharepoint/dev/solution-guidance/security-apponly-azureacs
    /// 
    /// Azure Portal : Enterprise applications
    /// </summary>
    public class GraphApiClient : O365ApiClient
    {
        /// <summary>
        /// Stage labels passed as the first ConnectionTest argument, so a caller can tell which
        /// stage of the chained TestConnection overloads passed or failed.
        /// </summary>
        public const string CONNECTIONTEST_TENANT = "tenant";
        public const string CONNECTIONTEST_DRIVE = "drive";
        public const string CONNECTIONTEST_SUBFOLDER = "subfolder";
        public const string CONNECTIONTEST_ITEM = "item";

        public GraphApiClient(string tenantId, string clientId, string clientSecret)
            : base(tenantId, clientId, clientSecret)
        {
        }

        #region Get Access Token

        /// <summary>
        /// Connects to SPO with a AAD app's client-Id & Client-Secret & returns an Access-Token object.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.Exception">Unexpected API response</exception>
        protected override async Task<AccessToken> GetAccessToken()
        {
            // v2.0 token endpoint of the configured tenant; the ".default" scope below asks for an
            // app-only token carrying whatever Graph application permissions the app has been
            // granted.
            var url = "https://login.microsoftonline.com/" + _tenantId + "/oauth2/v2.0/token";

            var headers = new Dictionary<string, string>();
            headers.Add("Host", "login.microsoftonline.com");
            headers.Add("Content-Type", "application/x-www-form-urlencoded");
            headers.Add("Accept", "application/json");

            var form = new Dictionary<string, string>();
            form.Add("client_id", this._clientId);
            form.Add("client_secret", this._clientSecret);
            form.Add("scope", "https://graph.microsoft.com/.default");
            form.Add("grant_type", "client_credentials");

            // The form dictionary is sent url-encoded, matching the Content-Type header set above.
            var apiResult = await new ApiCaller().PostAsync(url, headers, form);

            AccessToken accessToken = null;
            accessToken = SerializableObject.Deserialize<AccessToken>(apiResult);
            // Created is set 10 seconds in the past, so it is not later than the real issue time
            // despite the request round trip.
            accessToken.Created = DateTime.Now.AddSeconds(-10);

            headers.Clear();
            form.Clear();

            // The token is only returned, not stored; RenewAccessTokenIfNecessary in the base
            // class is what assigns it to _accessToken.
            return accessToken;
        }

        #endregion

        #region Test Connection

        /// <summary>
        /// Test SPO-API connection using client-Id & Client-Secret stored in the API settings.
        /// </summary>
        /// <returns></returns>
        public async Task<ConnectionTest> TestConnection()
        {
            try
            {
                // Only the token request is exercised and its result is discarded, so a passing
                // test does not load _accessToken.
                await this.GetAccessToken();
                return new ConnectionTest(GraphApiClient.CONNECTIONTEST_TENANT, "", true, null);
            }
            catch (Exception ex) 
            {
                // Any failure, including an unexpected response that fails to deserialize, becomes
                // a failed tenant entry carrying the exception instead of propagating.
                return new ConnectionTest(GraphApiClient.CONNECTIONTEST_TENANT, "", false, ex);
            }
        }

        /// <summary>
        /// Test SPO-API connection using client-Id & Client-Secret stored in the API settings.
        /// </summary>
        /// <param name="driveId">Drive (site) id of the SPO parent folder.</param>
        /// <returns></returns>
        public async Task<List<ConnectionTest>> TestConnection(string driveId)
        {
            // Entries accumulate in stage order; a failed tenant test stops before any Graph call,
            // so a bad secret gives the one-entry list [tenant: false].
            var tests = new List<ConnectionTest>();

            var connectionTest = await this.TestConnection();
            tests.Add(connectionTest);
            if (!connectionTest.Success)
            {
                return tests;
            }

            // The tenant test did not keep its token, so on first use this is the call that
            // actually loads _accessToken.
            await this.RenewAccessTokenIfNecessary();

            var url = "https://graph.microsoft.com/v1.0/drives/" + driveId;

            var headers = new Dictionary<string, string>();
            headers.Add("Host", new Uri(url).Host);
            headers.Add("Authorization", "Bearer " + this._accessToken.Token);

            try
            {
                // The response body is ignored; only whether GetAsync throws decides success.
                await new ApiCaller().GetAsync(url, headers);

                tests.Add(new ConnectionTest(GraphApiClient.CONNECTIONTEST_DRIVE, url, true, null));
            }
            catch (System.Exception ex)
            {
                tests.Add(new ConnectionTest(GraphApiClient.CONNECTIONTEST_DRIVE, url, false, ex));
            }

            return tests;
        }

        /// <summary>
        /// Test SPO-API connection using client-Id & Client-Secret stored in the API settings.
        /// </summary>
        /// <param name="driveId">Drive (site) id of the SPO parent folder.</param>
        /// <returns></returns>
        public async Task<List<ConnectionTest>> TestConnection(string driveId, string driveSubFolder)
        {
            // Each wider overload reuses the narrower one and copies its list, so the result holds
            // one entry per stage reached: tenant, drive, then subfolder.
            var testsUpTo = await this.TestConnection(driveId);
            var tests = new List<ConnectionTest>(testsUpTo);
            // Last() is the deepest stage attempted; if it failed, later stages are skipped, e.g.
            // an unknown driveId returns [tenant: true, drive: false].
            if (!testsUpTo.Last().Success)
            {
                return tests;
            }

            await this.RenewAccessTokenIfNecessary();

            // An empty driveSubFolder makes FormatSubFolderPath return "", so this probes the
            // drive root itself.
            var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/root" + this.FormatSubFolderPath(driveSubFolder);

            var headers = new Dictionary<string, string>();
            headers.Add("Host", new Uri(url).Host);
            headers.Add("Authorization", "Bearer " + this._accessToken.Token);

            try
            {
                await new ApiCaller().GetAsync(url, headers);

                tests.Add(new ConnectionTest(GraphApiClient.CONNECTIONTEST_SUBFOLDER, url, true, null));
            }
            catch (System.Exception ex)
            {
                tests.Add(new ConnectionTest(GraphApiClient.CONNECTIONTEST_SUBFOLDER, url, false, ex));
            }

            return tests;
        }

        /// <summary>
        /// Test SPO-API connection using client-Id & Client-Secret stored in the API settings.
        /// </summary>
        /// <param name="driveId">Drive (site) id of the SPO parent folder.</param>
        /// <returns></returns>
        public async Task<List<ConnectionTest>> TestConnection(string driveId, string driveSubFolder, string driveFileName)
        {
            // Same chaining one level deeper, giving up to four entries ending with the item
            // stage.
            var testsUpTo = await this.TestConnection(driveId, driveSubFolder);
            var tests = new List<ConnectionTest>(testsUpTo);
            if (!testsUpTo.Last().Success)
            {
                return tests;
            }            

            await this.RenewAccessTokenIfNecessary();

            var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/root" + this.FormatSubFolderPath(driveSubFolder, driveFileName);

            var headers = new Dictionary<string, string>();
            headers.Add("Host", new Uri(url).Host);
            headers.Add("Authorization", "Bearer " + this._accessToken.Token);

            try
            {
                await new ApiCaller().GetAsync(url, headers);

                tests.Add(new ConnectionTest(GraphApiClient.CONNECTIONTEST_ITEM, url, true, null));
            }
            catch (System.Exception ex)
            {
                tests.Add(new ConnectionTest(GraphApiClient.CONNECTIONTEST_ITEM, url, false, ex));
            }

            return tests;
        }

        #endregion

        #region Basic Methods

        /// <summary>
        /// Performs an authorized GET call on the given API url.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private async Task<string> Get(string url)
        {
            // Renewing first means the header below never carries a token that is within five
            // minutes of its expiry.
            await this.RenewAccessTokenIfNecessary();

            var headers = new Dictionary<string, string>();
            headers.Add("Host", new Uri(url).Host);
            headers.Add("Authorization", "Bearer " + this._accessToken.Token);

            // Returns the raw response body; callers deserialize it themselves.
            var overallApiResult = await new ApiCaller().GetAsync(url, headers);
            return overallApiResult;
        }

        /// <summary>
        /// Turns a file name pattern into an anchored regex where only '*' is a wildcard; '?' and
        /// the other listed metacharacters match literally. Backslash is escaped first, since
        /// escaping it later would double the backslashes the other replacements insert. '*'
        /// becomes ".+", so it needs at least one character: "CIVA_RES_511_*.json" gives
        /// "^CIVA_RES_511_.+\.json$", and "*.*" gives "^.+\..+$", which rejects names with no dot.
        /// </summary>
        private string WildcardToRegEx(string input)
        {
            // Escape special reg-ex characters, but not the asterisk
            var regexStr = input.Replace("\\", "\\\\")
                                .Replace("+", "\\+")
                                .Replace("?", "\\?")
                                .Replace("^", "\\^")
                                .Replace("$", "\\$")
                                .Replace(".", "\\.")
                                .Replace("[", "\\[")
                                .Replace("]", "\\]")
                                .Replace("{", "\\{")
                                .Replace("}", "\\}")
                                .Replace("(", "\\(")
                                .Replace(")", "\\)")
                                .Replace("|", "\\|")
                                .Replace("/", "\\/")
                                .Replace("*", ".+");

            // Add anchor at beginning and end to they this must match the entire string
            regexStr = "^" + regexStr + "$";

            return regexStr;
        }

        #endregion

        #region Download

        /// <summary>
        /// Downloads a file as a byte-array. (returned-result = file's binaries)
        /// </summary>
        /// <param name="driveId">SPO drive id ('Site ID')</param>
        /// <param name="driveSubFolderPath">Sub-folder path eg. 'testCompanion/test_waitingFiles'</param>
        /// <param name="driveFileName">File name</param>
        /// <returns>File binaries byte-array</returns>
        public async Task<byte[]> DownloadFile(string driveId, string driveSubFolderPath, string driveFileName)
        {
            // Two requests: the item's metadata from Graph, then its bytes from the download URL
            // found in that metadata.
            await this.RenewAccessTokenIfNecessary();

            var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/root" + this.FormatSubFolderPath(driveSubFolderPath, driveFileName);

            var headers = new Dictionary<string, string>();
            headers.Add("Host", new Uri(url).Host);
            headers.Add("Authorization", "Bearer " + this._accessToken.Token);

            var overallApiResult = await new ApiCaller().GetAsync(url, headers);
            var apiResult = SerializableObject.Deserialize<DriveItem>(overallApiResult);

            using (WebClient wc = new WebClient())
            {
                // This second request goes through WebClient with no Authorization header, and
                // DownloadData blocks the thread until the whole file is held in memory.
                var bytes = wc.DownloadData(apiResult.MicrosoftGraphDownloadUrl);
                return bytes;
            }
        }

        /// <summary>
        /// Downloads files using a file name logic.
        /// </summary>
        /// <param name="driveId">SPO drive id ('Site ID')</param>
        /// <param name="driveSubFolderPath">Sub-folder path eg. 'testCompanion/test_waitingFiles'</param>
        /// <param name="driveFileNameLogic">File name logic (Wildcards accepted: '*.*', 'CIVA_RES_511_*. json'...)</param>
        /// <param name="localFolderPath">If supplied, files will be created locally and the output will only contain local file paths. If empty, output object will instead contain file binaries.</param>
        /// <param name="overwrite">Indicates whether local file overwriting is authorized (only used in local file saving mode)</param>
        /// <param name="silentlyFail">Indicates whether errors are to be raised, or suppressed</param>
        public async Task<Dictionary<string, byte[]>> DownloadFiles(string driveId, string driveSubFolderPath, string driveFileNameLogic,
            string localFolderPath = null, bool overwrite = true, bool silentlyFail = false)
        {
            // Keys depend on the mode: the file name with its bytes when localFolderPath is empty,
            // or the full local path with an empty array once the file has been written to disk.
            var filesBinaries = new Dictionary<string, byte[]>();

            try
            {
                // Lists the folder's children in one request asking for up to 10000 entries; only
                // this one response is read.
                var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/root" + this.FormatSubFolderPath(driveSubFolderPath) + "/children?$top=10000";
                var itemCollectionResponse = await this.Get(url);
                // Items with a Folder facet are subfolders and are dropped, leaving only files.
                var items = SerializableObject.Deserialize<DriveItemCollection>(itemCollectionResponse).Value
                    .Where(i => i.Folder == null)
                    .ToList();

                // Apply wildcards
                var regex = new Regex(this.WildcardToRegEx(driveFileNameLogic));
                // Matching is case-sensitive, since the Regex is built without IgnoreCase.
                items = items.Where(f => regex.IsMatch(f.Name))
                    .ToList();

                // Download binaries
                foreach (var fileItem in items)
                {
                    try
                    {
                        // Each match goes through DownloadFile, which fetches the item's metadata
                        // again by name before downloading its bytes.
                        byte[] fileBinaries = await this.DownloadFile(driveId, driveSubFolderPath, fileItem.Name);

                        if (string.IsNullOrEmpty(localFolderPath))
                        {
                            filesBinaries.Add(fileItem.Name, fileBinaries);
                            continue;
                        }

                        var filePath = localFolderPath + "\\" + fileItem.Name;
                        // With overwrite false, an existing file raises IOException here; the
                        // per-file catch below rethrows it or, with silentlyFail, skips the file,
                        // leaving the local copy untouched and the name absent from the result.
                        if (System.IO.File.Exists(filePath) && !overwrite)
                        {
                            throw new IOException("Le fichier '" + filePath + "' existe déjà.");
                        }

                        // Deleting first matters because FileMode.OpenOrCreate does not truncate:
                        // shorter content written into an existing file would keep its old
                        // trailing bytes. File.Delete does nothing when the file is absent.
                        System.IO.File.Delete(filePath);
                        using (System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write))
                        {
                            fs.Write(fileBinaries, 0, fileBinaries.Length);
                        }

                        filesBinaries.Add(filePath, new byte[] { }); // means properly downloaded & created in local folder
                    }
                    catch (Exception ex)
                    {
                        // With silentlyFail the loop moves on to the next file and the failed one
                        // is simply missing from the dictionary.
                        if (!silentlyFail)
                        {
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure before the loop, such as the listing call or deserialization, returns
                // the empty dictionary when silenced.
                if (!silentlyFail)
                {
                    throw ex;
                }
            }

            return filesBinaries;
        }

        /// <summary>
        /// Looks up one item's metadata by folder path and file name. Path.GetFileName keeps only
        /// the last segment of driveFileName, so "a/b/c.json" is looked up as "c.json" inside
        /// driveSubFolderPath. With failsIfNotFound false, an exception whose message contains
        /// "404" gives null; every other error is rethrown.
        /// </summary>
        public async Task<DriveItem> GetDriveItem(string driveId, string driveSubFolderPath, string driveFileName, bool failsIfNotFound = true)
        {
            await this.RenewAccessTokenIfNecessary();
            // Uses the "/items/root" form of the root address, where the other methods use
            // "/root".
            var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/items/root" + this.FormatSubFolderPath(driveSubFolderPath, Path.GetFileName(driveFileName));

            var headers = new Dictionary<string, string>();
            headers.Add("Host", new Uri(url).Host);
            headers.Add("Authorization", "Bearer " + this._accessToken.Token);
            headers.Add("Content-Type", "application/json");

            DriveItem item = null;
            try
            {
                var overallApiResult = await new ApiCaller().GetAsync(url, headers);
                item = JsonConvert.DeserializeObject<DriveItem>(overallApiResult);
            }
            catch (Exception ex)
            {
                if (failsIfNotFound || !ex.Message.Contains("404"))
                {
                    throw ex;
                }
            }
            return item;
        }

        #endregion

        #region Upload

        /// <summary>
        /// Uploads a file to SPO and returns the DriveItem created/updated.
        /// </summary>
        /// <param name="localFilePath">Source file path</param>
        /// <param name="driveId">SPO drive id ('Site ID')</param>
        /// <param name="driveSubFolderPath">Sub-folder path eg. 'testCompanion/test_waitingFiles'</param>
        /// <param name="overwrite">If true, an existing file will be replaced by the local one.</param>
        /// <returns>DriveItem</returns>
        public async Task<DriveItem> UploadFile(string localFilePath, string driveId, string driveSubFolderPath, bool overwrite = true)
        {
            await this.RenewAccessTokenIfNecessary();

            string jsonResponse = null;
            var fileName = Path.GetFileName(localFilePath);

            // With overwrite false, existence is checked through GetDriveItem in its non-throwing
            // mode, so a missing file gives null and the upload goes ahead; with overwrite true no
            // check is made.
            if (!overwrite)
            {
                var existingItem = await this.GetDriveItem(driveId, driveSubFolderPath, fileName, false);
                if (existingItem != null) // it already exists
                {                    
                    throw new IOException("le fichier " + existingItem.WebUrl + " existe déjà.");
                }
            }

            // The whole file is read into memory, and its length picks the upload path.
            var fileContent = File.ReadAllBytes(localFilePath);

            var maxUploadByteSize = 4000000; // 4 millions of bytes
            // At 4,000,000 bytes or more an upload session is used; below that, one PUT to
            // /content, so a 3,999,999-byte file goes in a single request.
            var isLargeUploadRequired = fileContent.Length >= maxUploadByteSize;
            if (isLargeUploadRequired)
            {
                //// --- CASE OF FILE > x Mo NECESSITING UPLOAD INITIALISATION

                // Init
                var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/items/root" + this.FormatSubFolderPath(driveSubFolderPath, Path.GetFileName(localFilePath)) + "/createUploadSession";
                // conflictBehavior "replace" overwrites an existing item, and deferCommit false
                // lets the service complete the file as soon as the last range arrives.
                var posts = "{ \"item\": { \"@microsoft.graph.conflictBehavior\": \"replace\" }, \"deferCommit\": false }";

                var headers = new Dictionary<string, string>();
                headers.Add("Host", new Uri(url).Host);
                headers.Add("Authorization", "Bearer " + this._accessToken.Token);
                headers.Add("Content-Type", "application/json");
                // posts.Length counts characters, which equals the byte count because the body is
                // ASCII.
                headers.Add("Content-Length", posts.Length.ToString());

                var apiResult = await new ApiCaller().PostAsync(url, headers, posts);

                // The session response supplies the uploadUrl that receives every byte range.
                var uploadSession = SerializableObject.Deserialize<UploadSession>(apiResult);
                var uploadUrl = uploadSession.UploadUrl;

                // https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/driveitem_createuploadsession?view=odsp-graph-online#best-practices

                // Upload the fragments.
                // https://docs.microsoft.com/en-us/onedrive/developer/rest-api/api/driveitem_createuploadsession?view=odsp-graph-online#upload-bytes-to-the-upload-session
                int uploadBlockSize = 320 * 1024; // multiple of 320 KiB
                // offset is the first byte of the next range; the loop ends once it reaches the
                // file length.
                int offset = 0;

                // A 4,000,000-byte file is sent as 13 ranges: twelve of 327,680 bytes and a last
                // one, 3932160-3999999, of 67,840 bytes.
                while (offset < fileContent.Length)
                {
                    // The end byte is inclusive. For example, a 1,200,000-byte file is sent as
                    // 0-327679, 327680-655359, 655360-983039 and 983040-1199999.
                    var endByte = Math.Min(offset + uploadBlockSize - 1, fileContent.Length - 1);
                    var actualUploadSize = (endByte - offset) + 1;
                    // Skip/Take walks the array from its start for every chunk and copies the
                    // fragment into a new array.
                    var fileContentFragment = fileContent.Skip(offset).Take(actualUploadSize).ToArray();

                    // A new header set without Authorization: range PUTs go to the uploadUrl from
                    // the session response.
                    headers = new Dictionary<string, string>();
                    headers.Add("Host", new Uri(uploadUrl).Host);
                    headers.Add("Content-Length", actualUploadSize.ToString());
                    // Bounds are inclusive and followed by the total size, e.g. "bytes
                    // 0-327679/4000000" for the first range.
                    headers.Add("Content-Range", string.Format("bytes {0}-{1}/{2}", offset, endByte, fileContent.Length));
                    // Each response overwrites jsonResponse, so after the loop it holds the last
                    // range's response, the one parsed below.
                    jsonResponse = await new ApiCaller().PutAsync(uploadUrl, headers, fileContentFragment);

                    offset = endByte + 1;
                }
            }
            else
            {
                //// --- CASE OF FILE < x Mo UPLOADED EN SINGLE PASS

                var url = "https://graph.microsoft.com/v1.0/drives/" + driveId + "/root" + this.FormatSubFolderPath(driveSubFolderPath, Path.GetFileName(localFilePath)) + "/content";

                var headers = new Dictionary<string, string>();
                headers.Add("Host", new Uri(url).Host);
                headers.Add("Authorization", "Bearer " + this._accessToken.Token);

                jsonResponse = await new ApiCaller().PutAsync(url, headers, fileContent);
            }

            // Both paths end here: the single-PUT reply or the final range reply is parsed as the
            // created or updated item.
            var driveItem = JsonConvert.DeserializeObject<DriveItem>(jsonResponse);

            return driveItem;
        }

        /// <summary>
        /// Uploads 1 or several files to SharePoint.
        /// </summary>
        /// <param name="driveId"></param>
        /// <param name="driveSubFolderPath"></param>
        /// <param name="localFileNameLogic">File or file name logic (Wildcards accepted: '*.*', 'CIVA_DEM_presquestionnaire_*.json'...)</param>
        /// <param name="localFolderPath"></param>
        /// <param name="overwrite"></param>
        /// <param name="silentlyFail"></param>
        /// <returns></returns>
        public async Task<List<DriveItem>> UploadFiles(string driveId, string driveSubFolderPath, string localFileNameLogic,
            string localFolderPath, bool overwrite = true, bool silentlyFail = false)
        {
            var uploadedFiles = new List<DriveItem>();

            try
            {
                // Directory.GetFiles applies the file system search pattern, not WildcardToRegEx,
                // so '?' acts as a wildcard here; a missing folder throws and lands in the outer
                // catch.
                var filePaths = Directory.GetFiles(localFolderPath, localFileNameLogic);
                foreach (var filePath in filePaths)
                {
                    try
                    {
                        // Files are uploaded one at a time in the order GetFiles returns them;
                        // with silentlyFail a failed one is skipped and left out of the list.
                        var driveItem = await this.UploadFile(filePath, driveId, driveSubFolderPath, overwrite);
                        uploadedFiles.Add(driveItem);
                    }
                    catch (Exception ex)
                    {
                        if (!silentlyFail)
                        {
                            throw ex;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!silentlyFail)
                {
                    throw ex;
                }
            }

            // When silenced, the list holds only the successful uploads and is empty if the folder
            // could not be read.
            return uploadedFiles;
        }

        #endregion

        #region Misc

        /// <summary>
        /// subFolderPath: 'https://{tenant}.sharepoint.com/sites/{site_id}/{drive_id}/{subfolder_path}/{file_name}'
        /// Use forward slashes (https://blogs.msdn.microsoft.com/jpsanders/2017/08/28/path-to-a-file-or-folder-in-sharepoint-library-via-graph/)
        /// </summary>
        /// <param name="subFolderPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private string FormatSubFolderPath(string subFolderPath, string fileName = null)
        {
            // Builds the ":/path:" suffix appended to a root reference. For
            // ("testCompanion/test_waitingFiles/", "a.json"): colons trimmed, leading slash
            // forced, trailing slash removed giving "/testCompanion/test_waitingFiles", then
            // "/a.json" appended and the whole wrapped as
            // ":/testCompanion/test_waitingFiles/a.json:".
            var formatted = "";
            if (!string.IsNullOrEmpty(subFolderPath))
            {
                // Colons supplied by the caller are stripped from both ends so the wrapping below
                // does not double them.
                formatted = subFolderPath.Trim(':');
                formatted = '/' + formatted.TrimStart('/');
                formatted = formatted.TrimEnd('/');
            }
            // A file name alone gives ":/a.json:", addressing the file directly under root.
            if (!string.IsNullOrEmpty(fileName))
            {
                formatted += '/';
                formatted += fileName.Trim(':');
            }
            // With both parts empty the result stays "", leaving URLs that address the root
            // itself.
            if (formatted != "")
            {
                formatted = ":" + formatted + ":";
            }

            return formatted;
        }

        #endregion
    }
}
