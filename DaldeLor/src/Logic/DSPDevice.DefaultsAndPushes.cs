/*
 * Resets parametric EQ bands to their defaults (gain 0, delta 0, Q 4.5), changes channel load and
 * bridging, and turns incoming DSP notifications into device state. Each setter branches on
 * Connection.Connector.Connected(). When connected it builds an options dictionary and sends a
 * Command through the connector singleton, and does not touch the model objects here. When not
 * connected it writes the values straight onto the model objects and raises changeEvent.
 * commandCameFromDSP maps a command ID to a DataFromDSP typeChange and updates fields shared with
 * the rest of the partial class, such as volumes, clipping, temperatures and per-channel flags,
 * then raises dataFromDSPEvent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace DaldeLor.Logic {
  public partial class DSPDevice {

    /// <summary>
    /// When connected, each free band of currentChannel that is not already at defaults gets one
    /// SetFreeBandConfiguration command followed by one KeepAliveCommand, so three non-default
    /// bands produce six sends. When offline, every band is reset and a single FreeBandGainChange
    /// event is raised for the whole channel.
    /// </summary>
    public void setDefaultAllFreeEQ(Dictionary<string, object> options) {
      if (Connection.Connector.Connected()) {
        foreach (var freeBand in currentChannel.FreeBands) {
          // Bands already at gain 0, delta 0 and Q 4.5 are skipped. The Q test is exact double
          // equality against 4.5.
          if (!(freeBand.BandGain == 0 && freeBand.Delta == 0 && freeBand.QFactor == 4.5)) {

            // A copy is made so the caller's dictionary is not changed. Dictionary.Add throws
            // ArgumentException if options already holds any of the keys added below, so callers
            // must pass only extra keys.
            var optionsChange = new Dictionary<string, object>(options);
            optionsChange.Add("qFactor", 4.5);
            optionsChange.Add("delta", 0);
            optionsChange.Add("gain", 0);
            optionsChange.Add("qFactorStep", Filters.EQs.ParametricEq.StepForQFactor(4.5));
            optionsChange.Add("deltaStep", Filters.EQs.ParametricEq.StepForDelta(0));
            optionsChange.Add("gainStep", Filters.EQs.ParametricEq.StepForGain(0));

            // The values are unboxed from the dictionary, so the casts must match the boxed
            // literal types: gain and delta are boxed ints and qFactor is a boxed double. Changing
            // a literal to a float, for example, would make the unbox throw InvalidCastException.
            var gain = (int)optionsChange["gain"];
            // The target frequency is Fo shifted by delta percent. For example, Fo 1000 with delta
            // 10 gives 1000 + 10000/100 = 1100; with the default delta of 0 it is simply Fo.
            var freq = freeBand.Fo + freeBand.Fo * (int)optionsChange["delta"] / 100;
            var qFactor = (double)optionsChange["qFactor"];

            var coeffs = Filters.EQs.ParametricEq.ComputeParametricCoeffs(gain, freq, (float)qFactor, false);

            // The "freq" entry comes from getCentralFreq(), not from the freq value used for the
            // coefficients above.
            optionsChange.Add("freq", freeBand.getCentralFreq());
            optionsChange.Add("channel", currentChannel);
            optionsChange.Add("slot", 0);
            optionsChange.Add("eq", freeBand);
            optionsChange.Add("coeffs", coeffs);

            optionsChange.Add("headerCh", currentChannel);
            // The mask has a single bit at the channel's tag, so ChannelTag 3 gives 2^3 = 8.
            // Math.Pow returns a double, hence the cast to int.
            var mask = (int)Math.Pow(2, currentChannel.ChannelTag);
            optionsChange.Add("channelMask", mask);
            optionsChange.Add("notApplyToAll", true);
            optionsChange.Add("notRemove", true);

            var command = new Connection.Command(Connection.CommandType.SetFreeBandConfiguration, optionsChange);
            command.TypeChange = TypeChangeEnum.FreeBandGainChange;

            Connection.Connector.GetInstance().sendCommand(command);

            // The KeepAliveCommand carries only headerCh and is tagged DefaultBandSend. It is sent
            // right after each band command, inside the loop.
            var optionsDefaultCommand = new Dictionary<string, object>();
            optionsDefaultCommand.Add("headerCh", this.currentChannel);

            var defaultCommand = new Connection.Command(Connection.CommandType.KeepAliveCommand, optionsDefaultCommand);
            defaultCommand.TypeChange = TypeChangeEnum.DefaultBandSend;
            Connection.Connector.GetInstance().sendCommand(defaultCommand);
          }
        }
      } else {
        Console.WriteLine("Default all Free eqs");
        // The offline reset overwrites every band, including ones already at defaults. No command
        // is built here.
        foreach (var freeBand in currentChannel.FreeBands) {
          freeBand.BandGain = 0;
          freeBand.Delta = 0;
          freeBand.QFactor = 4.5;
        }
        // The event receives a copy of the caller's options and none of the default values.
        var dict = new Dictionary<string, object>(options);
        changeEvent?.Invoke(this, TypeChangeEnum.FreeBandGainChange, dict);
      }
    }

    /// <summary>
    /// Same flow as the free-band version, but for a single band: it sends SetBandConfiguration
    /// tagged BandGainChange, and offline it raises BandGainChange. It does nothing when connected
    /// and the band is already at defaults.
    /// </summary>
    public void setDefaultEQ(Filters.EQs.ParametricEq eq, Dictionary<string, object> options) {
      if (Connection.Connector.Connected()) {

        // When connected and the band is already at defaults, neither the band command nor the
        // following KeepAliveCommand is sent.
        if (!(eq.BandGain == 0 && eq.Delta == 0 && eq.QFactor == 4.5)) {
          var optionsChange = new Dictionary<string, object>(options);

          optionsChange.Add("qFactor", 4.5);
          optionsChange.Add("delta", 0);
          optionsChange.Add("gain", 0);
          optionsChange.Add("qFactorStep", Filters.EQs.ParametricEq.StepForQFactor(4.5));
          optionsChange.Add("deltaStep", Filters.EQs.ParametricEq.StepForDelta(0));
          optionsChange.Add("gainStep", Filters.EQs.ParametricEq.StepForGain(0));

          var gain = (int)optionsChange["gain"];
          var freq = eq.Fo + eq.Fo * (int)optionsChange["delta"] / 100;
          var qFactor = (double)optionsChange["qFactor"];

          var coeffs = Filters.EQs.ParametricEq.ComputeParametricCoeffs(gain, freq, (float)qFactor, false);

          optionsChange.Add("freq", eq.getCentralFreq());
          optionsChange.Add("channel", currentChannel);
          optionsChange.Add("slot", 0);
          optionsChange.Add("eq", eq);
          optionsChange.Add("coeffs", coeffs);

          optionsChange.Add("headerCh", currentChannel);
          var mask = (int)Math.Pow(2, currentChannel.ChannelTag);
          optionsChange.Add("channelMask", mask);
          optionsChange.Add("notApplyToAll", true);
          optionsChange.Add("notRemove", true);
          var command = new Connection.Command(Connection.CommandType.SetBandConfiguration, optionsChange);
          command.TypeChange = TypeChangeEnum.BandGainChange;
          Connection.Connector.GetInstance().sendCommand(command);

          var optionsDefaultCommand = new Dictionary<string, object>();
          optionsDefaultCommand.Add("headerCh", this.currentChannel);

          var defaultCommand = new Connection.Command(Connection.CommandType.KeepAliveCommand, optionsDefaultCommand);
          defaultCommand.TypeChange = TypeChangeEnum.DefaultBandSend;
          Connection.Connector.GetInstance().sendCommand(defaultCommand);
        }
      } else {
        // The offline branch resets the band even if it already holds default values.
        eq.BandGain = 0;
        eq.Delta = 0;
        eq.QFactor = 4.5;
        var dict = new Dictionary<string, object>(options);
        changeEvent?.Invoke(this, TypeChangeEnum.BandGainChange, dict);
      }
    }

    /// <summary>
    /// Sends the same pair of commands for one free band as one iteration of setDefaultAllFreeEQ.
    /// Offline it resets only this band and raises FreeBandGainChange.
    /// </summary>
    public void setDefaultFreeEQ(
      Filters.EQs.ParametricEq eq, Dictionary<string, object> options) {
      if (Connection.Connector.Connected()) {

        if (!(eq.BandGain == 0 && eq.Delta == 0 && eq.QFactor == 4.5)) {
          var optionsChange = new Dictionary<string, object>(options);
          optionsChange.Add("qFactor", 4.5);
          optionsChange.Add("delta", 0);
          optionsChange.Add("gain", 0);
          optionsChange.Add("qFactorStep", Filters.EQs.ParametricEq.StepForQFactor(4.5));
          optionsChange.Add("deltaStep", Filters.EQs.ParametricEq.StepForDelta(0));
          optionsChange.Add("gainStep", Filters.EQs.ParametricEq.StepForGain(0));

          var gain = (int)optionsChange["gain"];
          var freq = eq.Fo + eq.Fo * (int)optionsChange["delta"] / 100;
          var qFactor = (double)optionsChange["qFactor"];
          var coeffs = Filters.EQs.ParametricEq.ComputeParametricCoeffs(gain, freq, (float)qFactor, false);

          optionsChange.Add("freq", eq.getCentralFreq());
          optionsChange.Add("channel", currentChannel);
          optionsChange.Add("slot", 0);
          optionsChange.Add("eq", eq);
          optionsChange.Add("coeffs", coeffs);

          optionsChange.Add("headerCh", currentChannel);
          var mask = (int)Math.Pow(2, currentChannel.ChannelTag);
          optionsChange.Add("channelMask", mask);
          optionsChange.Add("notApplyToAll", true);
          optionsChange.Add("notRemove", true);

          var command = new Connection.Command(Connection.CommandType.SetFreeBandConfiguration, optionsChange);
          command.TypeChange = TypeChangeEnum.FreeBandGainChange;
          Connection.Connector.GetInstance().sendCommand(command);

          var optionsDefaultCommand = new Dictionary<string, object>();
          optionsDefaultCommand.Add("headerCh", this.currentChannel);

          var defaultCommand = new Connection.Command(Connection.CommandType.KeepAliveCommand, optionsDefaultCommand);
          defaultCommand.TypeChange = TypeChangeEnum.DefaultBandSend;
          Connection.Connector.GetInstance().sendCommand(defaultCommand);
        }
      } else {
        eq.BandGain = 0;
        eq.Delta = 0;
        eq.QFactor = 4.5;
        var dict = new Dictionary<string, object>(options);
        changeEvent?.Invoke(this, TypeChangeEnum.FreeBandGainChange, dict);
      }
    }

    /// <summary>
    /// SetLoadChannels carries a full eight-entry load table. The table is rebuilt from every
    /// channel's current Load, and then only the target entry is replaced. A ChannelTag outside
    /// 0..7 throws IndexOutOfRangeException, and a slot whose tag no channel uses stays 0.
    /// </summary>
    public void changeChannelLoad(Logic.Channels.Channel channel, Logic.Channels.ChannelLoadEnum load) {
      if (Connection.Connector.Connected()) {
        var configuration = new int[8];

        foreach (Logic.Channels.Channel ch in channels) {
          configuration[ch.ChannelTag] = (int)ch.Load;
        }
        // This assignment comes after the loop so the requested load overrides the channel's
        // current Load in the table.
        configuration[channel.ChannelTag] = (int)load;
        var options = new Dictionary<string, object>();
        options.Add("configuration", configuration);
        options.Add("channel", channel);

        var command = new Connection.Command(Connection.CommandType.SetLoadChannels, options);
        command.TypeChange = TypeChangeEnum.LoadChannelsChange;

        Connection.Connector.GetInstance().sendCommand(command);
      } else {
        // Offline, only this channel changes, and the event is raised with a null dictionary.
        channel.Load = load;
        changeEvent?.Invoke(this, TypeChangeEnum.LoadChannelsChange, null);
      }
    }

    /// <summary>
    /// loads is indexed by ChannelTag. When connected the array is sent exactly as given, with no
    /// length check. Offline each entry is cast to ChannelLoadEnum, so loads needs an entry for
    /// every channel's tag.
    /// </summary>
    public void changeAllChannelLoad(int[] loads) {

      if (Connection.Connector.Connected()) {
        var options = new Dictionary<string, object>();
        options.Add("configuration", loads);
        var command = new Connection.Command(Connection.CommandType.SetLoadChannels, options);
        command.TypeChange = TypeChangeEnum.LoadChannelsChange;
        Connection.Connector.GetInstance().sendCommand(command);
      } else {

        ArrayList channels = this.channels;
        foreach (Logic.Channels.Channel channel in channels) {
          channel.Load = (Logic.Channels.ChannelLoadEnum)loads[channel.ChannelTag];
        }
        changeEvent?.Invoke(this, TypeChangeEnum.LoadChannelsChange, null);
      }

    }

    /// <summary>
    /// Builds a full eight-entry bridge table from every channel's BridgedChannel, then gives both
    /// named channels the same type value. Tags must lie in 0..7.
    /// </summary>
    public void BridgeChannels(Logic.Channels.Channel channel0, Logic.Channels.Channel channel1, Logic.Channels.ChannelBridgedEnum type) {
      if (Connection.Connector.Connected()) {
        var configuration = new int[8];

        foreach (Logic.Channels.Channel ch in channels) {
          configuration[ch.ChannelTag] = (int)ch.BridgedChannel;
        }

        // Both entries are written after the loop so they override whatever the two channels
        // currently report.
        configuration[(int)channel0.ChannelTag] = (int)type;
        configuration[(int)channel1.ChannelTag] = (int)type;


        var options = new Dictionary<string, object>();
        options.Add("configuration", configuration);

        var command = new Connection.Command(Connection.CommandType.SetBridgedChannels, options);
        command.TypeChange = TypeChangeEnum.BridgedChannelsChange;

        Connection.Connector.GetInstance().sendCommand(command);
      } else {
        // Offline, the two channels get the type directly, and the event carries a null
        // dictionary.
        channel0.BridgedChannel = type;
        channel1.BridgedChannel = type;
        changeEvent?.Invoke(this, TypeChangeEnum.BridgedChannelsChange, null);
      }
    }

    /// <summary>
    /// Works like changeAllChannelLoad: bridge is indexed by ChannelTag, sent as given when
    /// connected, and cast to ChannelBridgedEnum per channel when offline.
    /// </summary>
    public void changeAllBridge(int[] bridge) {
      if (Connection.Connector.Connected()) {
        var options = new Dictionary<string, object>();
        options.Add("configuration", bridge);
        var command = new Connection.Command(Connection.CommandType.SetBridgedChannels, options);
        command.TypeChange = TypeChangeEnum.BridgedChannelsChange;
        Connection.Connector.GetInstance().sendCommand(command);
      } else {
        ArrayList channels = this.channels;
        foreach (Logic.Channels.Channel channel in channels) {
          channel.BridgedChannel = (Logic.Channels.ChannelBridgedEnum)bridge[channel.ChannelTag];
        }
        changeEvent?.Invoke(this, TypeChangeEnum.BridgedChannelsChange, null);
      }
    }

    /// <summary>
    /// Every path, including unknown IDs, puts a "typeChange" entry in the dictionary and ends with
    /// one dataFromDSPEvent. Most cases tolerate a null dataValues, but the chip-status and
    /// battery/temperature cases index it directly. A missing key throws KeyNotFoundException.
    /// </summary>
    public void commandCameFromDSP(
      int commandID,
      Dictionary<string, object> dataValues) {

      var optionsDataFromDSP = new Dictionary<string, object>();

      switch (commandID) {
        case Constants.kDataFromDSPRMSReadback:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPRMSReadback);
          // RMS readback values are passed through to listeners unchanged and not stored on the
          // device.
          if (dataValues != null)
            optionsDataFromDSP.Add("kDSPRMSReadbackValues", dataValues["kDSPRMSReadbackValues"]);
          break;
        case Constants.kDataFromDSPOUTRMSReadback:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPOUTRMSReadback);
          if (dataValues != null) {
            optionsDataFromDSP.Add("kDSPRMSPowerReadbackValues", dataValues["kDSPRMSPowerReadbackValues"]);
            optionsDataFromDSP.Add("kDSPRMSReadbackValues", dataValues["kDSPRMSReadbackValues"]);
          }
          break;
        case Constants.kDataFromDSPInputClipping:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPInputClipping);
          if (dataValues != null) {
            // Clipping is recorded as true only when the value is exactly 1.
            inputClippingStatus = ((int)dataValues["kDSPInputClippingValues"]) == 1;
            optionsDataFromDSP.Add("kDSPInputClippingValues", dataValues["kDSPInputClippingValues"]);
          }
          break;
        case Constants.kDataFromDSPVolumeChange:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPVolumeChange);
          if (dataValues != null) {
            // The volume case updates the fields but adds no values to the event dictionary, so
            // listeners must read the volumes from the device.
            masterVolume = (int)dataValues["masterVolume"];
            subVolume = (int)dataValues["subVolume"];
          }
          break;
        case Constants.kDataFromDSPInputChange:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPInputChange);
          if (dataValues != null) {
            Inputs.Input input = null;
            // iPod routes to InputsList[1], Toslink routes to InputsList[2], and every other
            // routing falls back to InputsList[0]. Writing InputRouting records which routing that
            // shared entry now stands for.
            var index = (Inputs.InputRoutingEnum)dataValues["inputIndex"];
            if (index == Inputs.InputRoutingEnum.iPod) {
              input = (Inputs.Input)InputsList[1];
            } else if (index == Inputs.InputRoutingEnum.Toslink) {
              input = (Inputs.Input)InputsList[2];
            } else {
              input = (Inputs.Input)InputsList[0];
            }
            input.InputRouting = index;
            currentInput = input;
          }
          break;
        case Constants.kDataFromDSPPresetChange:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPPresetChange);
          if (dataValues != null) {
            optionsDataFromDSP.Add("slot", dataValues["slot"]);
          }
          break;
        case Constants.kDataFromDSPMutingChange:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPMutingChange);

          if (dataValues != null) {
            // Mute values are applied by list position, not by ChannelTag. An array longer than
            // channels throws ArgumentOutOfRangeException from the ArrayList indexer.
            int[] muteValues = (int[])dataValues["kDSPMutingValue"];

            for (int i = 0; i < muteValues.Length; ++i) {
              Logic.Channels.Channel channel = (Logic.Channels.Channel)channels[i];
              channel.Mute = muteValues[i] == 1;
            }
          }
          break;
        case Constants.kDataFromDSPChipStatusChange:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPChipStatus);
          // Positions 0..7 are taken as A/B pairs of four chips, so channels must hold at least
          // eight entries.
          Logic.Channels.Channel chip1A = (Logic.Channels.Channel)channels[0];
          Logic.Channels.Channel chip1B = (Logic.Channels.Channel)channels[1];
          Logic.Channels.Channel chip2A = (Logic.Channels.Channel)channels[2];
          Logic.Channels.Channel chip2B = (Logic.Channels.Channel)channels[3];
          Logic.Channels.Channel chip3A = (Logic.Channels.Channel)channels[4];
          Logic.Channels.Channel chip3B = (Logic.Channels.Channel)channels[5];
          Logic.Channels.Channel chip4A = (Logic.Channels.Channel)channels[6];
          Logic.Channels.Channel chip4B = (Logic.Channels.Channel)channels[7];

          int overcurrentValue1 = (int)dataValues["kDSPShortCh0Value"];
          int overcurrentValue2 = (int)dataValues["kDSPShortCh1Value"];
          int overcurrentValue3 = (int)dataValues["kDSPShortCh2Value"];
          int overcurrentValue4 = (int)dataValues["kDSPShortCh3Value"];
          int overcurrentValue5 = (int)dataValues["kDSPShortCh4Value"];
          int overcurrentValue6 = (int)dataValues["kDSPShortCh5Value"];
          int overcurrentValue7 = (int)dataValues["kDSPShortCh6Value"];
          int overcurrentValue8 = (int)dataValues["kDSPShortCh7Value"];

          // Any positive value counts as overcurrent, not only 1.
          chip1A.Overcurrent = overcurrentValue1 > 0;
          chip1B.Overcurrent = overcurrentValue2 > 0;
          chip2A.Overcurrent = overcurrentValue3 > 0;
          chip2B.Overcurrent = overcurrentValue4 > 0;
          chip3A.Overcurrent = overcurrentValue5 > 0;
          chip3B.Overcurrent = overcurrentValue6 > 0;
          chip4A.Overcurrent = overcurrentValue7 > 0;
          chip4B.Overcurrent = overcurrentValue8 > 0;

          // Clipping is reported per chip, so both channels of a pair always receive the same
          // IsClipping value.
          int clipping1AB = (int)dataValues["kDSPClippingChip0Value"];
          int clipping2AB = (int)dataValues["kDSPClippingChip1Value"];
          int clipping3AB = (int)dataValues["kDSPClippingChip2Value"];
          int clipping4AB = (int)dataValues["kDSPClippingChip3Value"];

          chip1A.IsClipping = clipping1AB > 0;
          chip1B.IsClipping = clipping1AB > 0;
          chip2A.IsClipping = clipping2AB > 0;
          chip2B.IsClipping = clipping2AB > 0;
          chip3A.IsClipping = clipping3AB > 0;
          chip3B.IsClipping = clipping3AB > 0;
          chip4A.IsClipping = clipping4AB > 0;
          chip4B.IsClipping = clipping4AB > 0;

          int tempChip1 = (int)dataValues["kDSPTempChip0Value"];
          int tempChip2 = (int)dataValues["kDSPTempChip1Value"];
          int tempChip3 = (int)dataValues["kDSPTempChip2Value"];
          int tempChip4 = (int)dataValues["kDSPTempChip3Value"];

          // The raw temperature integers are stored one per chip, in chip order 0..3.
          chipTemperatureValue[0] = tempChip1;
          chipTemperatureValue[1] = tempChip2;
          chipTemperatureValue[2] = tempChip3;
          chipTemperatureValue[3] = tempChip4;

          Logic.Channels.SpeakerStatusEnum status1 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh0Value"];
          Logic.Channels.SpeakerStatusEnum status2 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh1Value"];
          Logic.Channels.SpeakerStatusEnum status3 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh2Value"];
          Logic.Channels.SpeakerStatusEnum status4 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh3Value"];
          Logic.Channels.SpeakerStatusEnum status5 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh4Value"];
          Logic.Channels.SpeakerStatusEnum status6 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh5Value"];
          Logic.Channels.SpeakerStatusEnum status7 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh6Value"];
          Logic.Channels.SpeakerStatusEnum status8 = (Logic.Channels.SpeakerStatusEnum)dataValues["kDSPSpeakerStatusCh7Value"];

          chip1A.SpeakerStatus = status1;
          chip1B.SpeakerStatus = status2;
          chip2A.SpeakerStatus = status3;
          chip2B.SpeakerStatus = status4;
          chip3A.SpeakerStatus = status5;
          chip3B.SpeakerStatus = status6;
          chip4A.SpeakerStatus = status7;
          chip4B.SpeakerStatus = status8;

          break;
        case Constants.kDataFromDSPBatteryTempStatusChange:
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPBatteryTempStatus);

          // These unboxes require a boxed double for the two levels and a boxed bool for the two
          // protections. Any other boxed type throws InvalidCastException.
          temperatureLevel = (double)dataValues["kDSPTempBoardValue"];
          batteryLevel = (double)dataValues["kDSPBatteryValue"];
          powerProtection = (bool)dataValues["kDSPPowerProtection"];
          temperatureProtection = (bool)dataValues["kDSPTemperatureProtection"];
          break;
        default:
          // An unrecognised ID still raises the event, tagged DataFromDSPNone, with no values.
          optionsDataFromDSP.Add("typeChange", Connection.DataFromDSP.DataFromDSPNone);
          break;
      }
      // Raised once per call, after the state updates, and skipped when there are no subscribers.
      dataFromDSPEvent?.Invoke(optionsDataFromDSP);
    }

  }
}
