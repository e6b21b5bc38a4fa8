using System;
using App.Exceptions;
using Microsoft.Win32;
using nsoftware.ValroNix;
using Xunit;

namespace ValroNix.Tests {
	public class FirewallTests {
		static Firewall Proxy(int type, int port, string password) {
			Firewall firewall = new Firewall();
			firewall.FirewallType = type;
			firewall.Host = "127.0.0.1";
			firewall.Port = port;
			firewall.User = "proxyuser";
			firewall.Password = password;
			return firewall;
		}

		[Fact]
		public void SimapConnectsThroughEachProxyType() {
			// Proxy types 1, 2 and 3. The type-2 proxy on port 1080 is given an empty password;
			// the type-3 one on the same port needs proxypass.
			foreach (Firewall firewall in new Firewall[] {Proxy(1, 8888, "proxypass"), Proxy(2, 1080, ""), Proxy(3, 1080, "proxypass")}) {
				Simap simap = new Simap();
				simap.MailServer = "127.0.0.1";
				simap.User = "test";
				simap.Password = "secret";
				simap.Firewall = firewall;
				SimapEngine imap = Engines.Of<SimapEngine>(simap);
				imap.Connect();
				imap.Noop();
				Assert.StartsWith("2 OK", simap.LastReply);
				// While connected, the firewall settings are locked, so changing the port throws.
				Assert.Throws<ValroNixException>(() => simap.Firewall.Port = 1);
				imap.Logout();
			}
		}

		[Fact]
		public void WrongProxyPasswordGivesTheProxysRefusal() {
			foreach (Firewall firewall in new Firewall[] {Proxy(1, 8888, "wrong"), Proxy(3, 1080, "wrong")}) {
				Simap simap = new Simap();
				simap.MailServer = "127.0.0.1";
				simap.Firewall = firewall;
				EngineException e = Assert.Throws<EngineException>(() => Engines.Of<SimapEngine>(simap).Connect());
				// Both proxy types report a refusal with code 212. The message carries the proxy's
				// own reply, which differs by type.
				Assert.Equal(212, e.GetCode());
				Assert.Contains(firewall.FirewallType == 1 ? "401 Unauthorized" : "refused the user name or password", e.Message);
			}
		}

		[Fact]
		public void AutoDetectTakesTheProxyFromTheRegistry() {
			// Writes the current user's Internet Settings. The finally block turns the proxy off
			// and removes the override, but ProxyServer is left set.
			RegistryKey settings = Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings");
			settings.SetValue("ProxyEnable", 1);
			settings.SetValue("ProxyServer", "http=127.0.0.1:8888;ftp=127.0.0.1:21");
			try {
				Ssmtp ssmtp = new Ssmtp();
				ssmtp.MailServer = "127.0.0.1";
				Firewall firewall = Proxy(0, 0, "proxypass");
				firewall.AutoDetect = true;
				ssmtp.Firewall = firewall;
				string trail = "";
				ssmtp.OnConnectionStatus += (s, e) => trail += e.Description + "\n";
				Engines.Of<ProtocolEngine>(ssmtp).SendRawCommand("NOOP");
				Assert.Contains("Connected to the firewall 127.0.0.1:8888.", trail);
				settings.SetValue("ProxyOverride", "mail.longer-than-the-host.example*;127.0.0.*");
				trail = "";
				Engines.Of<ProtocolEngine>(ssmtp).SendRawCommand("NOOP");
				Assert.DoesNotContain("firewall", trail);
			} finally {
				settings.SetValue("ProxyEnable", 0);
				settings.DeleteValue("ProxyOverride", false);
			}
		}
	}
}
