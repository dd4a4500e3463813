/*
 * Maps an upload session response: when it expires, the ranges still expected and the URL that
 * content is sent to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	[DataContract()]
	public class UploadSession : SerializableObject
	{
		[JsonProperty("@odata.context")]
		[DataMember(IsRequired = false)]
		public String ODataContext;

		/// <summary>
		/// A missing expirationDateTime leaves this at DateTime.MinValue.
		/// </summary>
		[JsonProperty("expirationDateTime")]
		[DataMember(IsRequired = false)]
		public DateTime ExpirationDateTime;

		[JsonProperty("nextExpectedRanges")]
		[DataMember(IsRequired = false)]
		public List<String> NextExpectedRanges;

		[JsonProperty("uploadUrl")]
		[DataMember(IsRequired = false)]
		public String UploadUrl;
	}
}
