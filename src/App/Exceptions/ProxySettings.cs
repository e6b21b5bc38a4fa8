/*
 * Reads the current user's Internet proxy settings from the registry and decides whether a host,
 * port or scheme appears in the proxy bypass list. Each static method reads one value under the
 * Internet Settings key through RegistryReader. IsProxyEnabled and GetProxyServer either rethrow a
 * failure or return a fallback, depending on throwOnError. IsBypassed swallows every error and
 * answers false.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace App.Exceptions
{
	/// <summary>
	///   Proxy settings taken from the current user's Internet settings.
	/// </summary>
	/// <remarks>
	///   Proxy settings taken from the current user's Internet settings.
	/// </remarks>
	internal sealed class ProxySettings : SettingsBase
	{
		private const string InternetSettingsKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";

		public string ProxyAddress = "";

		private string proxyHost = "";
		private int proxyPort = 80;

		private string socksHost = "";
		private int socksPort = 0;
		private string tunnelHost = ""; 
		private int tunnelPort = 0;
		private bool keepAlive = false;

		public ProxySettings()
		{

		}

		/// <summary>
		/// whether a proxy is enabled in the Internet settings.
		/// </summary>
		public static bool IsProxyEnabled(bool throwOnError)
		{
			try
			{
				// The value must be exactly "1". Anything else counts as disabled, including the
				// empty string RegistryReader returns for a missing key or value.
				return RegistryReader.ReadRegistryValue(InternetSettingsKey, "ProxyEnable").Equals("1");
			}
			catch
			{
				if (throwOnError) throw;
				return false;
			}
		}

		public static string GetProxyServer(bool throwOnError)
		{
			try
			{
				return RegistryReader.ReadRegistryValue(InternetSettingsKey, "ProxyServer");
			}
			catch
			{
				if (throwOnError) throw;
				return "";
			}
		}

		public static bool IsBypassed(string host, int port, string scheme)
		{
			try
			{
				// get the string
				string override_value = RegistryReader.ReadRegistryValue(InternetSettingsKey, "ProxyOverride");

				// An empty or blank override list means nothing is bypassed.
				if ((override_value == null) || (override_value.Trim().Length == 0))
				{
					// if it's null or empty, nothing to do here
					return false;
				}

				// parse the override.
				String[] parts = override_value.Split(new char[] {';'}, StringSplitOptions.RemoveEmptyEntries);

				// Entries are trimmed and lowercased so later comparisons ignore case, e.g. "
				// *.Example.com; 8080 " becomes "*.example.com" and "8080".
				for (int i=0; i<parts.Length; i++)
				{
					parts[i] = parts[i].Trim().ToLower();
				}

				if (parts.Length == 0)
				{
					return false;
				}

				// check the scheme.
				if ((scheme != null) && (scheme.Trim().Length > 0))
				{
					scheme = scheme.Trim().ToLower();
					if (!scheme.EndsWith("://")) scheme += "://";
					for (int i=0; i<parts.Length; i++)
					{
						if (parts[i].Equals(scheme))
						{
							return true;
						}
					}
				}

				if (port > 0)
				{
					// check the port.
					for (int i=0; i<parts.Length; i++)
					{
						// The port is compared as decimal text, so port 8080 matches the entry
						// "8080".
						if (parts[i].Equals(port + ""))
						{
							return true;
						}
					}
				}

				if ((host != null) && (host.Trim().Length > 0))
				{
					host = host.Trim().ToLower();
					// check the page.
					for (int i=0; i<parts.Length; i++)
					{
						if (parts[i].ToLower().Equals(host))
						{
							return true;
						}

						// use wild card search .
						if (parts[i].Contains("*"))
						{
							bool match = false;
							String subject = host;
							string pattern = parts[i];

							// Walks the glob one segment at a time. For host "mail.example.com"
							// and pattern "*.example.com", the leading star is dropped and
							// ".example.com" is found at index 4. The subject is then cut to
							// ".example.com", and the next pass compares the two exactly.
							while ((subject.Length > 0) && (pattern.Length > 0))
							{
								if (pattern == "*")
								{
									// handle simple glob.
									match = true;
									break;
								}

								if (pattern[0] == '*')
								{
									// trim leading stars.
									while ((pattern.Length > 0) && (pattern[0] == '*'))
									{
										pattern = pattern.Substring(1);
									}

									if (pattern.Length == 0)
									{
										match = true;
										break;
									}

									// find next star.
									int star = pattern.IndexOf("*");
									String tmp = ((star < 0) ? pattern : pattern.Substring(0, star));

									// find string.
									int idx = subject.IndexOf(tmp);
									if (idx < 0)
									{
										break;
									}

									// skip subject.
									subject = subject.Substring(idx);
								}
								else
								{
									// find next star.
									int star = pattern.IndexOf("*");
									if (star < 0)
									{
										// With no star left, the remaining pattern must equal the
										// remaining subject exactly.
										match = (pattern.Equals(subject));
										break;
									}

									// The literal text before the next star must match the start
									// of the subject; both are then advanced past it.
									if (star > subject.Length || !(subject.Substring(0, star).Equals(pattern.Substring(0, star))))
									{
										break;
									}

									subject = subject.Substring(star);
									pattern = pattern.Substring(star);
								}
							}

							if (match)
							{
								return true;
							}
						}
					}
				}
			}
			catch
			{

			}

			// default return false.
			return false;
		}

		public override object Clone()
		{
			// A member-wise copy is enough here, because every field is a string, int or bool.
			return this.MemberwiseClone();
		}
	}
}
