/*
 * Holds a Microsoft Graph driveItem as read from JSON, with Newtonsoft property names and
 * DataContract members for the same fields.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	[DataContract()]
	public class DriveItem : SerializableObject
	{
		/// <summary>
		/// The key starts with @, so the JsonProperty name is needed to bind it.
		/// </summary>
		[JsonProperty("@odata.context")]
		[DataMember(IsRequired = false)]
		public String ODataContext;

		[JsonProperty("@microsoft.graph.downloadUrl")]
		[DataMember(IsRequired = false)]
		public String MicrosoftGraphDownloadUrl;

		[JsonProperty("eTag")]
		[DataMember(IsRequired = false)]
		public String ETag;

		[JsonProperty("id")]
		[DataMember(IsRequired = false)]
		public String ID;

		[JsonProperty("name")]
		[DataMember(IsRequired = false)]
		public String Name;

		[JsonProperty("webUrl")]
		[DataMember(IsRequired = false)]
		public String WebUrl;

		/// <summary>
		/// Size and the two dates are value types, so when the JSON lacks them they stay at 0 and
		/// DateTime.MinValue, not null.
		/// </summary>
		[JsonProperty("size")]
		[DataMember(IsRequired = false)]
		public long Size;

		[JsonProperty("createdDateTime")]
		[DataMember(IsRequired = false)]
		public DateTime CreatedDateTime;

		[JsonProperty("lastModifiedDateTime")]
		[DataMember(IsRequired = false)]
		public DateTime LastModifiedDateTime;

		/// <summary>
		/// File and Folder each stay null unless the JSON carries that object.
		/// </summary>
		[JsonProperty("file")]
		[DataMember(IsRequired = false)]
		public DriveItemFile File;

		[JsonProperty("folder")]
		[DataMember(IsRequired = false)]
		public DriveItemFolder Folder;
	}
}
