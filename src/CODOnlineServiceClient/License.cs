/*
 * Licenses a tool per machine against a remote service and caches the result in an encrypted local
 * file. checkLicense, getToolId and terminateLicenseUsage first read that file through
 * getLocalLicense, which fills the shared LicenseInfo fields; only when it is missing or expired
 * do they open a service connection. On success, fresh server data is written back with
 * storeLocalLicense. doLicenseProcess runs the interactive registration, building a key from the
 * serial number entered in the Register dialog and then activating it or exchanging it for a test
 * key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management;
using System.IO;
using System.Security.Cryptography;
using AcMain;


namespace AcRemoveApplicationsAEC.CODOnlineServiceClient {

    /// <summary>
    /// Stellt Methoden zur Lizenzierung der Tools zur Verfügung.
    /// </summary>
    public static class License {

        #region -- Variablen --

        /// <summary>
        /// Salt for the password-based key derivation; encryption and decryption must use the same
        /// bytes or a stored file cannot be read back.
        /// </summary>
        private static byte[] salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        private static string _companyName = "";
        private static string _companyAnsprechpartner = "";
        private static string _companyOrt = "";
        private static string _companyEmail = "";
        private static bool _companyDoAdvertise = false;

        /// <summary>
        /// Shared connection, set by connectToServer and nulled by disconnectFromServer, so every
        /// service call must sit between those two.
        /// </summary>
        private static CODService.CODServiceClient serviceClient;
        /// <summary>
        /// Kept after showRegisterDialog returns so doLicenseProcess can read its DialogResult,
        /// serial number and test-license flag.
        /// </summary>
        private static Register regDialog;

        /// <summary>
        /// Hours a locally stored license stays valid before the service must be asked again.
        /// </summary>
        private const double _LocalLicenseDuration = 72;

        /// <summary>
        /// NOLicenseFile means no file exists; INVALID means the file exists but its local expiry
        /// has passed.
        /// </summary>
        private enum LocalLicenseStatus {
            OK,
            INVALID,
            NOLicenseFile
        }

        #endregion

        #region -- Lizenzierung - neu (20016)--
        private static void connectToServer() {
            serviceClient = new CODService.CODServiceClient(Connector.ConfigBinding(), Connector.Address());
            serviceClient.Open();
        }
        private static void disconnectFromServer() {
            serviceClient.Close();
            serviceClient = null;
        }

        /// <summary>
        /// If the user answers Yes in the reminder, which shows LicenseInfo.validTo, the full
        /// registration process starts.
        /// </summary>
        public static void showTestLicenseReminder(string _toolName, string _acadVersion) {
            Reminder r = new Reminder(_toolName, LicenseInfo.validTo);
            DialogResult result = r.ShowDialog();

            if (result == DialogResult.Yes) {
                doLicenseProcess(_toolName, _acadVersion);
            }

        }

        public static void showLicenseInfo(string _toolName) {
            // Shows the current LicenseInfo, so it reflects whatever getLocalLicense or
            // getLicenseInfo last loaded.
            Info i = new Info(_toolName, LicenseInfo.licenseType, Helper.getSerialnumberKey(LicenseInfo.key), LicenseInfo.validTo.ToString());
            i.ShowDialog();
        }

        public static void showRegisterDialog(bool _showBoughtLicenseOnly, string _toolName) {
            regDialog = new Register(_showBoughtLicenseOnly, _toolName);
            regDialog.ShowDialog();
        }

        /// <summary>
        /// Requires an open connection and expects the keys LicenseID, ToolID, ValidTo and
        /// LicenseType in the reply; a missing key or an unparsable number or date throws.
        /// </summary>
        private static void getLicenseInfo(string _key) {
            Dictionary<string, string> infos = serviceClient.getLicenseInfo(_key);
            LicenseInfo.licenseID = infos["LicenseID"];
            LicenseInfo.toolID = int.Parse(infos["ToolID"]);
            LicenseInfo.validTo = DateTime.Parse(infos["ValidTo"]);
            LicenseInfo.licenseType = infos["LicenseType"];
        }

        /// <summary>
        /// A valid local file supplies the tool id without network access; otherwise the service
        /// registers the tool and returns its id.
        /// </summary>
        public static int getToolId(string _toolName, string _acadVersion) {
            if (getLocalLicense(_toolName, _acadVersion) == LocalLicenseStatus.OK) {
                return LicenseInfo.toolID;
            } else {
                connectToServer();
                int toolId = serviceClient.registerTool(_toolName, _acadVersion);
                disconnectFromServer();
                return toolId;
            }
        }

        /// <summary>
        /// Beendet die Lizenznutzung
        /// </summary>
        public static void terminateLicenseUsage(long _toolID, string _toolName, string _acadVersion) {
            string machineId = generateMachineID();

            string toolIdKey = _toolID.ToString();

            // Only a license that is currently valid locally is reported to the service; with no
            // file or an expired one, the method returns without contacting it.
            LocalLicenseStatus lcs = getLocalLicense(_toolName, _acadVersion);
            if (lcs != LocalLicenseStatus.OK) {
                return;
            } else {
                // Online abmelden
                connectToServer();
                serviceClient.killLicenseUsage(toolIdKey, _toolName, _acadVersion, machineId, LicenseInfo.key);
                disconnectFromServer();
            }
        }

        /// <summary>
        /// Prüft die Lizenzierung
        /// </summary>
        public static bool checkLicense(long _toolID, string _acadVersion, string _toolName) {

            string toolIdKey = _toolID.ToString();
            bool isExecutable = false;

            // A valid local file answers at once; the online path is taken only when the file is
            // missing or expired.
            LocalLicenseStatus lcs = getLocalLicense(_toolName, _acadVersion);
            if (lcs == LocalLicenseStatus.OK) {
                return true;
            }

            bool isTestLicense = LicenseInfo.licenseType.ToUpper() == "TESTLICENSE";

            // The machine hash, host name, domain and OS string together identify this
            // installation to the service.
            string machineId = generateMachineID();
            string name = System.Environment.MachineName;
            string domain = System.Environment.UserDomainName;
            string os = System.Environment.OSVersion.VersionString;

            // Online überprüfen
            connectToServer();
            // Only an expired file is rechecked online, using the key read from it; with no file,
            // the connection is opened and closed and false is returned.
            if (lcs == LocalLicenseStatus.INVALID) {
                isExecutable = serviceClient.isExecutable(machineId, name, domain, os, LicenseInfo.key);
                if (isExecutable) {
                    getLicenseInfo(LicenseInfo.key);
                    // On success, the fresh server data is cached for another local period, so the
                    // next checks stay offline.
                    storeLocalLicense(LicenseInfo.key, toolIdKey, _toolName, _acadVersion);
                    disconnectFromServer();
                    return isExecutable;
                }
            }
            disconnectFromServer();


            return isExecutable;
        }

        public static bool doLicenseProcess(string _toolName, string _acadVersion) {
            bool isRegistered = false;
            string _toolID = "";

            string machineId = generateMachineID();
            string name = System.Environment.MachineName;
            string domain = System.Environment.UserDomainName;
            string os = System.Environment.OSVersion.VersionString;


            // The dialog's first argument is true when the current license type is TESTLICENSE,
            // compared case-insensitively.
            if (LicenseInfo.licenseType.ToUpper() == "TESTLICENSE") {
                showRegisterDialog(true, _toolName);
            } else {
                showRegisterDialog(false, _toolName);
            }

            // Cancelling the dialog ends the process before any key is built or the service is
            // contacted.
            if (regDialog.DialogResult == DialogResult.Cancel) {
                return false;
            }

            _toolID = getToolId(_toolName, _acadVersion).ToString();
            // The key combines the version key from Helper.buildAutocadKey, the tool id and the
            // serial number entered in the dialog; each getToolId call reads the local file or
            // asks the service again.
            LicenseInfo.key = buildLicenseKey(buildACADVersionKey(_acadVersion), getToolId(_toolName, _acadVersion), regDialog.SN);

            connectToServer();
            // Bought licenses are activated directly, and a failure or exception leaves
            // isRegistered false.
            if (!regDialog.IsTestLicense) {
                try {
                    isRegistered = serviceClient.activateLicense(machineId, name, domain, os, LicenseInfo.key);
                } catch (Exception) {

                }
            } else {
                string testKey = "";
                // If the service already holds an active test key for this machine, that key
                // replaces the built one and is cached at once.
                testKey = serviceClient.getActiveTestLicenseKey(machineId, LicenseInfo.key);

                if (testKey != "" && testKey != null) {
                    LicenseInfo.key = testKey;
                    getLicenseInfo(LicenseInfo.key);
                    storeLocalLicense(LicenseInfo.key, _toolID, _toolName, _acadVersion);
                    isRegistered = true;
                } else {
                    // Without such a key, the built key is checked for execution and, when
                    // allowed, the company details are sent; a failed save only shows a message
                    // and does not undo registration.
                    isRegistered = serviceClient.isExecutable(machineId, name, domain, os, LicenseInfo.key);
                    if (isRegistered) {
                        if (!serviceClient.addCompany(_companyName, _companyOrt, _companyAnsprechpartner, _companyEmail, _companyDoAdvertise, LicenseInfo.key)) {
                            Helper.showMessage("Die Firmendaten konnten nicht gespeichert werden!");
                        }

                    }
                }

            }

            // Every successful path reloads license info for the final key and stores it locally;
            // a failure shows the generic license error.
            if (isRegistered) {
                getLicenseInfo(LicenseInfo.key);
                storeLocalLicense(LicenseInfo.key, _toolID, _toolName, _acadVersion);
            } else {
                showLicenseError();
            }

            serviceClient.Close();

            return isRegistered;

        }

        public static string buildLicenseKey(string _autocadVersion, long _toolId, long _serialNumber) {
            return Helper.buildLicenseKey(_toolId, _autocadVersion, _serialNumber);
        }

        public static string buildSerialNumberKey(long _sn) {
            return Helper.buildSerialNumberKey(_sn);
        }

        public static string buildToolIdKey(long _id) {
            return Helper.buildToolKey(_id);
        }

        private static string buildACADVersionKey(string _acadVersion) {
            return Helper.buildAutocadKey(_acadVersion);
        }

        #endregion

        /// <summary>
        /// Ermittelt eine Maschinen-ID aus den
        /// Hardware-Merkmalen des Rechners
        /// </summary>
        private static string generateMachineID() {
            // Concatenates the first non-empty value of five hardware properties in a fixed order;
            // changing the order or the set changes every machine id and makes existing license
            // files undecryptable.
            string sep = GetBoardSnr() + GetCPUID() + GetSMBIOSSnr() + GetDiskID() + GetVideoControllerID();

            return GetMD5Hash(sep);
        }

        private static void storeLocalLicense(string _key, string _toolID, string _toolName, string _acadVersion) {
            // Each tool and AutoCAD version pair gets its own folder under the user's local
            // application data, so licenses of different tools do not overwrite each other.
            string destinationDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\COD\\" + _toolName + "_" + _acadVersion + "\\";

            string licenseFilename = "license.dat";

            DateTime validToServer = LicenseInfo.validTo;
            DateTime validToLocal;
            // The local expiry is the earlier of the server expiry and now plus 72 hours: a
            // license valid for a month is cached for 72 hours, and one ending in 10 hours is
            // cached for 10.
            if (validToServer < DateTime.Now.AddHours(_LocalLicenseDuration)) {
                validToLocal = LicenseInfo.validTo;
            } else {
                validToLocal = DateTime.Now.AddHours(_LocalLicenseDuration);
            }

            // Six pipe-separated fields, in the order getLocalLicense splits them: tool id, type,
            // server expiry, license id, key and local expiry; a pipe inside any value would shift
            // the fields.
            string licenseFilecontent = LicenseInfo.toolID + "|" + LicenseInfo.licenseType + "|" + LicenseInfo.validTo.ToString() + "|" + LicenseInfo.licenseID + "|" + LicenseInfo.key + "|" + validToLocal;

            licenseFilecontent = EncryptStringAES(licenseFilecontent, generateMachineID());

            Directory.CreateDirectory(destinationDir);
            File.WriteAllText(destinationDir + licenseFilename, licenseFilecontent);
        }

        /// <summary>
        /// Decrypts the file and loads its fields into LicenseInfo before checking the expiry, so
        /// even an expired file leaves its key there for checkLicense to recheck online.
        /// </summary>
        private static LocalLicenseStatus getLocalLicense(string _toolName, string _acadVersion) {
            string destinationDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\COD\\" + _toolName + "_" + _acadVersion + "\\";
            string licenseFilename = "license.dat";

            if (File.Exists(destinationDir + licenseFilename)) {
                string licenseFilecontent = File.ReadAllText(destinationDir + licenseFilename);

                // A decryption failure yields an empty string, after which int.Parse on the first
                // field throws.
                licenseFilecontent = DecryptStringAES(licenseFilecontent, generateMachineID());

                LicenseInfo.toolID = int.Parse(licenseFilecontent.Split('|')[0]);
                LicenseInfo.licenseType = licenseFilecontent.Split('|')[1];
                LicenseInfo.validTo = DateTime.Parse(licenseFilecontent.Split('|')[2]);
                LicenseInfo.licenseID = licenseFilecontent.Split('|')[3];
                LicenseInfo.key = licenseFilecontent.Split('|')[4];
                DateTime validToLocal = DateTime.Parse(licenseFilecontent.Split('|')[5]);

                if (validToLocal < DateTime.Now) {
                    return LocalLicenseStatus.INVALID;
                } else {
                    return LocalLicenseStatus.OK;
                }

            }

            return LocalLicenseStatus.NOLicenseFile;
        }

        public static void showLicenseError() {
            MessageBox.Show("Diese Lizenz ist leider ungültig oder nicht aktivierbar.\n\nPrüfen Sie Ihre Internetverbindung und die Schreibweise der Seriennummer,\noder wenden Sie sich an den Support.", "Produktaktivierung", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        public static void showLicenseError(string _ToolName) {
            MessageBox.Show(_ToolName + ":\nDiese Lizenz ist leider ungültig oder nicht aktivierbar.\n\nPrüfen Sie Ihre Internetverbindung und die Schreibweise der Seriennummer,\noder wenden Sie sich an den Support.", "Produktaktivierung", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Returns Base64 of a 4-byte IV length, the IV, then the ciphertext; any exception returns
        /// an empty string instead of propagating.
        /// </summary>
        private static string EncryptStringAES(string plainText, string sharedSecret) {
            string outStr = null;                       // encrypted string to return
            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to encrypt the data.

            try {
                // generate the key from the shared secret and the salt
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt);

                // Create a RijndaelManaged object
                aesAlg = new RijndaelManaged();

                // The derived key length follows the algorithm's default KeySize, and the IV is
                // the random one RijndaelManaged generates, stored in the output so decryption can
                // recover it.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);

                // Create an encryptor to perform the stream transform.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                // Create the streams used for encryption.
                using (MemoryStream msEncrypt = new MemoryStream()) {
                    // prepend the IV
                    msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, sizeof(int));
                    // The length prefix and IV are written before the crypto stream starts, so
                    // they stay unencrypted at the front.
                    msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write)) {
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt)) {
                            //Write all data to the stream.
                            swEncrypt.Write(plainText);
                        }
                    }
                    // This is read only after the writers are disposed, which flushes the final
                    // padded block into the memory stream.
                    outStr = Convert.ToBase64String(msEncrypt.ToArray());
                }
            } catch (Exception) {
                outStr = "";
            } finally {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return outStr;
        }

        /// <summary>
        /// Mirrors EncryptStringAES: it derives the same key from the secret and salt, reads the IV
        /// from the stream head, then decrypts the rest; bad Base64, a wrong key or corrupt padding
        /// all end in an empty string.
        /// </summary>
        private static string DecryptStringAES(string cipherText, string sharedSecret) {
            RijndaelManaged aesAlg = null;              //RijndaelManaged object used to decrypt the data.
            string plaintext = null;                        // declare the string used to hold the decrypted text.

            try {
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, salt);

                // Declare the streams used to decrypt to an in memory 
                // array of bytes.
                byte[] bytes = Convert.FromBase64String(cipherText);
                using (MemoryStream msDecrypt = new MemoryStream(bytes)) {
                    // Create a RijndaelManaged object
                    // with the specified key and IV.
                    aesAlg = new RijndaelManaged();
                    aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                    // Advances the stream past the length prefix and IV, so the decryptor sees
                    // only ciphertext.
                    aesAlg.IV = ReadByteArray(msDecrypt);

                    // Create a decrytor to perform the stream transform.
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read)) {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt)) {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }

                }
            } catch (Exception) {
                plaintext = "";
            } finally {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }

        /// <summary>
        /// Reads a length prefix written by BitConverter, then that many bytes; a short read of
        /// either part returns null.
        /// </summary>
        private static byte[] ReadByteArray(System.IO.Stream s) {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length) {
                return null;
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length) {
                return null;
            }

            return buffer;
        }

        private static string GetMD5Hash(string _text) {
            // Null or empty input gives an empty string rather than the hash of no bytes.
            if (_text == null || _text.Length == 0)
                return string.Empty;

            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] encodedBytes = System.Text.Encoding.Default.GetBytes(_text);
            byte[] hash = md5.ComputeHash(encodedBytes);
            // BitConverter.ToString gives 16 uppercase hex pairs joined by dashes, 47 characters
            // in total.
            string resultString = BitConverter.ToString(hash);

            return resultString;
        }


        private static string GetDiskID() {
            // Takes the first drive whose Signature converts to a non-empty string; with no drives
            // the result is empty, and the other hardware getters below follow the same scan.
            ManagementClass mc = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection moc = mc.GetInstances();

            string result = "";

            foreach (ManagementObject mo in moc) {
                if (mo != null) {
                    result = Convert.ToString(mo.GetPropertyValue("Signature"));
                    if (result != "") {
                        break;
                    }
                }
            }

            return result;

        }


        private static string GetSMBIOSSnr() {
            ManagementClass mc = new ManagementClass("Win32_BIOS");

            ManagementObjectCollection moc = mc.GetInstances();

            string result = "";

            foreach (ManagementObject mo in moc) {
                if (mo != null) {
                    result = Convert.ToString(mo.GetPropertyValue("SerialNumber"));
                    if (result != "") {
                        break;
                    }
                }
            }

            return result;

        }

        private static string GetBoardSnr() {
            ManagementClass mc = new ManagementClass("Win32_BaseBoard");

            ManagementObjectCollection moc = mc.GetInstances();

            string result = "";

            foreach (ManagementObject mo in moc) {
                if (mo != null) {
                    result = Convert.ToString(mo.GetPropertyValue("SerialNumber"));
                    if (result != "") {
                        break;
                    }
                }
            }

            return result;

        }

        private static string GetCPUID() {
            ManagementClass mc = new ManagementClass("Win32_Processor");

            ManagementObjectCollection moc = mc.GetInstances();

            string result = "";

            foreach (ManagementObject mo in moc) {
                if (mo != null) {
                    result = Convert.ToString(mo.GetPropertyValue("ProcessorID"));
                    if (result != "") {
                        break;
                    }
                }
            }

            return result;

        }

        private static string GetVideoControllerID() {
            ManagementClass mc = new ManagementClass("Win32_VideoController");

            ManagementObjectCollection moc = mc.GetInstances();

            string result = "";

            foreach (ManagementObject mo in moc) {
                if (mo != null) {
                    result = Convert.ToString(mo.GetPropertyValue("Name"));
                    if (result != "") {
                        break;
                    }
                }
            }

            return result;

        }

    }


}
