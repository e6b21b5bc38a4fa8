// Stand-in for the product's licence key store. No licence key is installed on this machine and none
// is made here: every runtime key is refused and no installed key is found.
using System;

namespace App.Exceptions {
	internal static class LicenseKeyStore {
		/// <summary>
		///   Validates a runtime key for a product: with no key installed, every key is refused.
		/// </summary>
		public static void Validate(int product, Type type, string key) {
			throw new EngineException(-1, "No valid license found for " + ((type == null) ? "this component" : type.Name) + ": no license key is installed.");
		}

		/// <summary>
		///   The licence key installed for a product: none.
		/// </summary>
		public static string b(int product, Type type, ref int status) {
			status = 0;
			return null;
		}
	}
}
