/*
 * Fetches a JSON description of the newest version on a channel from a server, reads the running
 * assembly's version, compares the two and opens the install link. LastestRemoteVersion and
 * CurrentLocalVersion each build an instance, CompareVersion orders two instances by their version
 * strings, and InstallVersion acts on the remote one's URL. Version strings must be in dotted
 * numeric form, because CompareVersion parses them with System.Version.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace DaldeLor.VersionTracker
{
    public class VTVersion
    {
        public string versionString;
        public bool versionMandatary;
        public string instalURL;

        public static VTVersion LastestRemoteVersion(string channel, string baseURL)
        {
            if (channel == null || baseURL == null)
                return null;

            try
            {
                WebRequest request = WebRequest.Create(baseURL + "track/" + channel);
                string responseText;
                using (WebResponse response = request.GetResponse())
                {
                    Stream dataStream = response.GetResponseStream();
                    UTF8Encoding encoding = new UTF8Encoding();
                    using (StreamReader reader = new StreamReader(dataStream, encoding))
                    {
                        responseText = reader.ReadToEnd();

                        reader.Close();
                        response.Close();
                    }
                }

                Dictionary<string, object> jsonDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(responseText);
                JObject o = JObject.Parse(responseText);
                // Expects {"version": {"number": "1.2.0", "mandatory": false, "install_url":
                // "..."}}; "number" must be a JSON string and "mandatory" a JSON bool, or the
                // casts throw and null is returned.
                Dictionary<string, object> versionDictionary = o["version"].ToObject<Dictionary<string, object>>();
                VTVersion remoteVersion = new VTVersion();
                remoteVersion.versionString = (string)versionDictionary["number"];
                remoteVersion.versionMandatary = (bool)versionDictionary["mandatory"];
                remoteVersion.instalURL = (string)versionDictionary["install_url"];

                return remoteVersion;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static VTVersion CurrentLocalVersion()
        {
            Version myVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string myVersionStr = myVersion.ToString();
            VTVersion localVersion = new VTVersion();
            localVersion.versionString = myVersionStr;
            localVersion.versionMandatary = false;
            return localVersion;
        }

        public VTVersionComparition CompareVersion(VTVersion otherVersion)
        {
            Version myVersion = new Version(this.versionString);
            Version otherVersionNew = new Version(otherVersion.versionString);
            int comparition = myVersion.CompareTo(otherVersionNew);

            if (comparition > 0) // local version greater than remote version
                return VTVersionComparition.VTVersionComparitionGreater;
            else if (comparition < 0) // local version less than remote version
                return VTVersionComparition.VTVersionComparitionMinor;
            else // local version equal to remote version
                return VTVersionComparition.VTVersionComparitionSame;
        }

        /// <summary>
        /// Only an absolute http or https URL reaches Process.Start; null, relative or other
        /// schemes return silently.
        /// </summary>
        public void InstallVersion()
        {
            Uri installUri;
            if (!Uri.TryCreate(instalURL, UriKind.Absolute, out installUri))
                return;

            if (installUri.Scheme != Uri.UriSchemeHttp && installUri.Scheme != Uri.UriSchemeHttps)
                return;

            Process.Start(installUri.AbsoluteUri);
        }
    }
}
