namespace App.Exceptions {
	/// <summary>
	///   A server-side TLS callback; client channels take none.
	/// </summary>
	internal interface ServerCallback {
	}
}
