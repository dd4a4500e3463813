/*
 * Maps a file description that carries only an optional MIME type.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	[DataContract()]
	public class DriveItemFile : SerializableObject
	{
		[JsonProperty("mimeType")]
		[DataMember(IsRequired = false)]
		public String MimeType;
	}
}
