/*
 * These tests check that the command types and change names the front end uses match what the
 * library does with them. They cover the bytes a command's frame starts with, the branch
 * `commandPosted` takes for a given change name, and the change name (and data key) an offline
 * edit raises. Commands are fed to `commandPosted` as if they were the device's answers, each
 * tagged with a change name by `Posted`. Raised changes are collected by `Record`.
 */
using System;
using System.Collections.Generic;
using DaldeLor.Logic;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Filters;
using Xunit;

namespace DaldeLor.Tests
{
    // The front end's names for commands and changes against what the library sends, runs and raises.
    public class NameJoinTests
    {
        private const string PublicOwner = "00000000000000000000000000000000";

        /// <summary>
        /// The handler is never removed. Each test builds a fresh device, so no test sees another
        /// test's changes.
        /// </summary>
        private static List<KeyValuePair<TypeChangeEnum, Dictionary<string, object>>> Record(DSPDevice device)
        {
            var raised = new List<KeyValuePair<TypeChangeEnum, Dictionary<string, object>>>();
            device.changeEvent += (source, change, data) => raised.Add(new KeyValuePair<TypeChangeEnum, Dictionary<string, object>>(change, data));
            return raised;
        }

        /// <summary>
        /// The `TypeChange` set here is what selects the branch in `commandPosted`.
        /// </summary>
        private static Command Posted(CommandType type, Dictionary<string, object> values, TypeChangeEnum change)
        {
            Command command = new Command(type, values);
            command.TypeChange = change;
            return command;
        }

        // Each line is a command as the front end builds it (InputsPage, MainWindow, SerializatorWindow, TuningPresetPanel).
        [Theory]
        [InlineData(CommandType.CommandSetExtended, "kDSPRMSReadbackEnable", 1, null, null, "AA-55-01-0A-03-FF-FF-01")]
        [InlineData(CommandType.CommandTypeWriteOUTRMSReadback, "kDSPOUTRMSReadbackEnable", 1, null, null, "AA-55-01-1A-03-FF-FF-01")]
        [InlineData(CommandType.GENERIC_SWITCH, "onDelay", 1, "offDelay", 2, "AA-55-01-08-04-FF-FF-02-01")]
        [InlineData(CommandType.STORE_IN_SLOT, "slot", 2, "value", PublicOwner, "AA-55-01-0D-23-FF-FF-02-30-30")]
        [InlineData(CommandType.CommandTypeDisconnect, null, null, null, null, "AA-55-00-FF-02-FF-FF")]
        public void FrontEndCommandNameSendsTheLibraryFrame(CommandType type, string key1, object value1, string key2, object value2, string frame)
        {
            var values = new Dictionary<string, object>();
            if (key1 != null) values.Add(key1, value1);
            if (key2 != null) values.Add(key2, value2);

            // `BitConverter.ToString` gives upper-case hex bytes joined by dashes, the same form
            // as the expected frame.
            string sent = BitConverter.ToString(new Command(type, values).GetDataBuffer());

            // Only the leading bytes are compared, so any bytes after the expected frame are not
            // checked.
            Assert.StartsWith(frame, sent);
        }

        // Restore (= Preset_Slot_Changed) marks the slot's setup; the active-device carrier
        // (= ChangeNameForManualMassProduction) applies the configuration.
        [Theory]
        [InlineData(TypeChangeEnum.RESTORE_CONFIGURATION, true)]
        [InlineData(TypeChangeEnum.TypeChangeToActiveDevice, false)]
        public void ConfigurationCommandReachesItsBranch(TypeChangeEnum change, bool marksSetup)
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            Setup setup = (Setup)device.SetupList[2];
            Channel channel = (Channel)device.Channels[0];
            // 77 is the marker: it survives only if the branch leaves the model's channels alone,
            // and it is replaced if the default configuration is applied.
            channel.Delay = 77;
            Dictionary<string, object> conf = device.getDefaultJSONConfiguration();

            device.commandPosted(Posted(CommandType.CONFIGURATION, new Dictionary<string, object> { { "setup", setup }, { "jsonConf", conf } }, change));

            Assert.Equal(marksSetup, setup.Changed);
            Assert.Equal(marksSetup, channel.Delay == 77);
        }

        [Fact]
        public void ImportCommandGivesTheSetupItsTitles()
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            Setup setup = (Setup)device.SetupList[1];
            // The setup id is -1, and the titles in the values are what the import branch gives
            // the setup.
            var values = new Dictionary<string, object> { { "setupId", -1 }, { "setup", setup }, { "jsonConf", device.getDefaultJSONConfiguration() },
                { "setupTitle", "Title" }, { "setupButton", "Button" }, { "setupNotes", "Notes" } };

            device.commandPosted(Posted(CommandType.CONFIGURATION, values, TypeChangeEnum.IMPORT_CONFIGURATION_DEVICE));

            Assert.Equal("Button", setup.getButtonTitle());
            // An imported setup is not marked as changed.
            Assert.False(setup.Changed);
        }

        [Fact]
        public void EraseCommandMakesTheSlotPublic()
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            Setup setup = (Setup)device.SetupList[1];
            setup.IsPrivate = true;
            setup.OwnerId = "owner";

            device.commandPosted(Posted(CommandType.STORE_IN_SLOT, new Dictionary<string, object> { { "slot", 1 }, { "value", PublicOwner } }, TypeChangeEnum.ERASE_PRESET_FROM_SLOT));

            // Erasing clears both the private flag and the owner id.
            Assert.False(setup.IsPrivate);
            Assert.Null(setup.OwnerId);
        }

        [Fact]
        public void SerializerSwitchCommandStoresBothDelays()
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);

            device.commandPosted(Posted(CommandType.GENERIC_SWITCH, new Dictionary<string, object> { { "onDelay", 1 }, { "offDelay", 2 } }, TypeChangeEnum.SWITCH_ELEMENTS));

            // Each delay in the values goes to its own property: `onDelay` to `SwitchOn` and
            // `offDelay` to `SwitchOff`.
            Assert.Equal(1, device.SwitchOn);
            Assert.Equal(2, device.SwitchOff);
        }

        // An offline edit raises the name its front-end listener switches on, with the key that listener reads.
        [Theory]
        [InlineData("delay", TypeChangeEnum.Delay_change, "updateSlider")]
        [InlineData("volume", TypeChangeEnum.DETAIL_VALUE_MASTER_VOLUME, "updateSlider")]
        [InlineData("cutoff", TypeChangeEnum.FilterCutt, "updateSlider")]
        [InlineData("slope", TypeChangeEnum.CornerFreqInOut, null)]
        [InlineData("slot", TypeChangeEnum.CONFIGURATION_SLOT, "numberSlot")]
        [InlineData("channel", TypeChangeEnum.Mute, null)]
        [InlineData("output", TypeChangeEnum.CHANNEL_WORK_AREA_STATE, null)]
        [InlineData("muteAll", TypeChangeEnum.MUTE_ALL, null)]
        [InlineData("remote", TypeChangeEnum.KEY_LOCK_STATE, null)]
        [InlineData("title", TypeChangeEnum.CHANGED_CONFIGURATION_NAME, null)]
        [InlineData("disconnected", TypeChangeEnum.TypeChangeToForcedSavedSetup, null)]
        public void OfflineEditRaisesTheFrontEndName(string edit, TypeChangeEnum change, string key)
        {
            DSPDevice device = TestDevice.Fresh(DSPDeviceEnum.IXVEVIK_E800);
            Channel channel = (Channel)device.Channels[1];
            // Passed as options to the slider edits. The rows that expect `updateSlider` check
            // that the raised data carries this key on.
            var slider = new Dictionary<string, object> { { "updateSlider", true } };
            var raised = Record(device);

            switch (edit)
            {
                case "delay": device.changeChannelDelay(channel, 10, new Dictionary<string, object>()); break;
                case "volume": device.changeMasterVolume(-10, slider); break;
                case "cutoff": device.changeFilterCutOff(1000, xOverEnum.LowPassFilter, slider); break;
                case "slope": device.changeFilterSlope(24, xOverEnum.LowPassFilter, slider); break;
                case "slot": device.selectSetupForSlot(device.getDefaultJSONConfiguration(), 2); break;
                case "channel": device.selectChannel(channel); break;
                case "output": device.changeChannelOutput(channel, OutputChannelEnum.Sub); break;
                case "muteAll": device.muteAllChannel(true); break;
                case "remote": device.changeRemoteControllerSelection(DSPDeviceSubRemoteSelection.Master); break;
                case "title": device.saveTitleForSlot("T", (Setup)device.SetupList[0], 1); break;
                // A disconnect is expected to raise `TypeChangeToForcedSavedSetup`.
                case "disconnected": device.connectionDisabled(); break;
            }

            // It is enough for any raised change to match. A null key checks only the change name.
            Assert.Contains(raised, r => r.Key == change && (key == null || r.Value.ContainsKey(key)));
        }
    }
}
