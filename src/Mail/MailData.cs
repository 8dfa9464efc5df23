/*
 * Serializable containers for one mail message: sender and recipient each carry an id and a name,
 * and the other fields are plain strings.
 */
using System;

namespace Mail
{
	
	[Serializable]
	public class From
	{
		public string id;
		public string name;
	}

	[Serializable]
	public class To
	{
		public string id;
		public string name;
	}

	[Serializable]
	public class MailData
	{
		public string ID;
		public From From;
		public To To;
		public string Subject;
		public string Flags;
		public string Body;
		public string Time;
	
	}
}
