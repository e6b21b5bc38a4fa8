namespace App.Exceptions {
	/// <summary>
	///   An attribute of a start tag: its name and its unquoted value ("" when it has none).
	/// </summary>
	internal sealed class HtmlAttribute {
		private string name;
		private string value;

		internal HtmlAttribute(string name, string value) {
			this.name = name;
			this.value = value;
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return value;
		}
	}
}
