/*
 * Exports preset JSON as encrypted files in the user's Documents preset folder. ExportSetup takes
 * the title from info.title and turns it into a valid file name. It then encrypts the serialized
 * JSON and writes it under the first free name. ExportPath supplies the folder and creates it on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using PelriLor.Help;

namespace DaldeLor.Help
{
    public static class FileSystemManager
    {
        // Documents\<kDocumentsFolderName>\<kPresetFolderName>, created when missing.
        public static string ExportPath()
        {
            string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string path = Path.Combine(documentsPath, Constants.kDocumentsFolderName, Constants.kPresetFolderName);
            Directory.CreateDirectory(path);
            return path;
        }

        // Writes the preset, encrypted as the import reads it back, to <title>.apnpr in ExportPath,
        // or <title> (2).apnpr and so on when that name is taken.
        public static bool ExportSetup(Dictionary<string, object> json)
        {
            try
            {
                string title = null;
                object info;
                // A missing or non-dictionary info leaves title null, which gives the fallback
                // name. An info without a title key throws inside the try, so the export returns
                // false.
                if (json.TryGetValue("info", out info) && info is Dictionary<string, object>)
                    title = ((Dictionary<string, object>)info)["title"] as string;
                if (string.IsNullOrWhiteSpace(title))
                    title = "Preset";
                // Each character not allowed in file names becomes '_', so "A/B" gives "A_B".
                foreach (char c in Path.GetInvalidFileNameChars())
                    title = title.Replace(c, '_');

                string text = BinaryEncDec.Encrypt(JsonConvert.SerializeObject(json), "");
                string path = Path.Combine(ExportPath(), title + Constants.kSlotFormatExtention);
                // Tries "title (2)", "title (3)" and so on until no file has that name, so an
                // existing export is never overwritten.
                for (int number = 2; File.Exists(path); number++)
                    path = Path.Combine(ExportPath(), title + " (" + number + ")" + Constants.kSlotFormatExtention);
                File.WriteAllText(path, text);
                return true;
            }
            catch (Exception e)
            {
                // Any failure is logged and reported as false. Nothing is thrown to the caller.
                Console.WriteLine(e.ToString());
                return false;
            }
        }
    }
}
