/*
 * Decides whether a private preset may be edited by checking certificate files stored on disk.
 * CertificationCenter is a lazily created singleton. The first read of InstalledCertificates
 * decrypts and parses every certificate file and caches the list, so files added later are not
 * seen by that instance. AreChangesAllowed compares an owner id with the cached certificates,
 * ignoring case, and skips expired ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;
using PelriLor.Help;

namespace DaldeLor.CertificationCenter
{
    /// <summary>
    /// Holds one installed certificate. All three properties are set only by the constructor, and
    /// the expiration can be read only through IsExpired.
    /// </summary>
    public class Certificate
    {
        private DateTime expiration;

        public Certificate(string id, string owner, string company, DateTime expiration)
        {
            ID = id;
            Owner = owner;
            Company = company;
            this.expiration = expiration;
        }

        // The owner id that private presets carry: 32 lowercase hex characters.
        public string ID { get; private set; }

        public string Owner { get; private set; }

        public string Company { get; private set; }

        public bool IsExpired()
        {
            // Only whole days are compared, so a certificate that expires on day D still counts on
            // D and is expired from D+1.
            return DateTime.Now.Date > expiration.Date;
        }
    }

    // Installed certificates are the .alpcer files of Documents\<kDocumentsFolderName>\Certificates:
    // a JSON object {"id", "owner", "company", "expiration" (yyyy-MM-dd)} encrypted with AES,
    // key KeyII and IV KeyI. Changes to a private preset are allowed only to the holder of a
    // valid, unexpired certificate for its owner id.
    public class CertificationCenter
    {
        /// <summary>
        /// Created on the first GetInstace call and reused by every later call.
        /// </summary>
        private static CertificationCenter instance = null;
        /// <summary>
        /// Stays null until InstalledCertificates is first read, then holds the cached list.
        /// </summary>
        private ArrayList installedCertificates;

        public static CertificationCenter GetInstace()
        {
            if (instance == null)
                instance = new CertificationCenter();
            return instance;
        }

        public ArrayList InstalledCertificates
        {
            get
            {
                // Read once and then cached. A file that fails to read is only dropped, so the
                // list can be empty but is never null.
                if (installedCertificates == null)
                    installedCertificates = readCertificates();
                return installedCertificates;
            }
        }

        public bool AreChangesAllowed(string ownerId)
        {
            // A null owner id is never allowed, even when certificates are installed.
            if (ownerId == null)
                return false;
            foreach (Certificate certificate in InstalledCertificates)
            {
                // One matching, unexpired certificate is enough. Duplicates or expired copies for
                // the same id do not change the result.
                if (string.Equals(certificate.ID, ownerId, StringComparison.OrdinalIgnoreCase) && !certificate.IsExpired())
                    return true;
            }
            return false;
        }

        private static ArrayList readCertificates()
        {
            ArrayList certificates = new ArrayList();
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string path = Path.Combine(documentsPath, Constants.kDocumentsFolderName, Constants.kCertificatesFolderName);
            // A missing certificates folder gives an empty list, not an error.
            if (!Directory.Exists(path))
                return certificates;

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            foreach (string file in Directory.GetFiles(path, "*" + Constants.kCertificateFileExtention))
            {
                try
                {
                    // Key and IV are passed as the ASCII bytes of the two constants, and the
                    // decrypted bytes are read as UTF-8 JSON.
                    byte[] clear = BinaryEncDec.Decrypt(File.ReadAllBytes(file), Encoding.ASCII.GetBytes(Constants.KeyII), Encoding.ASCII.GetBytes(Constants.KeyI));
                    Dictionary<string, object> json = serializer.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(clear));
                    // id, owner and expiration must be present, or the lookup or cast throws.
                    // company is optional and becomes null. An expiration not in yyyy-MM-dd form
                    // makes ParseExact throw.
                    certificates.Add(new Certificate((string)json["id"], (string)json["owner"], json.ContainsKey("company") ? (string)json["company"] : null,
                        DateTime.ParseExact((string)json["expiration"], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)));
                }
                catch (Exception e)
                {
                    // The failing file is logged and skipped, so one unreadable certificate does
                    // not stop the others from loading.
                    Console.WriteLine(e.ToString());
                }
            }
            return certificates;
        }
    }
}
