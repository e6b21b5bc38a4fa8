using System;

namespace App.Exceptions {
	sealed class QueuedFileFilter : FileFilterBase {
		public QueuedFileFilter() {
		}
		
		public bool IsQueueFile(FileReference file, String name) {
			return name.EndsWith(".queued");
		}
	}
}
