using System.Reflection;

namespace ValroNix.Tests {
	/// <summary>
	///   The engine a component created: tests run actions on it, just behind the component's licence check.
	/// </summary>
	static class Engines {
		/// <summary>
		/// Reads the private field obj. A component without that field gives a
		/// NullReferenceException.
		/// </summary>
		public static T Of<T>(object component) {
			return (T)component.GetType().GetField("obj", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(component);
		}
	}
}
