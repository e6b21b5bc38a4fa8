// Stand-in for the product's runtime licence context: a runtime context holding saved keys in memory.
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;

namespace App.Exceptions {
	internal class RuntimeLicenseContext : LicenseContext {
		private Hashtable keys = new Hashtable();

		public override LicenseUsageMode UsageMode {
			get { return LicenseUsageMode.Runtime; }
		}

		public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly) {
			return (string)keys[type];
		}

		public override void SetSavedLicenseKey(Type type, string key) {
			keys[type] = key;
		}
	}
}
