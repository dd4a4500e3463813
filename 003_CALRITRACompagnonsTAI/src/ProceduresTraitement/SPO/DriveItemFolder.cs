/*
 * Maps a JSON object with an optional childCount, which stays 0 when absent.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	[DataContract()]
	public class DriveItemFolder : SerializableObject
	{
		[JsonProperty("childCount")]
		[DataMember(IsRequired = false)]
		public int ChildCount;
	}
}
