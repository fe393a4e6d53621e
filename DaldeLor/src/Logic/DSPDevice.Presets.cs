/*
 * Changes presets, slots, channel copies and device settings on a DSPDevice, mostly in one of two
 * ways. When Connector.Connected() is true, a method packs its values into a string-keyed
 * dictionary, wraps it in a Command tagged with a TypeChangeEnum, and sends it through the
 * Connector singleton without touching local fields. When offline, it writes the matching local
 * field and raises changeEvent with the same TypeChangeEnum. Slot numbers are mostly 1-based and
 * are turned into 0-based indexes for setups and for several command payloads, but setOwnerForSlot
 * and setTitleForSlot take 0-based indexes directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using System.Linq;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButton = System.Windows.Forms.MessageBoxButtons;
using MessageBoxImage = System.Windows.Forms.MessageBoxIcon;
using MessageBoxResult = System.Windows.Forms.DialogResult;
using DaldeLor.Help;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Connection;
using DaldeLor.Logic.Connection.States;
using DaldeLor.Logic.Inputs;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;

using Newtonsoft.Json;


namespace DaldeLor.Logic
{
	public partial class DSPDevice
	{

		#region ------------ METODI --------->

		#region == APPLICAZIONE CONFIGURAZIONE A CANALE
		/// <summary>
		/// Copies mute, both crossover filters and each parametric band's Delta and QFactor from
		/// one channel to another. With fully set, it also copies the output level and every band
		/// gain. The target must have at least as many bands as the source, because ElementAt(i) on
		/// the target is driven by the source's count.
		/// </summary>
		private void applyConfigurationOfChannel(Channel fromChannel, Channel toChannel, bool fully)
		{
			toChannel.Mute = fromChannel.Mute;
			toChannel.LowPassFilter.Fc = fromChannel.LowPassFilter.Fc;
			toChannel.LowPassFilter.Slope = fromChannel.LowPassFilter.Slope;
			toChannel.LowPassFilter.CurrentType = fromChannel.LowPassFilter.CurrentType;
			toChannel.LowPassFilter.Bypass = fromChannel.LowPassFilter.Bypass;

			toChannel.HighPassFilter.Fc = fromChannel.HighPassFilter.Fc;
			toChannel.HighPassFilter.Slope = fromChannel.HighPassFilter.Slope;
			toChannel.HighPassFilter.CurrentType = fromChannel.HighPassFilter.CurrentType;
			toChannel.HighPassFilter.Bypass = fromChannel.HighPassFilter.Bypass;

			// Output level and band gains are copied only on a full copy, so a partial copy keeps
			// the target's own levels.
			if (fully)
				toChannel.OutputLevel = fromChannel.OutputLevel;

			List<ParametricEq> lFrom = fromChannel.Bands;
			List<ParametricEq> lTo = toChannel.Bands;

			for (int i = 0; i < lFrom.Count(); i++)
			{
				ParametricEq bFrom = lFrom.ElementAt(i);
				ParametricEq bTo = lTo.ElementAt(i);

				if (fully)
					bTo.BandGain = bFrom.BandGain;

				bTo.Delta = bFrom.Delta;
				bTo.QFactor = bFrom.QFactor;
			}
		}
		/// <summary>
		/// Slots are 1-based, so fromSlot 2 and toSlot 5 read setups[1] and write setups[4]. The
		/// source JSON is written with Json.NET and read back with JavaScriptSerializer, which
		/// builds new dictionary objects. The target therefore gets its own copy and shares no
		/// nested objects with the source.
		/// </summary>
		public void copyConfigurationFromSlot(int fromSlot, int toSlot)
		{
			Setup setup = (Setup)setups[fromSlot - 1];
			Setup newSetup = (Setup)setups[toSlot - 1];
			Console.WriteLine("fromSetup " + setup.SetupTag + " toSetup " + newSetup.SetupTag);
			string jsonString = JsonConvert.SerializeObject(setup.SetupJSON, Newtonsoft.Json.Formatting.Indented);            
			// The title is copied along with the JSON, and the target is flagged Changed so the
			// copy can be told apart from an untouched slot.
			newSetup.setNewTitle(string.Copy(setup.getButtonTitle()));
			JavaScriptSerializer js = new JavaScriptSerializer();
			newSetup.SetupJSON = js.Deserialize<Dictionary<string, object>>(jsonString);
			newSetup.Changed = true;
			if (changeEvent != null)
				changeEvent(this, TypeChangeEnum.ConfigurationCopiedToSlot, null);
		}

		#region == SELEZIONE CONFIGURAZIONE PER SLOT

		/**      SELEZIONE CONFIGURAZIONE NELLO SLOT            **/
		public void selectSetupForSlot(Dictionary<string,object> jsonConfiguration, int slotNumber)
		{
			// The selected preset is recorded before either branch runs, so it changes even when
			// the incoming JSON is null or has no configuration.
			selectedPreset = slotNumber;
			bool hasConfiguration = false;
			if (jsonConfiguration != null) {
				// Only the presence of a "configuration" key decides the branch; its value is not
				// checked here.
				if (jsonConfiguration.ContainsKey("configuration")) 
					hasConfiguration = true;
			}
			if (hasConfiguration) 
			{
				// The configuration is applied to the device first and only then stored into the
				// slot, so listeners of NewSetupSelected see both already updated.
				setConfiguration(jsonConfiguration);
				// Listeners receive the 1-based slot number under "numberSlot" and the JSON under
				// "jsonSetup".
				Dictionary<string, object> slotInfo = new Dictionary<string, object> ();
				slotInfo.Add ("numberSlot", slotNumber);
				slotInfo.Add ("jsonSetup", jsonConfiguration);
				Setup setup = (Setup)setups[slotNumber-1];
				Console.WriteLine ("devo impostare la configurazuone al preset " + (slotNumber-1));
				// The top-level dictionary is copied, so later key changes in the caller's
				// dictionary don't reach the setup; nested values are still shared.
				setup.SetupJSON = new Dictionary<string, object> (jsonConfiguration);

				if (changeEvent != null)
					changeEvent (this, TypeChangeEnum.NewSetupSelected, slotInfo);

			}

			else 
			{
				Console.WriteLine ("NON C'E' CONFIGURAZIONE");
				// With no configuration supplied, the slot instead takes a snapshot of the
				// device's current configuration, which is stored without a copy.
				Dictionary<string,object> currentConfiguration = getCurrentConfiguration();
				Dictionary<string, object> slotInfo = new Dictionary<string, object> ();
				slotInfo.Add ("numberSlot", slotNumber);
				slotInfo.Add ("jsonSetup", currentConfiguration);
				Setup setup = (Setup)setups[slotNumber-1];
				setup.SetupJSON = currentConfiguration;
				Console.WriteLine ("have conf " + setup.haveConfiguration());
				if (changeEvent != null)
					changeEvent (this, TypeChangeEnum.NewSetupSelected, slotInfo);

			}
		}
		#endregion

		/// <summary>
		/// Writes the JSON through FileSystemManager.ExportSetup. Only on success does it store the
		/// JSON in the setup and raise ConfigurationExported. A message box with a localized text
		/// is shown in both cases, using the Asterisk icon on success and Hand on failure.
		/// </summary>
		public void exportConfiguration(Dictionary<string,object> jsonConfiguration, Setup setup)
		{
			MessageBoxButton button = MessageBoxButton.OK;
			MessageBoxImage image = MessageBoxImage.Asterisk;
			string caption = LocalizerStrings.LocalizeString ("Configuration export", "Configuration export");
			string messageBoxText = null;
			if (FileSystemManager.ExportSetup (jsonConfiguration)) {
				messageBoxText = LocalizerStrings.LocalizeString ("Configuration exported successfully", "Configuration exported successfully");
				setup.SetupJSON = jsonConfiguration;
				if (changeEvent != null)
					changeEvent (this, TypeChangeEnum.ConfigurationExported, null);
			}
			else {
				image = MessageBoxImage.Hand;
				messageBoxText = LocalizerStrings.LocalizeString ("Error on configuration export", "Error on configuration export");
			}
			MessageBoxResult res = MessageBox.Show (messageBoxText, caption, button, image);	
		}
		#endregion == SELEZIONE CONFIGURAZIONE PER SLOT

		#region ===================================IMPOSTAZIONI
		/// <summary>
		/// The flag can only be changed offline. When connected, the call returns without sending a
		/// command or raising an event.
		/// </summary>
		public void enableExternalSwitchSelection(bool enable)
		{
			if (Connector.Connected ()) 
			{
				return;
			}
			else
			{
				externalSwithSelectionEnabled = enable;
			}
		}

		/// <summary>
		/// Translates the caller's k-prefixed keys into the command's keys. A missing key throws
		/// KeyNotFoundException before anything is sent. Offline, the caller's dictionary itself
		/// becomes autoremoteData, so later edits to it show through.
		/// </summary>
		public void enableAutoremote(Dictionary<string, int> dictionary)
		{
			if (Connector.Connected ()) {

				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("enabled",dictionary["kDSPAutoremoteEnabled"]);
				diction.Add("onThreshold",dictionary["kDSPAutoremoteOnMinThreshold"]);
				diction.Add("offThreshold",dictionary["kDSPAutoremoteOffMinThreshold"]);
				diction.Add("onTime",dictionary["kDSPAutoremoteOnMinTime"]);
				diction.Add("offTime",dictionary["kDSPAutoremoteOffMinTime"]);

				Command cmd = new Command (CommandType.SetDSPAutoremote, diction);

				cmd.TypeChange = TypeChangeEnum.DSPAutoremoteChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				autoremoteData = dictionary;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.DSPAutoremoteChange, null);            
				}
			}

		}

		/// <summary>
		/// The enabled flag is read from the "kDSPAutoremoteEnabled" entry, the same key used by
		/// enableAutoremote, so the caller's dictionary must carry it alongside
		/// "kDSPAutoswitchTime".
		/// </summary>
		public void enableAutoswitch(Dictionary<string, int> dictionary)
		{
			if (Connector.Connected ()) {
				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("enabled",dictionary["kDSPAutoremoteEnabled"]);
				diction.Add("value",dictionary["kDSPAutoswitchTime"]);
				Command cmd = new Command (CommandType.SetAutomaticDigitalInputSwitch, diction);

				cmd.TypeChange = TypeChangeEnum.DSPAutoswitchChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				autoswitchData = dictionary;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.DSPAutoswitchChange, null);            
				}
			}
		}
		/// <summary>
		/// Sent whether or not the device is connected, and with no offline fallback or event here.
		/// </summary>
		public void saveSerial(int serial)
		{
			Dictionary<string, object> diction = new Dictionary<string, object>();
			diction.Add("value",serial);
			Command cmd = new Command (CommandType.SetSerialNumber, diction);
			cmd.TypeChange = TypeChangeEnum.SerialNumberSaved;

			Connector.GetInstance().sendCommand (cmd);

		}

		/// <summary>
		/// Like saveSerial, this always goes to the Connector; the barcode travels under the
		/// "kBarcodeValue" key.
		/// </summary>
		public void saveBarCode(string bCode)
		{
			Dictionary<string, object> diction = new Dictionary<string, object>();
			diction.Add("kBarcodeValue",bCode);
			Command cmd = new Command (CommandType.SetBarcode, diction);
			cmd.TypeChange = TypeChangeEnum.BarcodeChange;

			Connector.GetInstance().sendCommand (cmd);
		}
			
		/// <summary>
		/// The device command carries both delays together, so the unchanged off delay is taken
		/// from switchOffDelay. For example, delay 5 with switchOffDelay 3 sends onDelay 5 and
		/// offDelay 3.
		/// </summary>
		public void changeSwitchOnDelay(int delay)
		{
			if (Connector.Connected ()) {
				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("onDelay",delay);
				diction.Add("offDelay",switchOffDelay);
				Command cmd = new Command (CommandType.SetDSPSwitchOnOffDelay, diction);

				cmd.TypeChange = TypeChangeEnum.DSPSwitchOnOffDelayChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				switchOnDelay = delay;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.DSPSwitchOnOffDelayChange, null);            
				}
			}

		}

		/// <summary>
		/// The mirror of changeSwitchOnDelay: the new off delay is paired with the stored
		/// switchOnDelay in a single command.
		/// </summary>
		public void changeSwitchOffDelay(int delay)
		{
			if (Connector.Connected ()) {
				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("offDelay",delay);
				diction.Add("onDelay",switchOnDelay);
				Command cmd = new Command (CommandType.SetDSPSwitchOnOffDelay, diction);

				cmd.TypeChange = TypeChangeEnum.DSPSwitchOnOffDelayChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				switchOffDelay = delay;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.DSPSwitchOnOffDelayChange, null);            
				}
			}

		}

		/// <summary>
		/// Returns how far the group's delays can still be raised: kMaxDelayTick minus the largest
		/// Delay among the group's channels. A group with no channels, or with no delay above 0,
		/// yields kMaxDelayTick itself.
		/// </summary>
		public int getMaxDeltaDelayForChannelGroup(DelayGroupEnum group)
		{
			int maxDelay = 0;

			foreach (Channel channel in channels) 
			{
				if (channel.ChannelGroup == @group) 
				{
					if (channel.Delay > maxDelay) 
						maxDelay = channel.Delay;
				}
			}

			int result = Constants.kMaxDelayTick - maxDelay;

			return result;
		}

		/// <summary>
		/// Returns the smallest Delay in the group, which is how far the group can be lowered
		/// before a channel reaches 0. The search starts at kMaxDelayTick, so an empty group
		/// returns kMaxDelayTick.
		/// </summary>
		public int getMinDeltaDelayForChannelGroup(DelayGroupEnum group)
		{
			int minDelay = Constants.kMaxDelayTick;

			foreach (Channel channel in channels) 
			{
				if (channel.ChannelGroup == @group) 
				{
					if (channel.Delay < minDelay) 
						minDelay = channel.Delay;
				}
			}

			return minDelay;
		}
		/// <summary>
		/// Same headroom calculation as getMaxDeltaDelayForChannelGroup, but over FreeDelay and
		/// bounded by kMaxFreeDelayTick.
		/// </summary>
		public int getMaxDeltaFreeDelayForChannelGroup(DelayGroupEnum group)
		{
			int maxDelay = 0;

			foreach (Channel channel in channels) 
			{
				if (channel.ChannelGroup == @group) 
				{
					if (channel.FreeDelay > maxDelay) 
						maxDelay = channel.FreeDelay;
				}
			}

			int result = Constants.kMaxFreeDelayTick - maxDelay;

			return result;
		}

		/// <summary>
		/// Same as getMinDeltaDelayForChannelGroup, but over FreeDelay, with kMaxFreeDelayTick as
		/// the start value and the empty-group result.
		/// </summary>
		public int getMinDeltaFreeDelayForChannelGroup(DelayGroupEnum group)
		{
			int minDelay = Constants.kMaxFreeDelayTick;

			foreach (Channel channel in channels) 
			{
				if (channel.ChannelGroup == @group) 
				{
					if (channel.FreeDelay < minDelay) 
						minDelay = channel.FreeDelay;
				}
			}

			return minDelay;
		}
		/// <summary>
		/// The bypass value is sent under "enabled"; offline it is stored in speakerTestBypass and
		/// announced with SpeakerTestBypassed.
		/// </summary>
		public void bypassSpeakerTest(bool value)
		{
			if (Connector.Connected ())
			{
				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("enabled",value);
				Command cmd = new Command (CommandType.SetSpeakerTestBypass, diction);

				cmd.TypeChange = TypeChangeEnum.SpeakerTestBypassed;

				Connector.GetInstance().sendCommand (cmd);
			}
			else
			{
				speakerTestBypass = value;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.SpeakerTestBypassed, null);            
				}
			}
		}


		#region #### STORE

		/// <summary>
		/// Sends two commands in order, with no connection check: SaveSlot with presetTag as given,
		/// then SetPresetOwner with presetTag minus one. For presetTag 3, the save targets slot 3
		/// and the owner goes to slot 2.
		/// </summary>
		public void storePreset (int presetTag, string onwerId)
		{       
			Console.WriteLine ("Store slot " + presetTag + " ownerId " + onwerId);

			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("slot", (int)presetTag);

			Command cmd = new Command (CommandType.SaveSlot, dictionary);
			cmd.TypeChange = TypeChangeEnum.PresetSaved;

			Connector.GetInstance ().sendCommand (cmd);

			Dictionary<string, object> dictOwnerPreset = new Dictionary<string, object>();
			dictOwnerPreset.Add("slot", (int)presetTag-1);
			dictOwnerPreset.Add("value", onwerId);

			Command cmdOwnerPreset = new Command (CommandType.SetPresetOwner, dictOwnerPreset);
			cmdOwnerPreset.TypeChange = TypeChangeEnum.PresetOwnerStored;

			Connector.GetInstance ().sendCommand (cmdOwnerPreset);

		}

		#endregion

		#region #### DELETE

		/// <summary>
		/// Queues a DeleteSlot command for the given slot tag, with "notRemove" set to true in the
		/// payload, and does not touch the local setups.
		/// </summary>
		public void deletePreset (int presetTag)
		{ 
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("notRemove", true);
			dictionary.Add("slot", presetTag);

			Command cmd = new Command (CommandType.DeleteSlot, dictionary);
			cmd.TypeChange = TypeChangeEnum.PresetDeleted;

			Connector.GetInstance ().sendCommand (cmd);
		}

		/// <summary>
		/// Issues six separate DeleteSlot commands, for tags 1 through 6 in ascending order.
		/// </summary>
		public void resetAllPresets()
		{

			deletePreset (1);
			deletePreset (2);
			deletePreset (3);
			deletePreset (4);
			deletePreset (5);
			deletePreset (6);
		}
		#endregion


		#region #### LETTURA DA USB
		public void readSetupForSlot (int slotTag)
		{

			// The comparison uses the exact type, so only a ConfigurationGrabberState itself is
			// swapped out. It is replaced by a fresh ConnectedState bound to the connector before
			// the ReadSlot command is queued.
			if (Connector.GetInstance ().CurrentState.GetType () == typeof(ConfigurationGrabberState)) {
				ConnectedState connectedState = new ConnectedState ();
				connectedState.Subject = Connector.GetInstance ();
				Connector.GetInstance ().CurrentState = connectedState;
			} 

			Console.WriteLine ("Devo leggere lo slot " + slotTag);

			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary.Add("slot", (int)slotTag);

			Command cmd = new Command (CommandType.ReadSlot, dictionary);
			cmd.TypeChange = TypeChangeEnum.SlotReaded;

			Connector.GetInstance ().sendCommand (cmd);
		}
		#endregion
		#endregion

		#region #### LETTURA SLOT DA REMOTO
		/// <summary>
		/// Prepares the connector so the next exchange reads the given slot, then pushes a
		/// keep-alive to start it. A running grabber is aborted, its two handlers are detached, and
		/// an EmptyState is installed. An existing EmptyState is reused with its slotIndex updated;
		/// any other state is replaced by a new EmptyState.
		/// </summary>
		public void readSetupForSlotFromRemote (int slotTag)
		{

			object state = Connector.GetInstance ().CurrentState;
			Console.WriteLine ("slotTag " + slotTag + " state.GetType() " + state.GetType ());

			if (state.GetType () == typeof(ConfigurationGrabberState)) {
				ConfigurationGrabberState grabberState = (ConfigurationGrabberState)state;
				grabberState.AbortGrabber = true;
				// The handlers are removed before the state is dropped, so an aborted grabber no
				// longer calls back into this device.
				grabberState.foundConfiguration -= newState_foundConfiguration;
				grabberState.errorConfiguration -= newState_errorConfiguration;

				EmptyState emptyState = new EmptyState ();
				emptyState.Subject = Connector.GetInstance ();
				emptyState.slotIndex = slotTag;
				Connector.GetInstance ().CurrentState = emptyState;
			} 
			else if (state.GetType () == typeof(EmptyState)){
				EmptyState emptyState = (EmptyState)state;
				emptyState.slotIndex = slotTag;
			}
			else
			{
				EmptyState emptyState = new EmptyState ();
				emptyState.Subject = Connector.GetInstance ();
				emptyState.slotIndex = slotTag;
				Connector.GetInstance ().CurrentState = emptyState;

			}
			// forceSend is set before the keep-alive is sent. The keep-alive has no payload and
			// uses NoneChange, so it raises no specific change.
			Connector.GetInstance ().forceSend = true;

			Command cmd = new Command (Connection.CommandType.KeepAliveCommand,null);
			cmd.TypeChange = TypeChangeEnum.NoneChange;

			Connector.GetInstance ().sendCommand (cmd);
		}
		#endregion 

		#region #### OWNER E TITLE
		/// <summary>
		/// The slot is a 0-based index into setups, and any index at or beyond Count is ignored.
		/// Any non-null owner, even an empty string, marks the setup private, and a null owner
		/// clears it.
		/// </summary>
		public void setOwnerForSlot (string ownerId, int slot)
		{
			Console.WriteLine ("setOwnerForSlot slot " + slot + " ownerId " + ownerId);
			if (slot < setups.Count) 
			{
				Setup setup = (Setup)setups[slot];
				setup.OwnerId = ownerId;
				setup.IsPrivate = ownerId != null;
			}
		}


		/// <summary>
		/// Uses the same 0-based index and upper-bound check as setOwnerForSlot, and changes only
		/// the local title.
		/// </summary>
		public void setTitleForSlot (string title, int slot)
		{
			Console.WriteLine ("setTitleForSlot slot " + slot + " title '" + title + "'");
			if (slot < setups.Count) {
				Setup setup = (Setup)setups[slot];
				setup.setNewButtonTitle (title);

			}
		}




		/// <summary>
		/// slotTag is 1-based and is sent as slotTag minus one, so tag 4 goes out as slot 3. An
		/// empty title leaves out the "buttonTitle" key and sends only the slot and setup. The
		/// title must not be null, because its Length is read when connected.
		/// </summary>
		public void saveTitleForSlot (string title, Setup setup, int slotTag) 
		{
			Console.WriteLine ("saveTitleForSlot " + title + " slot.SlotTag " + slotTag);
			if (Connector.Connected ()) 
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				if (title.Length > 0) {
					dictionary.Add("buttonTitle",title);
					dictionary.Add("slot", (int)slotTag-1);
					dictionary.Add("setup", setup);

				}
				else
				{
					dictionary.Add("slot", (int)slotTag-1);
					dictionary.Add("setup", setup);

				}
				Command cmd = new Command (CommandType.SetSetupTitle, dictionary);
				cmd.TypeChange = TypeChangeEnum.SlotTitleSaved;


				Connector.GetInstance ().sendCommand (cmd);
			}
			else 
			{
				setup.setNewButtonTitle(title);
				if (changeEvent != null)
					changeEvent(this, TypeChangeEnum.SlotTitleSaved,null);
			}


		}

		/// <summary>
		/// The alias is stored locally and announced, and no command is sent whether or not the
		/// device is connected.
		/// </summary>
		public void changeChannelAlias(Channel aChannel, string alias)
		{
			aChannel.Alias = alias;

			if (changeEvent != null)
				changeEvent (this, TypeChangeEnum.ChannelDidChangeAlias, null);



		}
		#endregion

		#region ============================================= AMPLIFICA INGRESSI



		#region == Extra Analog Gain
		/// <summary>
		/// The gain goes out under "value"; offline it is kept in extraAnalogInputGain and
		/// announced with ExtraGainChange.
		/// </summary>
		public void changeExtraGainAnalogInput(int gain)
		{
			if (Connector.Connected ()) {
				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("value",gain);
				Command cmd = new Command (CommandType.SetExtraGain, diction);

				cmd.TypeChange = TypeChangeEnum.ExtraGainChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				extraAnalogInputGain = gain;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.ExtraGainChange, null);            
				}
			}
		}

		// === Extra Digital Gain

		public void changeExtraGainDigitalInput(int gain)
		{
			// The digital gain value is carried under the "enabled" key of a SetDigitalInputGain
			// command.
			if (Connector.Connected ()) {
				Dictionary<string, object> diction = new Dictionary<string, object>();
				diction.Add("enabled",gain);
				Command cmd = new Command (CommandType.SetDigitalInputGain, diction);

				cmd.TypeChange = TypeChangeEnum.DigitalInputGainChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				extraDigitalInputGain = gain;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.DigitalInputGainChange, null);            
				}
			}
		}
		#endregion
		/// <summary>
		/// The same routing value fills both "inputIndex" and "inChannel", with slot fixed at 0 and
		/// the Input object attached. Offline, the routing is written onto the input, which then
		/// becomes currentInput.
		/// </summary>
		public void setCurrentInput (Input aInput, InputRoutingEnum aInChanel)
		{
			Console.WriteLine ("Nuovo ingresso " + aInChanel);
			if (Connector.Connected ()) 
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("inputIndex",aInChanel);
				dictionary.Add("inChannel", aInChanel);
				dictionary.Add("slot", 0);
				dictionary.Add("input", aInput);

				Command cmd = new Command (CommandType.SetSelectedInput, dictionary);
				cmd.TypeChange = TypeChangeEnum.InputChange;


				Connector.GetInstance ().sendCommand (cmd);
			}
			else
			{
				aInput.InputRouting = aInChanel;
				currentInput = aInput;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.InputChange, null);            
				}
			}
		}


		/// <summary>
		/// Builds the full 17-entry enable mask the device expects, not a single change. Analog,
		/// USB and Toslink use positions 2, 5 and 6; every other position stays 0. The input being
		/// toggled is sent with its state inverted and the others with their current state. For
		/// example, with Analog on and USB off, toggling USB sends 1 at 2 and 1 at 5. Local Enabled
		/// flags change only offline.
		/// </summary>
		public void changeInputEnable(Input anInput)
		{
			if (Connector.Connected ()) {
				int[] data = new int[17];
				for (int i = 0; i < 17; i++) {
					data [i] = 0;
				}

				for (int i = 0; i < inputsList.Count; i++) {
					Input input = (Input)inputsList [i];
					// If several inputs share a channel kind, the last one in inputsList decides
					// that position.
					switch (input.InputChannel) {
						case InputChannelEnum.Analog:
							if (input == anInput)
								data [2] = Convert.ToInt32 (!input.Enabled);
							else
								data [2] = Convert.ToInt32 (input.Enabled);
							break;
						case InputChannelEnum.USB:
							if (input == anInput)
								data [5] = Convert.ToInt32 (!input.Enabled);
							else
								data [5] = Convert.ToInt32 (input.Enabled);
							break;
						case InputChannelEnum.Toslink:
							if (input == anInput)
								data [6] = Convert.ToInt32 (!input.Enabled);
							else
								data [6] = Convert.ToInt32 (input.Enabled);
							break;
					}
				}

				Console.WriteLine ("Inputs to send: {0}", string.Join (", ", data));

				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("inputs",data);

				Command cmd = new Command (CommandType.SetEnabledInput, dictionary);
				cmd.TypeChange = TypeChangeEnum.InputDidChangeEnabled;


				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				anInput.Enabled = !anInput.Enabled;
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.InputDidChangeEnabled, null);            
				}
			}
		}

		public void changeAnalogInputAttenuation(int channel, int value, Dictionary<string, object> options)
		{
			if (Connector.Connected ()) 
			{
				// The array holds six entries, so attenuations must have at most six elements and
				// channel must be 0 to 5.
				int[] attArray = new int[6];
				for (int i = 0; i < attenuations.Count; i++) 
				{
					attArray [i] = (int)attenuations [i];
				}
				// Only the requested channel is overridden; the others keep their stored values.
				attArray [channel] = value;

				// The options are copied so the caller's dictionary is not changed. They must not
				// already contain "slot", "channel", "value" or "attenuations", or Add throws.
				Dictionary<string, object> dictionary = new Dictionary<string, object>(options);
				dictionary.Add("slot", 0);
				dictionary.Add("channel",(int)channel);
				dictionary.Add("value",value);
				dictionary.Add("attenuations", attArray);

				Command cmd = new Command (CommandType.SetAttenuation, dictionary);
				cmd.TypeChange = TypeChangeEnum.AttenuationDidChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				// Removing and then inserting at the same index replaces that one element in
				// place. The options are passed on to listeners as the event payload.
				attenuations.RemoveAt(channel);
				attenuations.Insert(channel, value);
				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.AttenuationDidChange, options);            
				}
			} 
		}

		/// <summary>
		/// The parameters are the output index first and the input index second. Offline, the
		/// weight is written into the first entry of inputsList, which must be an AnalogInput, at
		/// Weights[output][input].
		/// </summary>
		public void changeAnalogInputRoutingChange(int ouputIndex, int inputIndex, int weight)
		{
			if (Connector.Connected ()) 
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("slot", 0);
				dictionary.Add("inChannel", (int)inputIndex);
				dictionary.Add("outChannel", (int)ouputIndex);
				dictionary.Add("value",(int)weight);
				// "notRemove" is sent as true together with the routing cell, the same flag that
				// deletePreset adds to its payload.
				dictionary.Add("notRemove", true);
				Command cmd = new Command (CommandType.SetAnalogRouting, dictionary);
				cmd.TypeChange = TypeChangeEnum.AnalogWeightDidChange;

				Connector.GetInstance().sendCommand (cmd);
			} 
			else
			{
				AnalogInput input = (AnalogInput)inputsList [0];
				ArrayList matrix = (ArrayList)input.Weights[ouputIndex];
				matrix [inputIndex] = weight;


				if (changeEvent != null) 
				{
					changeEvent(this, TypeChangeEnum.AnalogWeightDidChange, null);            
				}

			}


		}
		#endregion

		#endregion
	}
}
