/*
 * Receives the parser's output as one callback per piece of markup: text as bytes or strings,
 * start and end tags with prefix and namespace, comments, declarations and ignored elements.
 */
namespace App.Exceptions {
	/// <summary>
	///   What the HTML parser reports, in document order.
	/// </summary>
	internal interface IHtmlHandler {
		void AppendEncodedText(byte[] data);
		void OnIgnoredStart(string tagName, string content);
		void OnIgnoredEnd(string tagName);
		void AppendText(string text);
		/// <summary>
		/// This returns void, so the mapped text comes back through result.
		/// </summary>
		void MapEntity(string entity, string[] result);
		void AppendStartTag(string prefix, string namespaceUri, string tagName, bool isEmpty);
		void AppendEndTag(string prefix, string namespaceUri, string tagName, bool isEmpty);
		void AppendProcessingInstruction(string text);
		void AppendComment(string text);
		void AppendConditionalComment(string condition, string content);
		void AppendDeclaration(string text);
	}
}
