/*
 * Licenses the Shtmlmailer component and gives designers an About-box editor. At runtime,
 * GetLicense prefers a key already saved in the license context. Otherwise it fetches a key, saves
 * it into the context and returns a license built from null. EditValue passes its arguments
 * straight to the base ShowAbout.
 */
using App.Exceptions;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace nsoftware.ValroNix {
  #region ShtmlmailerExtraValues
  sealed class ShtmlmailerExtraValues : LicenseProvider {
    /// <summary>
    /// The License Provider
    /// </summary>
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {			
			// A null context yields null. Security and URI format failures while reading the saved
			// key are ignored, so clk stays null.
			int id = 0;ByteLicense license = null;if (null == context) return null;if (context.UsageMode == LicenseUsageMode.Runtime) {string clk = null;try {clk = context.GetSavedLicenseKey(type, null);} catch (System.Security.SecurityException) {} catch (System.UriFormatException) {}
				// The key is encoded with the system default encoding and a trailing NUL. The raw
				// key text is also copied onto the component instance.
				if (clk != null) {license = new ByteLicense(System.Text.Encoding.Default.GetBytes(clk + "\0"));Shtmlmailer ctl = (instance as Shtmlmailer);
					ctl.RuntimeLicense = clk;}if (license != null) return license;}if (license == null) {
        // Reached at design time or when no saved key exists. Any exception while fetching is
        // swallowed, and a non-null key is stored back into the context.
        string key = null;try {key = LicenseKeyStore.b(42, type, ref id);} catch (Exception) {} if (key != null) {context.SetSavedLicenseKey(type, key);}}return new ByteLicense(null);
		}
  }
  #endregion

  #region ShtmlmailerTypeEditor
  /// <summary>
  /// Type editor for the About box
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public class AboutShtmlmailerTypeEditor : BaseTypeEditor {
    /// <summary>
    /// Overriden to return the ValroNix About box
    /// </summary>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) { return ShowAbout(42, context, provider, value);}	}
  #endregion
}
