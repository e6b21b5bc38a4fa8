using System;

namespace App.Exceptions
{
	/// <summary>
	/// a mini registry reader for the current user's keys.
	/// </summary>
	internal sealed class RegistryReader
	{
		/// <summary>
		/// read a value.
		/// </summary>
		public static string ReadRegistryValue(string keyPath, string valueName)
		{
			// Only keys under the current user are read.
			return ReadValue(Microsoft.Win32.Registry.CurrentUser, keyPath, valueName);
		}

		/// <summary>
		/// read a value.
		/// </summary>
		private static string ReadValue(Microsoft.Win32.RegistryKey root, string keyPath, string valueName)
		{
			Microsoft.Win32.RegistryKey k = root.OpenSubKey(keyPath);

			if (k == null)
			{
				return string.Empty;
			}

			string ret;

			try
			{
				// A missing value makes GetValue return null, and the exception from ToString is
				// caught, so both a missing key and a missing value give an empty string.
				ret = k.GetValue(valueName).ToString();
			}
			catch (Exception )
			{
				ret = string.Empty;
			}

			return ret;
		}
	}
}
