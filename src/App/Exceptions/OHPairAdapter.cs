using System;

namespace App.Exceptions {
	
	internal class OHPairAdapter : MailSender {
		public OHPairAdapter(Object obj, Object state) : base(obj, state) {
		}
	}
}
