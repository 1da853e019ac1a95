/*
 * Serializable record of one airplane message, with its content guid, sender guid, timestamp and
 * viewed flag.
 */
using System;

namespace SoldeLia
{
	[Serializable]
	public class Airplane
	{
		public string contentguid;
		public string content;
		public string userguid;
		public string timestamp;
		public bool viewed;

		public override string ToString()
		{
			return "[Airplane] Content:" + content + " User:" + userguid + " Guid: " + contentguid;
		}
	}
}
