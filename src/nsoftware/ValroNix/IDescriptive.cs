namespace nsoftware.ValroNix {
	/// <summary>
	///   An item that describes its own properties for the designer.
	/// </summary>
	internal interface IDescriptive {
		string[] GetDescriptiveProps();
		bool GetShouldSerialize();
	}
}
