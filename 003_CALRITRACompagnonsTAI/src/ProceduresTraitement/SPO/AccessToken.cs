/*
 * Holds an OAuth-style token response read from JSON and works out when the token expires.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	[DataContract()]
	public class AccessToken : SerializableObject
	{
		// Date à laquelle le premier appel a été fait
		public DateTime Created;

		[JsonProperty("token_type")]
		[DataMember()]
		public String TokenType;

		[JsonProperty("expires_in")]
		[DataMember()]
		public Int32 ExpiresIn;

		[JsonProperty("access_token")]
		[DataMember()]
		public String Token;

		public DateTime Expires
		{
			get
			{
				// Adds the lifetime in seconds to Created. For example, a Created of 10:00:00 with
				// an ExpiresIn of 3600 gives 11:00:00. If Created is never set, the result is
				// DateTime.MinValue plus the lifetime.
				DateTime result = Created.AddSeconds(ExpiresIn);
				return result; }
		}
	}
}
