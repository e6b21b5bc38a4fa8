using System;

namespace App.Exceptions {
	
	internal class ProtocolEngine : MailSender {
		public ProtocolEngine(Object obj, Object state) : base(obj, state) {
		}
	}
}
