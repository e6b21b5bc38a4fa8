/*
 * Public wrapper over a FirewallSettings engine object: every property reads from it or writes to
 * it, and setter failures are rethrown as ValroNixException.
 */
using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   The firewall a component connects through: type (0 none, 1 HTTP tunnel, 2 SOCKS4, 3 SOCKS5), host,
	///   port, user and password, or the system proxy when AutoDetect is set.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class Firewall : ICloneable {

		private FirewallSettings obj = null;

		public Firewall() {
			obj = new FirewallSettings();
		}

		/// <summary>
		/// Keeps the given engine object itself, so changes made through this wrapper reach
		/// anything else that holds it.
		/// </summary>
		internal Firewall(FirewallSettings obj) {
			this.obj = obj;
		}

		internal FirewallSettings Unwrap() {
			return obj;
		}

		public bool AutoDetect {
			get {return obj.GetAutoDetect();}
			// Engine errors from a setter are rethrown with the engine's description and the
			// original error as inner exception; getters pass errors through unchanged.
			set {try {obj.SetAutoDetect(value);}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		public int FirewallType {
			get {return obj.GetProxyType();}
			set {try {obj.SetProxyType(value);}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		public string Host {
			get {return obj.GetHost();}
			set {try {obj.SetHost(value);}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		public int Port {
			get {return obj.GetPort();}
			set {try {obj.SetPort(value);}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		public string User {
			get {return obj.GetUser();}
			set {try {obj.SetUser(value);}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		public string Password {
			get {return obj.GetPassword();}
			set {try {obj.SetPassword(value);}catch(EngineException ex) {throw (new ValroNixException(ex));} }
		}

		/// <summary>
		/// Builds a new wrapper over the engine object's own Clone instead of sharing that object.
		/// </summary>
		public object Clone() {return new Firewall((FirewallSettings)obj.Clone());}
	}
}
