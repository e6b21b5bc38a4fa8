using System;
namespace App.Exceptions {
	internal class MailEngine : Pop3Client {
		public MailEngine(Object obj, Object state) : base(obj, state) {
		}
	}
}
