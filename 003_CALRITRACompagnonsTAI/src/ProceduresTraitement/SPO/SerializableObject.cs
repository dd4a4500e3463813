/*
 * Base class for JSON-mapped types, converting them to and from JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	public abstract class SerializableObject
	{
		public String Serialize()
		{
			return JsonConvert.SerializeObject(this);
		}

		public static String Serialize(Object o)
		{
			return JsonConvert.SerializeObject(o);
		}

		/// <summary>
		/// Only subclasses can be the target, and invalid JSON throws from JsonConvert.
		/// </summary>
		public static T Deserialize<T>(String json) where T : SerializableObject
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
