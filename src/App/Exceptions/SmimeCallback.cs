namespace App.Exceptions {
	/// <summary>
	///   Told when a decoded attachment is about to be saved.
	/// </summary>
	internal interface SmimeCallback {
		/// <summary>
		/// The flags report a missing disposition, a sanitized disposition name and a duplicate
		/// file.
		/// </summary>
		void OnSaveAttachment(string dispositionFileName, string contentType, bool nullDisposition, bool dispositionNameSanitized, bool duplicateFile);
	}
}
