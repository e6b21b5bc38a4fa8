/*
 * Accepts only files whose name ends with the .queued extension.
 */
using System;

namespace App.Exceptions {
	sealed class QueuedFileFilter : FileFilterBase {
		public QueuedFileFilter() {
		}
		
		public override bool Accept(FileReference file, String name) {
			return name.EndsWith(".queued");
		}
	}
}
