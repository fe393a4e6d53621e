/*
 * These tests cover several helpers: string localization with fallback, general settings read back
 * by a new instance, preset export files read back through the import path, configuration
 * validation limits, and the rule for changing private presets. Tests that change shared state
 * (the current culture, the export folder) restore or clean it in a `finally` block.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using DaldeLor.Help;
using DaldeLor.Logic;
using PelriLor.Help;
using Xunit;

namespace DaldeLor.Tests
{
    public class HelpTests
    {
        [Fact]
        public void LocalizeStringUsesTheCurrentCultureThenTheDefaultThenTheKey()
        {
            // The tables use the `"key" = "value";` line form, with `%d` and `%@` as placeholders.
            // The German table also contains a block comment and escaped quotes.
            LocalizerStrings.DefaultLocalizedString = "\"Preset\" = \"Preset\";\n\"Slot %d of %@\" = \"Slot %d of %@\";";
            LocalizerStrings.InitializeLocalizedString("de-DE", "/* German */\n\"Preset\" = \"Voreinstellung\";\n\"Say \\\"hi\\\"\" = \"Sag \\\"hallo\\\"\";");
            DSPCultures cultures = DSPCultures.GetInstance();
            CultureInfo previous = cultures.CurrentCulture;
            try
            {
                cultures.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal("Voreinstellung", LocalizerStrings.LocalizeString("Preset", "comment"));
                Assert.Equal("Sag \"hallo\"", LocalizerStrings.LocalizeString("Say \"hi\"", "comment"));
                // The German table has no entry for this key, so the default's text is used. Both
                // placeholders come back as `{0}` and `{1}` for `string.Format`.
                Assert.Equal("Slot 3 of A", string.Format(LocalizerStrings.LocalizeString("Slot %d of %@", "comment"), 3, "A"));
                // A key found in neither table comes back as itself, with `%@` still converted to
                // `{0}`.
                Assert.Equal("Unknown {0}", LocalizerStrings.LocalizeString("Unknown %@", "comment"));

                // No table was loaded for en-US, so the lookup falls back to the default table.
                cultures.CurrentCulture = new CultureInfo("en-US");
                Assert.Equal("Preset", LocalizerStrings.LocalizeString("Preset", "comment"));
            }
            finally
            {
                // The cultures object is a singleton, so the previous culture is put back even if
                // an assert fails.
                cultures.CurrentCulture = previous;
            }
        }

        [Fact]
        public void ASettingIsReadBackByANewSettingsInstance()
        {
            DSPGeneralSettings.GetInstance().setIntForKey("testReadBack", 42);

            // A separate instance reads 42, so `setIntForKey` stores the value outside the
            // instance that wrote it.
            Assert.Equal(42, new DSPGeneralSettings().intForKey("testReadBack", 0));
        }

        // A preset is exported under its title. Presets read from the amplifier have none: two of
        // them go to two files, and the import path reads each back.
        [Fact]
        public void ExportedPresetsAreReadBackByTheImportPath()
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            string[] before = Directory.GetFiles(FileSystemManager.ExportPath());
            // Each export gets a different button (B0, B1, B2). The button read back from a file
            // then identifies which export it was.
            int button = 0;
            foreach (string title in new[] { "Export test", null, null })
            {
                Dictionary<string, object> json = device.getCurrentConfiguration();
                ((Dictionary<string, object>)json["info"])["title"] = title;
                ((Dictionary<string, object>)json["info"])["button"] = "B" + button++;
                Assert.True(FileSystemManager.ExportSetup(json));
            }

            // Comparing with the listing taken before selects only the files this test wrote,
            // which are also the ones deleted at the end.
            string[] written = Directory.GetFiles(FileSystemManager.ExportPath()).Except(before).ToArray();
            try
            {
                Assert.Contains(Path.Combine(FileSystemManager.ExportPath(), "Export test.apnpr"), written);
                // Each file is decrypted, parsed and validated. Three distinct buttons show that
                // the two untitled presets did not overwrite one another.
                Assert.Equal(3, written.Select(file =>
                {
                    Dictionary<string, dynamic> imported = new JavaScriptSerializer().Deserialize<Dictionary<string, dynamic>>(BinaryEncDec.Decrypt(File.ReadAllText(file), ""));
                    Setup.ValidateConfiguration(imported);
                    return imported["info"]["button"];
                }).Distinct().Count());
            }
            finally
            {
                foreach (string file in written)
                    File.Delete(file);
            }
        }

        [Theory]
        [InlineData("routing", 100, true)]
        [InlineData("routing", 101, false)]
        [InlineData("usbRouting", 101, false)]
        [InlineData("toslinkRouting", 101, false)]
        public void ValidateConfigurationRejectsARoutingRowAboveOneHundred(string key, int rowSum, bool valid)
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            string text = new JavaScriptSerializer().Serialize(device.getCurrentConfiguration());
            // The serialize and parse round trip leaves plain dictionaries and `ArrayList`s, the
            // same shapes a parsed file gives to `ValidateConfiguration`.
            Dictionary<string, object> json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
            System.Collections.ArrayList row = (System.Collections.ArrayList)((System.Collections.ArrayList)((Dictionary<string, object>)json["configuration"])[key])[0];
            // The first two cells of row 0 are set to rowSum - 1 and 1. A sum of 100 passes, and
            // 101 is rejected in each of the three routing matrices.
            row[0] = rowSum - 1;
            row[1] = 1;

            if (valid)
                Setup.ValidateConfiguration(json);
            else
                Assert.ThrowsAny<System.Exception>(() => Setup.ValidateConfiguration(json));
        }

        // Crossover slopes are 0 to 30 dB in steps of 6; a delay above the limit is cut to it.
        [Theory]
        [InlineData("lpf", 36)]
        [InlineData("lpf", 7)]
        [InlineData("hpf", 7)]
        public void ValidateConfigurationRejectsASlopeOffTheSteps(string filter, int slope)
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            string text = new JavaScriptSerializer().Serialize(device.getCurrentConfiguration());
            Dictionary<string, object> json = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(text);
            var channel = (Dictionary<string, object>)((System.Collections.ArrayList)((Dictionary<string, object>)json["configuration"])["channels"])[0];
            // An out-of-range delay is not rejected. Validation rewrites the entry in place to
            // `kMaxDelayTick`, so this call must not throw.
            channel["delay"] = 1500;
            Setup.ValidateConfiguration(json);
            Assert.Equal(Constants.kMaxDelayTick, channel["delay"]);

            ((Dictionary<string, object>)channel[filter])["slope"] = slope;
            Assert.ThrowsAny<System.Exception>(() => Setup.ValidateConfiguration(json));
        }

        [Fact]
        public void APrivatePresetWithoutCertificateCannotBeChanged()
        {
            Setup setup = new Setup(new Dictionary<string, object>());
            // A setup built from an empty dictionary allows changes.
            Assert.True(setup.areChangesAllowed());

            setup.IsPrivate = true;
            setup.OwnerId = "0123456789abcdef0123456789abcdef";

            // Once it is private and has an owner, it no longer allows changes.
            Assert.False(setup.areChangesAllowed());
        }
    }
}
