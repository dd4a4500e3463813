/*
 * Maps an OData collection response: an optional @odata.context string and the items listed under
 * "value", which are deserialized as DriveItem objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	// https://learn.microsoft.com/en-us/graph/query-parameters?tabs=http
	//@odata.context: "https://graph.microsoft.com/v1.0/$metadata#Collection(user)",
	[DataContract()]
	public class DriveItemCollection : SerializableObject
	{
		[JsonProperty("@odata.context")]
		[DataMember(IsRequired = false)]
		public String ODataContext;

		[JsonProperty("value")]
		[DataMember()]
		public List<DriveItem> Value;
	}
}
