/*
 * Base for Office 365 API clients: it stores the tenant and app credentials, caches one access
 * token, and leaves fetching a new one to the subclass's GetAccessToken. Subclasses call
 * RenewAccessTokenIfNecessary before each request and then read _accessToken for the bearer
 * header.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
    public abstract class O365ApiClient
    {
        #region Properties

        /// <summary>
        /// Active Web API access token (authorizes access to Graph API)
        /// </summary>
        protected AccessToken _accessToken = null;

        /// <summary>
        /// Web API client context
        /// </summary>
        protected ApiCaller __apiclr = null;
        protected string _tenantId;
        protected string _clientId;
        protected string _clientSecret;

        #endregion

        #region Getters/Setters
        public AccessToken AccessToken { get { return _accessToken; } }

        /// <summary>
        /// Web API client context
        /// </summary>
        protected ApiCaller _apiCaller
        {
            get
            {
                // Created on first read, so later reads share one ApiCaller until the setter
                // replaces it.
                if (this.__apiclr == null)
                    this.__apiclr = new ApiCaller();
                return __apiclr;
            }
            set { this.__apiclr = value; }
        }
        #endregion

        #region Constructors

        public O365ApiClient(string tenantId, string clientId, string clientSecret)
        {
            this._tenantId = tenantId;
            this._clientId = clientId;
            this._clientSecret = clientSecret;
        }

        #endregion

        #region Abstract methods

        /// <summary>
        /// Tenant-specific Access Token retrieval
        /// </summary>
        /// <returns></returns>
        protected abstract Task<AccessToken> GetAccessToken();

        #endregion

        #region Token renewal

        protected async Task RenewAccessTokenIfNecessary()
        {
            // Renews when no token is cached or within five minutes of its Expires time, e.g. a
            // token expiring at 10:00 is replaced by the first call after 9:55.
            if (this._accessToken == null ||
                (DateTime.Now > (this._accessToken?.Expires.AddMinutes(-5))))
            {
                this._accessToken = await this.GetAccessToken();
            }
        }

        #endregion
    }
}
