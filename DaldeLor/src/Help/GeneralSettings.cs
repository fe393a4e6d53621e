/*
 * Keeps the application's user preferences. DSPCultures holds the four selectable UI cultures and
 * the one in use, and DSPGeneralSettings keeps a string-keyed dictionary that is loaded from an
 * encrypted JSON file in the user's personal folder when the class is first used and rewritten
 * after every change. Both are reached through GetInstance. DSPCultures reads its saved choice
 * from DSPGeneralSettings while it is first built. Every assignment to CurrentCulture writes the
 * list index back under the "culture" key and then raises cultureChangeEvent.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using PelriLor.Help;

namespace DaldeLor.Help
{
    /// <summary>
    /// Signature of the handler raised after CurrentCulture is assigned; it carries no arguments,
    /// so handlers read the new value from DSPCultures.GetInstance().
    /// </summary>
    public delegate void DSPCultureDidChange();

    public class DSPCultures
    {

        private static DSPCultures instance = null;
        private System.Globalization.CultureInfo currentCulture;
        private List<System.Globalization.CultureInfo> availableCultures;
        private System.Globalization.CultureInfo originalCulture;
        public event DSPCultureDidChange cultureChangeEvent = null;
        /// <summary>
        /// Builds the instance on the first call. The list order fixes the indexes saved in
        /// settings: 0 en-US, 1 de-DE, 2 it-IT, 3 fr-FR. The process culture becomes the fallback
        /// only if its name exactly matches one of them, otherwise en-US does, and a valid saved
        /// index then overrides the starting culture. Because it calls DSPGeneralSettings, the
        /// first call can also trigger loading the settings file.
        /// </summary>
        public static DSPCultures GetInstance()
        {
            if (instance == null)
            {
                instance = new DSPCultures();
                instance.availableCultures = new List<System.Globalization.CultureInfo>();
                instance.availableCultures.Add(new System.Globalization.CultureInfo("en-US"));
                instance.availableCultures.Add(new System.Globalization.CultureInfo("de-DE"));
                instance.availableCultures.Add(new System.Globalization.CultureInfo("it-IT"));
                instance.availableCultures.Add(new System.Globalization.CultureInfo("fr-FR"));
                if (instance.isAccettable(System.Globalization.CultureInfo.CurrentCulture.Name))
                    instance.originalCulture = System.Globalization.CultureInfo.CurrentCulture;
                else instance.originalCulture = instance.availableCultures.ElementAt(0);

                instance.currentCulture = instance.originalCulture;

                instance.initializeStoredCulture();

            }
            return instance;
        }


        public System.Globalization.CultureInfo CurrentCulture
        {
            get { return currentCulture; }
            // Unlisted cultures are replaced by the fallback rather than rejected: assigning es-ES
            // while the fallback is de-DE stores "1". A null value throws at value.Name. The index
            // is saved as a string, and the event fires on every assignment, even when the culture
            // does not change.
            set
            {
                if (isAccettable(value.Name))
                {
                    currentCulture = value;
                }
                else
                {
                    currentCulture = originalCulture;
                }

                int index = indexOfCurrentCulture();
                string iii = index.ToString();

                DSPGeneralSettings.GetInstance().setStringForKey("culture", iii);

                if (cultureChangeEvent != null)
                    cultureChangeEvent();
            }
        }

        public List<System.Globalization.CultureInfo> getAvailableCultures()
        {
            return availableCultures;
        }

        /// <summary>
        /// Exact, case-sensitive match on the culture name, so "en-us" or a neutral "en" is not
        /// accepted; a null argument throws.
        /// </summary>
        public bool isAccettable(string aCulture)
        {
            bool ac = false;
            for (int i = 0; i < availableCultures.Count(); i++)
            {
                if (aCulture.Equals(availableCultures[i].Name))
                {
                    ac = true;
                    break;
                }
            }
            return ac;
        }

        /// <summary>
        /// Returns the position of the current culture in the list, or -1 when it is not listed;
        /// startup and the setter only store listed cultures, so the result is normally 0 to 3.
        /// </summary>
        public int indexOfCurrentCulture()
        {
            int index = -1;
            if (isAccettable(currentCulture.Name))
            {
                for (int i = 0; i < availableCultures.Count(); i++)
                {
                    System.Globalization.CultureInfo c = availableCultures.ElementAt(i);
                    if (c.Name.Equals(currentCulture.Name))
                    {
                        index = i;
                        break;
                    }
                }
            }
            return index;
        }
        /// <summary>
        /// Maps a culture name to its display name in that language; "en-EN" is also treated as
        /// English, and any other name is returned unchanged.
        /// </summary>
        public static string LanguageName(string lang)
        {
            if (lang.Equals("en-EN") || lang.Equals("en-US"))
                return "English";
            else if (lang.Equals("it-IT"))
                return "Italiano";
            else if (lang.Equals("de-DE"))
                return "Deutsch";
            else if (lang.Equals("fr-FR"))
                return "Français";
            else
                return lang;
        }
        /// <summary>
        /// Reads back the string written by the CurrentCulture setter, converted by intForKey. A
        /// missing key gives -1, and any index outside the list is ignored, which leaves the
        /// starting culture in place.
        /// </summary>
        private void initializeStoredCulture()
        {

            int index = DSPGeneralSettings.GetInstance().intForKey("culture", -1);

            if (index >= 0 && index < availableCultures.Count)
                currentCulture = availableCultures.ElementAt(index);
        }

        private string cultureFilePath()
        {
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string path = Path.Combine(documentsPath.ToString(), "Contoso Amplifier DSP");
            bool exists = System.IO.Directory.Exists(path);
            if (!exists)
            {
                System.IO.Directory.CreateDirectory(path);
                exists = File.Exists(path);
            }
            return Path.Combine(path, "culture.apcl");
        }
    }
    public class DSPGeneralSettings
    {
        /// <summary>
        /// Values are held as objects; the typed setters store strings, so reads go through
        /// Convert. The dictionary starts empty and stays empty if the file cannot be read.
        /// </summary>
        private Dictionary<string, object> settings = new Dictionary<string, object>();
        /// <summary>
        /// Created when the class is first used, so the settings file is read at that point.
        /// </summary>
        private static DSPGeneralSettings instance = new DSPGeneralSettings();
        private string settingsFilename = "settings.dalrelio";
        private string separatorString = "-:=:-";
        public static DSPGeneralSettings GetInstance()
        {
            if (instance == null)
                instance = new DSPGeneralSettings();
            return instance;
        }

        /// <summary>
        /// Any failure while reading, such as a missing file or a decryption or JSON error, is only
        /// logged. The empty dictionary from the field initializer then remains, and the first
        /// write replaces the file.
        /// </summary>
        public DSPGeneralSettings()
        {
            try
            {
                readSettingsFile();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

        }
       


        private string EncryptString(string ClearText)
        {
            byte[] clearTextBytes = Encoding.UTF8.GetBytes(ClearText);
            // SymmetricAlgorithm.Create returns the platform's default algorithm. It is used with
            // the fixed key and IV below, and DecryptString must use the same ones to reverse it.
            SymmetricAlgorithm rij = SymmetricAlgorithm.Create();
            MemoryStream ms = new MemoryStream();

            byte[] rgbIV = Encoding.ASCII.GetBytes("ryojvlzmdalyglrj");
            byte[] key = Encoding.ASCII.GetBytes("hcxilkqbbhczfeultgbskdmaunivmfuo");
            CryptoStream cs = new CryptoStream(ms, rij.CreateEncryptor(key, rgbIV), CryptoStreamMode.Write);

            // Write the encrypted data to a memory stream.
            cs.Write(clearTextBytes, 0, clearTextBytes.Length);
            // Closing the crypto stream flushes the final padded block into the memory stream, so
            // ms is read only after this.
            cs.Close();



            return System.Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Reverses EncryptString with the same algorithm, key and IV; text that is not valid
        /// Base64 throws FormatException.
        /// </summary>
        private string DecryptString(string EncryptedText)
        {
            byte[] encryptedTextBytes = Convert.FromBase64String(EncryptedText);
            MemoryStream ms = new MemoryStream();
            SymmetricAlgorithm rij = SymmetricAlgorithm.Create();

            byte[] rgbIV = Encoding.ASCII.GetBytes("ryojvlzmdalyglrj");
            byte[] key = Encoding.ASCII.GetBytes("hcxilkqbbhczfeultgbskdmaunivmfuo");
            CryptoStream cs = new CryptoStream(ms, rij.CreateDecryptor(key, rgbIV), CryptoStreamMode.Write);

            cs.Write(encryptedTextBytes, 0, encryptedTextBytes.Length);
            cs.Close();

            return Encoding.UTF8.GetString(ms.ToArray());
        }

        /// <summary>
        /// Builds the settings path under the user's personal folder. It creates the application
        /// folder first if needed, so the write that follows has a directory to go into; the
        /// console messages only report whether creation succeeded.
        /// </summary>
        private string settingsFilePath()
        {
            string documentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            string path = Path.Combine(documentsPath.ToString(), "Contoso Amplifier DSP");
            bool exists = System.IO.Directory.Exists(path);
            if (!exists)
            {
                System.IO.Directory.CreateDirectory(path);
                exists = System.IO.Directory.Exists(path);
                if (exists)
                    Console.WriteLine("Ora esiste");
                else
                    Console.WriteLine("Continua a non esiste");
            }

            return Path.Combine(path, settingsFilename);
        }

        /// <summary>
        /// Reads and decrypts the whole file, then parses the JSON into a new dictionary that
        /// replaces the current one. Errors are not caught here; the constructor handles them.
        /// </summary>
        private void readSettingsFile()
        {
            string encSettings = System.IO.File.ReadAllText(settingsFilePath());
            string accSettings = BinaryEncDec.Decrypt(encSettings, "ryojvlzmdalyglrj");
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            settings = serializer.Deserialize<Dictionary<string, object>>(accSettings);
        }

        /// <summary>
        /// Serializes the whole dictionary and overwrites the file on each call. Failures are only
        /// logged, so the in-memory value stays changed while the file keeps its old contents.
        /// </summary>
        private void writeSettingsFile()
        {
            try
            {
                string accSettings = JsonConvert.SerializeObject(settings, Formatting.Indented);
                string encSettings = BinaryEncDec.Encrypt(accSettings, "ryojvlzmdalyglrj");
                System.IO.File.WriteAllText(settingsFilePath(), encSettings);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public void setStringForKey(string key, string value)
        {
            settings[key] = value;
            writeSettingsFile();
        }
        public void setIntForKey(string key, int value)
        {
            // Numbers are saved as text in the current culture's format and read back with
            // Convert, which also uses the current culture, so both must run under the same
            // culture. For example, 1.5 is written as "1,5" under de-DE.
            settings[key] = value.ToString();
            writeSettingsFile();
        }
        public void setDoubleForKey(string key, double value)
        {
            settings[key] = value.ToString();
            writeSettingsFile();
        }
        public void setFloatForKey(string key, float value)
        {
            settings[key] = value.ToString();
            writeSettingsFile();
        }
        public void setBoolForKey(string key, bool value)
        {
            // Stored as "1" or "0"; boolForKey converts back through Int16, so any other text
            // throws.
            settings[key] = Convert.ToInt16(value).ToString();
            writeSettingsFile();
        }
        /// <summary>
        /// Stores the object itself. It is written as JSON, and after a reload it comes back in the
        /// deserializer's generic form rather than its original type.
        /// </summary>
        public void setObject(string key, object obj)
        {
            settings[key] = obj;
            writeSettingsFile();
        }

        /// <summary>
        /// The value is cast, not converted, so a non-string entry stored by setObject throws
        /// InvalidCastException.
        /// </summary>
        public string stringForKey(string key, string defaultValue)
        {
            if (settings.ContainsKey(key))
                return (string)settings[key];
            else
                return defaultValue;
        }
        /// <summary>
        /// Convert.ToInt32 parses stored strings such as "2"; text that is not a whole number
        /// throws FormatException.
        /// </summary>
        public int intForKey(string key, int defaultValue)
        {
            if (settings.ContainsKey(key))
                return Convert.ToInt32(settings[key]);
            else
                return defaultValue;
        }
        public double doubleForKey(string key, double defaultValue)
        {
            if (settings.ContainsKey(key))
                return Convert.ToDouble(settings[key]);
            else
                return defaultValue;
        }
        /// <summary>
        /// Float overload despite its name. A call picks it only when the default is a float, as in
        /// intForKey(k, 0f); intForKey(k, -1) picks the int version.
        /// </summary>
        public float intForKey(string key, float defaultValue)
        {
            if (settings.ContainsKey(key))
                return (float)Convert.ToDouble(settings[key]);
            else
                return defaultValue;
        }
        public bool boolForKey(string key, bool defaultValue)
        {
            if (settings.ContainsKey(key))
                return Convert.ToBoolean(Convert.ToInt16(settings[key]));
            else
                return defaultValue;
        }
        /// <summary>
        /// Returns null both for a missing key and for a stored null, so callers cannot tell them
        /// apart.
        /// </summary>
        public object objectForKey(string key)
        {
            if (settings.ContainsKey(key))
                return settings[key];
            else
                return null;
        }

    }

}
