using System;

namespace App.Exceptions {
	internal static class ComponentInfo {
		/// <summary>
		///   An identifier of this machine, reported by Config("NodeID").
		/// </summary>
		public static string GetNodeId() {
			// Takes the first 8 bytes of the SHA-1 of the upper-cased machine name as 16 hex
			// digits, so the value stays the same while the name does.
			byte[] hash = System.Security.Cryptography.SHA1.Create().ComputeHash(ByteSegments.Latin1Bytes(Environment.MachineName.ToUpper()));
			return BitConverter.ToString(hash, 0, 8).Replace("-", "");
		}
	}
}
