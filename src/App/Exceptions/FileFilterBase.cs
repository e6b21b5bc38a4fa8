/*
 * Contract for filters that accept or reject a named entry of a directory.
 */
namespace App.Exceptions {
	internal abstract class FileFilterBase {
		public abstract bool Accept(FileReference dir, string name);
	}
}
