/*
 * Builds licence keys as tool ID, version digits and serial number joined by hyphens, and splits
 * the serial number back out; buildLicenseKey expects the version already reduced by
 * buildAutocadKey.
 */
using System.Linq;
using System.Windows.Forms;

namespace AcMain {
    /// <summary>
    /// Bildet die Teile des Lizenzschlüssels: Tool-ID - AutoCAD-Version - Seriennummer.
    /// </summary>
    public static class Helper {
        public static string buildToolKey(long _id) {
            return _id.ToString();
        }
        public static string buildAutocadKey(string _acadVersion) {
            return new string(_acadVersion.Where(char.IsDigit).ToArray());
        }
        public static string buildSerialNumberKey(long _sn) {
            return _sn.ToString();
        }
        public static string buildLicenseKey(long _toolId, string _acadKey, long _sn) {
            return buildToolKey(_toolId) + "-" + _acadKey + "-" + buildSerialNumberKey(_sn);
        }
        public static string getSerialnumberKey(string _key) {
            // Takes the text after the last hyphen, so "7-2020-12345" gives "12345"; a key without
            // any hyphen comes back whole, since LastIndexOf gives -1.
            return _key.Substring(_key.LastIndexOf('-') + 1);
        }
        public static void showMessage(string _message) {
            MessageBox.Show(_message, "Produktaktivierung");
        }
    }
}
