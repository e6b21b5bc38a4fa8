namespace App.Exceptions {
	/// <summary>
	///   Marks the protocol components.
	/// </summary>
	internal interface IComponentOptions {
	}
}
