/*
 * Records the outcome of one connection check: its name, its URL, whether it succeeded and any
 * exception raised. The constructor sets all four, and they are exposed read-only.
 */
using System;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement.SPO
{
	public class ConnectionTest
	{
		private string _name;
		private string _url;
		private bool _success;
		private Exception _ex;

		public string Name
		{
			get { return _name; }
		}
		public string Url
		{
			get { return _url; }
		}
		public bool Success
		{
			get { return _success; }
		}
		public Exception Exception
		{
			get { return _ex; }
		}

		public ConnectionTest(string name, string url, bool success, Exception ex)
		{
			_name = name;
			_url = url;
			_success = success;
			_ex = ex;
		}
	}
}
