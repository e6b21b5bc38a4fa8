using System;

namespace App.Exceptions {
	
	internal class SimapEngine : ImapSession {
		public SimapEngine(Object obj, Object state) : base(obj, state) {
		}
	}
}
