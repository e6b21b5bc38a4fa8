using System;

namespace App.Exceptions {
	/// <summary>
	///   Recipient lists by kind (0 To, 1 Cc, 2 Bcc).
	/// </summary>
	internal static class HeaderAccessor {
		/// <summary>
		///   Replaces the recipients of a kind by the comma-separated address list.
		/// </summary>
		public static void SetRecipients(ObjectList recipients, string addressList, int kind) {
			// Goes backwards so that removing an item does not shift the ones not yet visited.
			// Only recipients of this kind are removed.
			for (int i = recipients.Size() - 1; i >= 0; i--) {
				EnvelopeAddress old = recipients.ItemAt(i) as EnvelopeAddress;
				if (old != null && old.GetKind() == kind) recipients.RemoveItemAt(i);
			}
			bool quoted = false;
			int start = 0;
			addressList = ByteSegments.EmptyIfNull(addressList);
			// i equal to Length acts as a final comma, so the last item is added too.
			for (int i = 0; i <= addressList.Length; i++) {
				// Commas inside double quotes do not split, as in "\"Doe, J\" <j@x>".
				if (i < addressList.Length && addressList[i] == '"') quoted = !quoted;
				if (i < addressList.Length && (quoted || addressList[i] != ',')) continue;
				string item = addressList.Substring(start, i - start).Trim();
				start = i + 1;
				if (item.Length == 0) continue;
				// Uses the last '<' and '>', so brackets in the display name do not matter.
				// Without both, the whole item is the address.
				int open = item.LastIndexOf('<');
				int close = item.LastIndexOf('>');
				if (open >= 0 && close > open) {
					recipients.Append(new EnvelopeAddress(item.Substring(0, open).Trim().Trim('"'), item.Substring(open + 1, close - open - 1).Trim(), "", kind));
				} else {
					recipients.Append(new EnvelopeAddress("", item, "", kind));
				}
			}
		}

		public static string GetRecipients(ObjectList recipients, int kind) {
			string result = "";
			for (int i = 0; i < recipients.Size(); i++) {
				EnvelopeAddress recipient = recipients.ItemAt(i) as EnvelopeAddress;
				if (recipient == null || recipient.GetKind() != kind) continue;
				// Recipients are joined with ", ".
				result += ((result.Length > 0) ? ", " : "") + recipient.ToHeaderText();
			}
			return result;
		}
	}
}
