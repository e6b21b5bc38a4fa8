/*
 * Base for engine data objects: shallow memberwise Clone, empty content text.
 */
using System;

namespace App.Exceptions {
	internal abstract class SettingsBase : ICloneable {
		public virtual object Clone() {
			return MemberwiseClone();
		}

		public virtual string GetContentText() {
			return "";
		}
	}
}
