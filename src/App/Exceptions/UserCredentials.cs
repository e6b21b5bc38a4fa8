namespace App.Exceptions {
	/// <summary>
	///   Acting as another user to see that user's certificate stores: Windows logon impersonation, which
	///   this platform does not have, so changing the user refuses.
	/// </summary>
	internal class UserCredentials {
		public void LogOn(string user, string password) {
			throw new EngineException(10286, "Changing the user is only supported on Windows.");
		}

		/// <summary>
		/// Does nothing, since LogOn always throws; callers can still pair the two calls.
		/// </summary>
		public void Revert() {
		}
	}
}
