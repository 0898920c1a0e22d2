/*
 * Checks a license key of the form "version|licensee|hash" against a SHA-1 hash built from this
 * assembly's product name, the upper-cased licensee, the assembly's major, minor and build numbers
 * and the key's version number. ValidateLicenseKey splits the key with GetKeyPieces, reads the
 * product name and version from the assembly, recomputes the hash with ComputeHash and compares it
 * with the third piece. On a match it sets a static flag that IsLicenseValid reports; a mismatch
 * throws ArgumentException.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace VALRELIO.Workflow.Designer.Licensing
{
    internal static class LicenseValidator
    {
        private static bool bLicensed;

        /// <summary>
        /// The pieces are joined with no separators, so the hash depends on their exact
        /// concatenation; the three version parts use the current culture's formatting while the
        /// license version uses the invariant culture. The result is the Base64 text of the SHA-1
        /// digest, compared as a string.
        /// </summary>
        private static string ComputeHash(string productName, string licensee, int major, int minor, int build, int licenseVersion)
        {
            string s = productName + licensee.ToUpper(CultureInfo.InvariantCulture) + major.ToString() + minor.ToString() + build.ToString() + licenseVersion.ToString(CultureInfo.InvariantCulture);
            byte[] bytes;
            using (SHA1Managed sha = new SHA1Managed())
            {
                bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(s));
            }
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Returns null when the assembly has no AssemblyProductAttribute; string concatenation in
        /// ComputeHash then treats it as empty.
        /// </summary>
        private static string GetProductName(Assembly assembly)
        {
            string str = null;
            object[] customAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (customAttributes.Length > 0)
            {
                str = ((AssemblyProductAttribute)customAttributes[0]).Product;
            }
            return str;
        }

        public static void ValidateLicenseKey(string licenseKey)
        {
            if (licenseKey == null)
            {
                throw new ArgumentNullException("licenseKey");
            }

            // Trimming first keeps surrounding whitespace out of the version and hash pieces.
            licenseKey = licenseKey.Trim();
            string[] items = GetKeyPieces(licenseKey);
            // int.Parse throws FormatException when the first piece is not an integer.
            int licenseVersion = int.Parse(items[0], CultureInfo.InvariantCulture);
            Assembly executingAssembly = typeof(LicenseValidator).Assembly;
            string productName = GetProductName(executingAssembly);
            Version version2 = GetAssemblyVersion(executingAssembly);
            string str2 = ComputeHash(productName, items[1], version2.Major, version2.Minor, version2.Build, licenseVersion);
            if (items[2] != str2)
            {
                throw new ArgumentException("The supplied license key is not valid. Check you are using the correct license key for the version of the software installed.", "licenseKey");
            }
            bLicensed = true;
        }

        internal static Version GetAssemblyVersion(Assembly assembly)
        {
            string[] strArray = assembly.FullName.Split(new char[] { ',' });
            string version = strArray[1];
            return new Version(version.Substring(version.IndexOf('=') + 1).Trim());
        }

        /// <summary>
        /// Splits on the first two '|' characters only, so the third piece keeps any later '|'. For
        /// "2|ABC|xyz" the pieces are "2", "ABC" and "xyz". With fewer than two bars, IndexOf
        /// returns -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        private static string[] GetKeyPieces(string licenseKey)
        {
            string[] strArray = new string[3];
            strArray[0] = licenseKey.Substring(0, licenseKey.IndexOf('|'));
            licenseKey = licenseKey.Substring(licenseKey.IndexOf('|') + 1);
            strArray[1] = licenseKey.Substring(0, licenseKey.IndexOf('|'));
            strArray[2] = licenseKey.Substring(licenseKey.IndexOf('|') + 1);
            return strArray;
        }

        /// <summary>
        /// Static, so once a key passes it stays true for every caller.
        /// </summary>
        public static bool IsLicenseValid
        {
            get
            {
                return bLicensed;
            }
        }
    }
}
