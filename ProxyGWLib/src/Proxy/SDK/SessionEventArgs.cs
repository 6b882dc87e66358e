/*
 * Event data carrying error text, a workstation identifier and a key.
 */
using System;

namespace Proxy.SDK
{
	public class SessionEventArgs : EventArgs
	{
		public string ErrorText { get; set; }
		public string WorkstationId { get; set; }
		public string key { get; set; }
	}

}
