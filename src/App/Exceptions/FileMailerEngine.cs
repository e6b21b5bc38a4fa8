using System;

namespace App.Exceptions {
	
	internal class FileMailerEngine : MimeMessageSession {
		public FileMailerEngine(Object obj, Object state) : base(obj, state) {
		}
	}
}
