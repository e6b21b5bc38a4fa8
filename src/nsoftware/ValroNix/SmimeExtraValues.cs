using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Text;
using App.Exceptions;


namespace nsoftware.ValroNix {
  internal sealed class SmimeExtraValues : LicenseProvider {
    public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
      int concession = 0;
      ByteLicense lic = null;

      // With no context there is nowhere to read or save a key, so null is returned instead of a
      // license.
      if (context == null)  
        return null;
          
      if (context.UsageMode == LicenseUsageMode.Runtime) { // First, try to find a saved license key for this control
        string licenseKey = null;
        // Security and URI errors are swallowed, which leaves the key null and lets the lookup
        // fall through.
        try {licenseKey = context.GetSavedLicenseKey(type, null);}
        catch (System.Security.SecurityException) {}
        catch (UriFormatException) {}
        
        if (licenseKey != null) {
          // A trailing NUL is added before the key is encoded with the default code page.
          lic = new ByteLicense(System.Text.Encoding.Default.GetBytes(licenseKey + "\0"));
          // instance must be a Smime here, or this cast throws.
          Smime tmp = (Smime)instance;
          tmp.RuntimeLicense = licenseKey;
        }
        
        if (lic != null)
          return lic;
      }
      
      if (lic == null) { // we couldn't find a license, can we get a key from the license
        string license = null;
        // Any exception leaves license null, so nothing is saved.
        try {license = LicenseKeyStore.b(79, type, ref concession);}
        catch (Exception) {}

        if (license != null) context.SetSavedLicenseKey(type, license);
      }
      
      // Reached at design time, and at runtime when no saved key exists. The license is built from
      // null bytes.
      return new ByteLicense(null);
    }
  }

  [ComVisible(false)]
  public class AboutSmimeTypeEditor : BaseTypeEditor {
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) {
      // The same number is passed to LicenseKeyStore.b in the provider above.
      return ShowAbout(79, context, provider, value);
    }
  }

}
