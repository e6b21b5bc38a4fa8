using System;

namespace App.Exceptions {
	
	internal class NntpEngine : NntpSession {
		public NntpEngine(Object obj, Object state) : base(obj, state) {
		}
	}
}
