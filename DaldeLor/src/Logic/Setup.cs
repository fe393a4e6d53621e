/*
 * Holds one preset as nested dictionaries with an "info" part (title, button, description, owner,
 * privacy) and a "configuration" part (routing, input attenuation, per-channel settings). It keeps
 * two copies: originalJSON is the last accepted state and setupJSON is the working copy. An
 * instance made with the parameterless constructor, or after addDSPDeviceEvent, listens to the
 * DSPDevice singleton. On the content-changing notifications handled below, it rebuilds a snapshot
 * of the device and, if this setup is the selected preset, marks itself changed when the
 * serialized snapshot differs. The static ValidateConfiguration checks incoming dictionaries, and
 * the lifecycle methods move data between the two copies and raise eventChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Threading;
using DaldeLor.Help;
using DaldeLor.Logic.Channels;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Inputs;

namespace DaldeLor.Logic
{
	public class Setup
	{
		/// <summary>
		/// Set to true by updateConfiguration when the device snapshot differs from the working
		/// copy; import, save, reset, erase and delete set it back to false.
		/// </summary>
		private bool changed = false;
		/// <summary>
		/// setupOk does anything only while this is true; every assignment in this class sets it to
		/// false.
		/// </summary>
		private bool loaded = false;

		private int setupId = -1;
		/// <summary>
		/// Zero-based slot compared with the device's SelectedPreset minus one, so SelectedPreset 3
		/// matches setupTag 2.
		/// </summary>
		private int setupTag;

		/// <summary>
		/// When this is true, a detected change also sets storedDSP to false in
		/// updateConfiguration.
		/// </summary>
		private bool inDSP = false;
		private bool storedDSP = true;

		private string ownerId = null;
		private bool privateSetup = false;
		private long time;

		/// <summary>
		/// The state resetSetup restores; several methods make setupJSON point to this same
		/// dictionary instance.
		/// </summary>
		private Dictionary<String, Object> originalJSON = new Dictionary<string, object>();
		private Dictionary<String, Object> setupJSON = new Dictionary<string, object>();
		/// <summary>
		/// Assigned together with originalJSON on import, save and setupOk, and replaced with an
		/// empty dictionary by deleteSetup.
		/// </summary>
		private Dictionary<String, Object> tempSetup = new Dictionary<string, object>();
		/// <summary>
		/// Fallback that getButtonTitle returns whenever setupJSON has no usable "button" entry.
		/// </summary>
		private string buttonTitleTemp = "";

		/// <summary>
		/// Raised with this instance as the argument after lifecycle changes, after
		/// updateForChange, and by the Changed setter.
		/// </summary>
		public event SetupUpdatedForChange eventChange;


		public Setup()
		{
			DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
		}

		/// <summary>
		/// Both fields reference the passed dictionary, so in-place edits through one are visible
		/// through the other. No device subscription is made here; call addDSPDeviceEvent to track
		/// device changes.
		/// </summary>
		public Setup(Dictionary<string, object> json)
		{
			originalJSON = json;
			setupJSON = originalJSON;
		}

		/// <summary>
		/// Subscribes to device notifications for instances built from JSON. Calling it twice would
		/// register the handler twice.
		/// </summary>
		public void addDSPDeviceEvent()
		{
			DSPDevice.GetInstance().changeEvent += DSPDevice_changeEvent;
		}

		/// <summary>
		/// Replaces the working copy with a live device snapshot. If the original has no
		/// "configuration", it becomes the device default, which gives resetSetup something to
		/// restore.
		/// </summary>
		private void createJSONConfiguration()
		{
			setupJSON = currentPresetConfiguration();

			if (!originalJSON.ContainsKey("configuration")) originalJSON = DSPDevice.GetInstance().getDefaultJSONConfiguration();
		}

		/// <summary>
		/// Builds a fresh preset dictionary from the device singleton. The info block is taken from
		/// the current getters, so title, notes and button carry over into the snapshot. The
		/// configuration keys written here match what ValidateConfiguration reads.
		/// </summary>
		private Dictionary<string, object> currentPresetConfiguration()
		{
			var title = getSetupTitle();
			var button = getButtonTitle();
			var description = getSetupNotes();

			var presetConfiguration = new Dictionary<string, object>();
			var info = new Dictionary<string, object>();

			info.Add("title", title);
			info.Add("button", button);
			info.Add("description", description);
			info.Add("ownerId", ownerId);
			info.Add("isPrivate", privateSetup);
			var configuration = new Dictionary<string, object>();

			//inputs
			var inputsList = new ArrayList();
			// Each entry's list index becomes its "id", so a list of 7 values yields ids 0 to 6,
			// the range validation accepts.
			var refAtenValueForInput = DSPDevice.GetInstance().AttenuationForAllChannels;

			for (var i = 0; i < refAtenValueForInput.Count; i++)
			{
				var values = new Dictionary<string, object>();
				values.Add("id", i);
				values.Add("value", refAtenValueForInput[i]);

				inputsList.Add(values);
			}

			//analogRouting
			var refAnalogInput = (AnalogInput) DSPDevice.GetInstance().InputsList[0];
			// InputsList positions 0, 1 and 2 are cast to the analog, USB and Toslink input types.
			// Any other order throws InvalidCastException.
			var analogRoutingList = new ArrayList();
			for (var i = 0; i < refAnalogInput.Weights.Count; i++)
			{
				// Each Weights entry is one row of boxed ints. It is copied element by element so
				// the snapshot holds new lists rather than the device's own ArrayLists.
				var weightForOutput = (ArrayList) refAnalogInput.Weights[i];
				var outputWeights = new ArrayList();

				for (var j = 0; j < weightForOutput.Count; j++)
				{
					// A direct unboxing cast, so every weight must be a boxed int. Any other
					// numeric type throws.
					var weight = (int) weightForOutput[j];
					outputWeights.Add(weight);
				}

				analogRoutingList.Add(outputWeights);
			}

			configuration.Add("routing", analogRoutingList);

			var refUSBInput = (USBInput) DSPDevice.GetInstance().InputsList[1];
			var usbRoutingList = new ArrayList();
			for (var i = 0; i < refUSBInput.Weights.Count; i++)
			{
				var weightForOutput = (ArrayList) refUSBInput.Weights[i];
				var outputWeights = new ArrayList();

				for (var j = 0; j < weightForOutput.Count; j++)
				{
					var weight = (int) weightForOutput[j];
					outputWeights.Add(weight);
				}

				usbRoutingList.Add(outputWeights);
			}

			configuration.Add("usbRouting", usbRoutingList);

			var refToslInput = (ToslinkInput) DSPDevice.GetInstance().InputsList[2];
			var toslRoutingList = new ArrayList();
			for (var i = 0; i < refToslInput.Weights.Count; i++)
			{
				var weightForOutput = (ArrayList) refToslInput.Weights[i];
				var outputWeights = new ArrayList();

				for (var j = 0; j < weightForOutput.Count; j++)
				{
					var weight = (int) weightForOutput[j];
					outputWeights.Add(weight);
				}

				toslRoutingList.Add(outputWeights);
			}

			configuration.Add("toslinkRouting", toslRoutingList);

			configuration.Add("inputs", inputsList);

			var channels = new ArrayList();
			foreach (Channel channel in DSPDevice.GetInstance().Channels)
			{
				var data = new Dictionary<string, object>();
				data.Add("id", channel.ChannelTag);
				// The key is spelled "ouput" and ValidateConfiguration reads the same spelling;
				// both must change together.
				data.Add("ouput", channel.OutputChannelType);
				data.Add("outlevel", channel.OutputLevel);
				data.Add("phase", channel.Phase);
				data.Add("delay", channel.Delay);
				data.Add("alias", channel.Alias);

				data.Add("bypassEQs", channel.BypassEQs);
				data.Add("bypassDelay", channel.BypassDelay);

				var lpf = channel.LowPassFilter;
				var hpf = channel.HighPassFilter;
				var lowPass = new Dictionary<string, object>();
				lowPass.Add("type", lpf.CurrentType.FilterTag);
				lowPass.Add("cutoff", lpf.Fc);
				lowPass.Add("slope", lpf.Slope);
				// Bypass is written as 1 or 0 because validation reads it back as an int in that
				// range.
				lowPass.Add("bypass", lpf.Bypass ? 1 : 0);

				var highPass = new Dictionary<string, object>();
				highPass.Add("type", hpf.CurrentType.FilterTag);
				highPass.Add("cutoff", hpf.Fc);
				highPass.Add("slope", hpf.Slope);
				highPass.Add("bypass", hpf.Bypass ? 1 : 0);

				var eqsArrayXO = new ArrayList();
				foreach (var item in channel.Bands)
				{
					var band = new Dictionary<string, object>
					{
						{"id", item.EQTag},
						{"gain", item.BandGain},
						{"delta", item.Delta},
						{"q", Convert.ToDecimal(item.QFactor)}
					};

					eqsArrayXO.Add(band);
				}

				// The "free" section has its own output level, delay and band list, validated
				// separately with a narrower band id range.
				var free = new Dictionary<string, object>();
				free.Add("outlevel", channel.FreeOutputLevel);
				free.Add("delay", channel.FreeDelay);
				var eqsArrayFree = new ArrayList();
				foreach (var item in channel.FreeBands)
				{
					var band = new Dictionary<string, object>
					{
						{"id", item.EQTag},
						{"gain", item.BandGain},
						{"delta", item.Delta},
						{"q", Convert.ToDecimal(item.QFactor)}
					};

					eqsArrayFree.Add(band);
				}

				free.Add("eqs", eqsArrayFree);

				data.Add("free", free);

				data.Add("lpf", lowPass);
				data.Add("hpf", highPass);

				data.Add("eqs", eqsArrayXO);
				channels.Add(data);
			}

			configuration.Add("channels", channels);

			presetConfiguration.Add("info", info);
			presetConfiguration.Add("configuration", configuration);


			return presetConfiguration;
		}

		/// <summary>
		/// Only the setup in the selected slot is refreshed from the device, but listeners are
		/// notified either way.
		/// </summary>
		private void updateForChange()
		{
			var selectedPreset = DSPDevice.GetInstance().SelectedPreset;
			if (setupTag == selectedPreset - 1) updateConfiguration();

			eventChange?.Invoke(this);
		}

		/// <summary>
		/// Takes owner and privacy from the working copy. It throws if "info", "ownerId" or
		/// "isPrivate" is missing, or if isPrivate is not a boxed bool.
		/// </summary>
		private void updateOwner()
		{
			var info = (Dictionary<string, object>) setupJSON["info"];
			ownerId = (string) info["ownerId"];
			privateSetup = (bool) info["isPrivate"];
		}

		//--------------- Validate

		public static void ValidateConfiguration(Dictionary<String, Object> conf)
		{
			// Throws a plain Exception with the message "Invalid configuration" on the first
			// failed check. Wrong types or missing keys in sections read without ContainsKey
			// surface instead as InvalidCastException or KeyNotFoundException. The method also
			// changes conf: it adds missing routing tables and clamps channel delays.
			var keys = new List<string>(conf.Keys);

			if (!conf.ContainsKey("info")) throw new Exception("Invalid configuration");

			var info = (Dictionary<string, object>) conf["info"];

			if (!info.ContainsKey("title") || !info.ContainsKey("button") || !info.ContainsKey("description") ||
			    !info.ContainsKey("ownerId") || !info.ContainsKey("isPrivate")) throw new Exception("Invalid configuration");

			if (!conf.ContainsKey("configuration")) throw new Exception("Invalid configuration");

			var configuration = (Dictionary<string, object>) conf["configuration"];

			if (!configuration.ContainsKey("routing")) throw new Exception("Invalid configuration");

			// A routing row is rejected when Helper.summIntInArray of it exceeds 100.
			var routing = (ArrayList) configuration["routing"];

			foreach (ArrayList item in routing)
				if (Helper.summIntInArray(item) > 100) throw new Exception("Invalid configuration");

			// A missing USB routing table is taken from the embedded dsp_100_8_conf resource,
			// deserialized again on each call. The new ArrayList copies only the outer list.
			if (!configuration.ContainsKey("usbRouting"))
			{
				Console.WriteLine("Aggiungo routing usb");
				var c = DaldeLor.Properties.Resources.dsp_100_8_conf;
				var sr = new StringReader(c);
				var conf_to_string = sr.ReadToEnd();

				var dates = new JavaScriptSerializer();
				var configurationDic = dates.Deserialize<Dictionary<string, object>>(conf_to_string);
				var usbRouting = (ArrayList) configurationDic["usbRouting"];
				var usbRoutingCopy = new ArrayList(usbRouting);
				configuration.Add("usbRouting", usbRoutingCopy);
			}

			var rautingUsb = (ArrayList) configuration["usbRouting"];
			foreach (ArrayList item in rautingUsb)
				if (Helper.summIntInArray(item) > 100)
					throw new Exception("Invalid configuration");

			// Same fallback as for USB routing, here for the Toslink table.
			if (!configuration.ContainsKey("toslinkRouting"))
			{
				Console.WriteLine("Aggiungo routing toslink");
				var c = DaldeLor.Properties.Resources.dsp_100_8_conf;
				var sr = new StringReader(c);
				var conf_to_string = sr.ReadToEnd();

				var dates = new JavaScriptSerializer();
				var configurationDic = dates.Deserialize<Dictionary<string, object>>(conf_to_string);
				var toslRouting = (ArrayList) configurationDic["toslinkRouting"];
				var toslRoutingTemp = new ArrayList(toslRouting);
				configuration.Add("toslinkRouting", toslRoutingTemp);
			}

			var routingTosl = (ArrayList) configuration["toslinkRouting"];
			foreach (ArrayList item in routingTosl)
				if (Helper.summIntInArray(item) > 100)
					throw new Exception("Invalid configuration");

			//Validate inputs
			var inputsList = (ArrayList) configuration["inputs"];
			// Input ids must be 0 to 6 and values -18 to 0 inclusive. For example, value 3 or id 7
			// is rejected.
			foreach (Dictionary<string, object> input in inputsList)
			{
				var id = (int) input["id"];
				var value = (int) input["value"];

				if (id < 0 || id > 6 || value > 0 || value < -18) throw new Exception("Invalid configuration");
			}

			var channels = (ArrayList) configuration["channels"];
			foreach (Dictionary<string, object> channel in channels)
			{
				//funciones high low, eqs, out, attn, delay, phase
				var idChannel = (int) channel["id"];
				// Channel ids 0 to 8 inclusive pass.
				if (idChannel < 0 || idChannel > 8)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("idChannel error");
					throw ex;
				}

				var outputChannel = (int) channel["ouput"];
				// Despite its name, this variable holds the channel's "outlevel", checked against
				// -60 to 0 below.
				var outputChannelType = (int) channel["outlevel"];
				var delay = (int) channel["delay"];
				var phase = (int) channel["phase"];

				if (outputChannel < 0 || outputChannel > 3)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("output error");
					throw ex;
				}

				if (outputChannelType < -60 || outputChannelType > 0)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("outputLevel error idChannel " + idChannel + " value" + outputChannelType);
					throw ex;
				}

				if (delay < 0)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("delay error");
					throw ex;
				}

				// An oversized delay is clamped and written back into conf rather than rejected.
				// Only negative delays fail.
				if (delay > Constants.kMaxDelayTick) channel["delay"] = delay = Constants.kMaxDelayTick;


				if (phase != 0 && phase != 1)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("phase error");
					throw ex;
				}

				// Both bypass flags are only required to exist; their values are not
				// range-checked.
				if (!channel.ContainsKey("bypassEQs"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("Error BypassEqs");
					throw ex;
				}

				if (!channel.ContainsKey("bypassDelay"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("Error BypassDelay");
					throw ex;
				}

				//Lpf

				if (!channel.ContainsKey("lpf"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("LPF error 1");
					throw ex;
				}

				var lpf = (Dictionary<string, object>) channel["lpf"];

				if (!lpf.ContainsKey("type") || !lpf.ContainsKey("cutoff") || !lpf.ContainsKey("slope") || !lpf.ContainsKey("bypass"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("LPF error 2");
					throw ex;
				}

				var lpTypeValue = (int) lpf["type"];
				var lpCutoff = (int) lpf["cutoff"];
				var lpSlope = (int) lpf["slope"];
				var lpBypass = (int) lpf["bypass"];

				// Filter type must be 1 to 4 and cutoff 20 to 20480.
				if (lpTypeValue < 1 || lpTypeValue > 4)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("LPF error type");
					throw ex;
				}

				if (lpCutoff < 20 || lpCutoff > 20480)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("LPF error fc");
					throw ex;
				}

				// Slope must be a multiple of 6 from 0 to 30, so 0, 6, 12, 18, 24 and 30 pass and
				// 15 fails.
				if (lpSlope < 0 || lpSlope > 30 || lpSlope % 6 != 0)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("LPF error slope");
					throw ex;
				}

				if (lpBypass < 0 || lpBypass > 1)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("LPF error bypass");
					throw ex;
				}

				//Hpf

				if (!channel.ContainsKey("hpf"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("HPF error 1");
					throw ex;
				}

				var hpf = (Dictionary<string, object>) channel["hpf"];

				if (!hpf.ContainsKey("type") || !hpf.ContainsKey("cutoff") || !hpf.ContainsKey("slope") || !hpf.ContainsKey("bypass"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("HPF error 2");
					throw ex;
				}

				var hpTypeValue = (int) hpf["type"];
				var hpCutoff = (int) hpf["cutoff"];
				var hpSlope = (int) hpf["slope"];
				var hpBypass = (int) hpf["bypass"];

				if (hpTypeValue < 1 || hpTypeValue > 4)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("HPF error type");
					throw ex;
				}

				if (hpCutoff < 20 || hpCutoff > 20480)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("HPF error fc");
					throw ex;
				}

				if (hpSlope < 0 || hpSlope > 30 || hpSlope % 6 != 0)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("HPF error slope");
					throw ex;
				}

				if (hpBypass < 0 || hpBypass > 1)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("HPF error bypass");
					throw ex;
				}

				//eqs

				if (!channel.ContainsKey("eqs"))
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("EQs error 1");
					throw ex;
				}

				var eqs = (ArrayList) channel["eqs"];

				// Each crossover band needs id 0 to 29, delta -6 to 15, gain -60 to 20 and q 1.0
				// to 15.0, all inclusive.
				foreach (Dictionary<string, object> eq in eqs)
				{
					if (!eq.ContainsKey("id") || !eq.ContainsKey("gain") || !eq.ContainsKey("delta") || !eq.ContainsKey("q"))
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("EQs error 2");
						throw ex;
					}

					var idEQ = (int) eq["id"];
					var gainEQ = (int) eq["gain"];
					var deltaEQ = (int) eq["delta"];
					var qEQ = Convert.ToDouble(eq["q"]);

					if (idEQ < 0 || idEQ > 29)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("EQs error id");
						throw ex;
					}

					if (deltaEQ < -6 || deltaEQ > 15)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("EQs error delta");
						throw ex;
					}

					if (gainEQ < -60 || gainEQ > 20)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("EQs error gain");
						throw ex;
					}

					if (qEQ < 1.0 || qEQ > 15.0)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("EQs error q");
						throw ex;
					}
				}

				//free
				if (!channel.ContainsKey("free"))
				{
					var ex = new Exception("Invalid configuration");
					throw ex;
				}

				// After the presence check on "free", its "outlevel", "delay" and "eqs" are read
				// with the indexer, so a missing key throws KeyNotFoundException.
				var free = (Dictionary<string, object>) channel["free"];

				var freeOL = (int) free["outlevel"];
				var freeDelay = (int) free["delay"];

				if (freeOL < -60 || freeOL > 0)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("free outputLevel error idChannel " + idChannel + " value" + freeOL);
					throw ex;
				}

				// Unlike the channel delay, a free delay above kMaxFreeDelayTick is rejected, not
				// clamped.
				if (freeDelay < 0 || freeDelay > Constants.kMaxFreeDelayTick)
				{
					var ex = new Exception("Invalid configuration");
					Console.WriteLine("free delay error");
					throw ex;
				}

				var freeEqs = (ArrayList) free["eqs"];

				foreach (Dictionary<string, object> eq in freeEqs)
				{
					if (!eq.ContainsKey("id") || !eq.ContainsKey("gain") || !eq.ContainsKey("delta") || !eq.ContainsKey("q"))
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("Free EQs error 2");
						throw ex;
					}

					var idEQ = (int) eq["id"];
					var gainEQ = (int) eq["gain"];
					var deltaEQ = (int) eq["delta"];
					var qEQ = Convert.ToDouble(eq["q"]);

					// Free bands only allow ids 0 to 6; the other band limits match the crossover
					// bands.
					if (idEQ < 0 || idEQ > 6)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("Free EQs error id");
						throw ex;
					}

					if (deltaEQ < -6 || deltaEQ > 15)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("Free EQs error delta value " + deltaEQ);
						throw ex;
					}

					if (gainEQ < -60 || gainEQ > 20)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("Free EQs error gain");
						throw ex;
					}

					if (qEQ < 1.0 || qEQ > 15.0)
					{
						var ex = new Exception("Invalid configuration");
						Console.WriteLine("Free EQs error q");
						throw ex;
					}
				}
			}
		}

		//-------------- Getters and Setters

		public int SetupTag
		{
			get => setupTag;
			set => setupTag = value;
		}

		public int SetupId
		{
			get => setupId;
			set => setupId = value;
		}

		public bool Changed
		{
			get => changed;
			// Unlike the direct field writes elsewhere, setting Changed through this property
			// notifies listeners.
			set
			{
				changed = value;
				eventChange?.Invoke(this);
			}
		}

		public Dictionary<String, Object> SetupJSON
		{
			get => setupJSON;
			// Both copies become the same instance, so an immediate resetSetup changes nothing.
			// The value must contain an "info" block with owner keys, or updateOwner throws.
			set
			{
				setupJSON = value;
				originalJSON = value;

				updateOwner();
			}
		}

		public bool IsInDSP
		{
			get => inDSP;
			set => inDSP = value;
		}

		public bool StoredDSP
		{
			get => storedDSP;
			set => storedDSP = value;
		}

		public string OwnerId
		{
			get => ownerId;
			set => ownerId = value;
		}

		public bool IsPrivate
		{
			get => privateSetup;
			set => privateSetup = value;
		}

		public long Time
		{
			get => time;
			set => time = value;
		}

		/// <summary>
		/// Public setups always allow changes. Private ones defer to the certification center with
		/// the stored ownerId.
		/// </summary>
		public bool areChangesAllowed()
		{
			if (!privateSetup) return true;

			return CertificationCenter.CertificationCenter.GetInstace().AreChangesAllowed(ownerId);
		}

		/// <summary>
		/// Treats the working copy as the new original, reloads owner data from it and notifies
		/// listeners.
		/// </summary>
		public void setupImported()
		{
			originalJSON = setupJSON;
			tempSetup = setupJSON;
			loaded = false;
			changed = false;

			updateOwner();

			eventChange?.Invoke(this);
		}

		public void setupOk()
		{
			if (loaded)
			{
				originalJSON = setupJSON;
				tempSetup = setupJSON;
				loaded = false;
				changed = false;

				eventChange?.Invoke(this);
			}
		}

		/// <summary>
		/// Only a setup whose original holds a "configuration" section counts as configured.
		/// </summary>
		public bool haveConfiguration()
		{
			if (originalJSON == null) return false;

			return originalJSON.ContainsKey("configuration");
		}

		/// <summary>
		/// Copies both the info block and the outer dictionary before writing. Because of this, a
		/// shared originalJSON keeps the old title and resetSetup can restore it.
		/// </summary>
		public void setNewTitle(string newTitle)
		{
			if (!setupJSON.ContainsKey("info")) createJSONConfiguration();

			var info = new Dictionary<string, object>((Dictionary<string, object>) setupJSON["info"]);

			info["title"] = newTitle;
			setupJSON = new Dictionary<string, object>(setupJSON);
			setupJSON["info"] = info;
		}

		/// <summary>
		/// Returns null when there is no working copy or no info block. It throws if info lacks a
		/// "title".
		/// </summary>
		public string getSetupTitle()
		{
			var title = "";

			if (setupJSON != null)
			{
				if (!setupJSON.ContainsKey("info")) return null;

				var info = (Dictionary<string, object>) setupJSON["info"];
				title = (string) info["title"];

				return title;
			}

			return null;
		}

		/// <summary>
		/// Unlike setNewTitle, this writes into the existing info dictionary, which may also belong
		/// to originalJSON. The value is also kept in buttonTitleTemp as a fallback.
		/// </summary>
		public void setNewButtonTitle(string newTitle)
		{
			buttonTitleTemp = newTitle;

			if (!setupJSON.ContainsKey("info")) createJSONConfiguration();

			var info = (Dictionary<string, object>) setupJSON["info"];

			info["button"] = newTitle;
		}

		/// <summary>
		/// Falls back to buttonTitleTemp when the info block, its "button" key or its value is
		/// missing.
		/// </summary>
		public string getButtonTitle()
		{
			var button = "";

			if (setupJSON != null)
			{
				if (!setupJSON.ContainsKey("info")) return buttonTitleTemp;

				var info = (Dictionary<string, object>) setupJSON["info"];
				if (!info.ContainsKey("button")) return buttonTitleTemp;
				button = (string) info["button"];
				if (button != null) return button;

				return buttonTitleTemp;
			}

			return buttonTitleTemp;
		}

		/// <summary>
		/// Edits the info block in place, like setNewButtonTitle, so a shared originalJSON sees the
		/// new notes too.
		/// </summary>
		public void setNewNotes(string newNotes)
		{
			if (!setupJSON.ContainsKey("info")) createJSONConfiguration();

			var info = (Dictionary<string, object>) setupJSON["info"];

			info["description"] = newNotes;
		}

		/// <summary>
		/// Returns null without an info block. It throws if info lacks "description".
		/// </summary>
		public string getSetupNotes()
		{
			string description;

			if (setupJSON != null)
			{
				if (!setupJSON.ContainsKey("info")) return null;

				var info = (Dictionary<string, object>) setupJSON["info"];
				description = (string) info["description"];

				return description;
			}

			return null;
		}


		/// <summary>
		/// previous is captured before checkOriginal because checkOriginal may replace setupJSON
		/// with a snapshot. Comparing against it detects the change anyway: an empty working copy
		/// serializes to "{}", which differs from any snapshot, so changed becomes true. The
		/// strings are compared rather than the dictionaries because they are always distinct
		/// instances. This method raises no event itself; updateForChange does.
		/// </summary>
		public void updateConfiguration()
		{
			var previous = setupJSON;
			checkOriginal();

			var current = currentPresetConfiguration();
			var serializer = new JavaScriptSerializer();
			if (serializer.Serialize(previous) != serializer.Serialize(current))
			{
				changed = true;

				setupJSON = current;

				if (inDSP) storedDSP = false;
			}
		}

		/// <summary>
		/// Ensures an original exists before comparison, building both copies from the device if
		/// needed.
		/// </summary>
		public void checkOriginal()
		{
			if (!originalJSON.ContainsKey("configuration"))
			{
				createJSONConfiguration();
			}
		}

		/// <summary>
		/// Clears both copies and notifies listeners. It leaves storedDSP true, whereas deleteSetup
		/// sets it false and raises no event.
		/// </summary>
		public void eraseSetup()
		{
			changed = false;
			storedDSP = true;
			loaded = false;

			setupJSON = new Dictionary<string, object>();
			originalJSON = new Dictionary<string, object>();

			eventChange?.Invoke(this);
		}

		/// <summary>
		/// The working copy becomes the same instance as the original, so later in-place edits
		/// affect both.
		/// </summary>
		public void resetSetup()
		{
			changed = false;

			setupJSON = originalJSON;

			eventChange?.Invoke(this);
		}

		/// <summary>
		/// Resets every stored part of the setup, including the button fallback and the DSP flags.
		/// Listeners are not notified.
		/// </summary>
		public void deleteSetup()
		{
			changed = false;
			originalJSON = new Dictionary<string, object>();
			setupJSON = new Dictionary<string, object>();
			tempSetup = new Dictionary<string, object>();
			buttonTitleTemp = "";
			inDSP = false;
			storedDSP = false;
		}

		/// <summary>
		/// Accepts the working copy as the original without checking the loaded flag, unlike
		/// setupOk.
		/// </summary>
		public void setupSaved()
		{
			originalJSON = setupJSON;
			tempSetup = setupJSON;
			changed = false;

			eventChange?.Invoke(this);
		}

		/** Invoqued events **/
		private void DSPDevice_changeEvent(object source, TypeChangeEnum change, Dictionary<String, Object> accessoryData)
		{
			var priority = DispatcherPriority.Normal;

			// Every notification kind listed before the separator triggers a refresh through
			// updateForChange.
			switch (change)
			{
				case TypeChangeEnum.AnalogWeightDidChange:
					updateForChange();
					break;

				case TypeChangeEnum.USBWeightDidChange:
					updateForChange();
					break;

				case TypeChangeEnum.ToslinkWeightDidChange:
					updateForChange();
					break;

				case TypeChangeEnum.AttenuationDidChange:
					updateForChange();
					break;

				case TypeChangeEnum.DefaultConfiguration:
					updateForChange();
					break;

				case TypeChangeEnum.FilterTypeChange:
					updateForChange();
					break;

				case TypeChangeEnum.SlopeChange:
					updateForChange();
					break;

				case TypeChangeEnum.CutoffChange:
					updateForChange();
					break;

				case TypeChangeEnum.FilterBypassChange:
					updateForChange();
					break;

				case TypeChangeEnum.ChannelDidChangeAlias:
					updateForChange();
					break;

				case TypeChangeEnum.ChannelOutputChange:
					updateForChange();
					break;

				case TypeChangeEnum.ChannelOutputLevelChange:
					updateForChange();
					break;

				case TypeChangeEnum.ChannelFreeOutputLevelChange:
					updateForChange();
					break;

				case TypeChangeEnum.xOverCopied:
					updateForChange();
					break;

				case TypeChangeEnum.BandGainChange:
					updateForChange();
					break;

				case TypeChangeEnum.BandBypassChange:
					updateForChange();
					break;

				case TypeChangeEnum.FreeBandGainChange:
					updateForChange();
					break;

				case TypeChangeEnum.PhaseChange:
					updateForChange();
					break;

				case TypeChangeEnum.DelayBypassChange:
					updateForChange();
					break;

				case TypeChangeEnum.DelayChange:
					updateForChange();
					break;

				case TypeChangeEnum.DelayFreeChange:
					updateForChange();
					break;

				case TypeChangeEnum.ChannelConfigurationCopied:
					updateForChange();
					break;

				case TypeChangeEnum.AnalogRoutingChange:
					updateForChange();
					break;

				/*******************************************/
				case TypeChangeEnum.EQChange:
					// This kind and the remaining ones below, plus any unlisted kind, leave the
					// setup untouched.
					break;

				case TypeChangeEnum.ChannelMuteChange: //mute
					break;

				case TypeChangeEnum.SetupChange:
					break;

				case TypeChangeEnum.MuteChannel:
					break;

				case TypeChangeEnum.MuteAllChannel:
					break;

				case TypeChangeEnum.NewChannelSelected:
					break;

				case TypeChangeEnum.NewSetupSelected:
					break;


				case TypeChangeEnum.ChannelUnlinked:
					break;

				case TypeChangeEnum.PresetConfigurationSend:
					break;

				case TypeChangeEnum.SetupDidError:
					break;

				case TypeChangeEnum.DefaultBandSend:
					break;

				case TypeChangeEnum.SetupSavedChange:
					break;

				case TypeChangeEnum.InputChange:
					break;

				case TypeChangeEnum.InputDidChangeEnabled:
					break;

				case TypeChangeEnum.ConnectionEnabled:
					break;

				case TypeChangeEnum.ConnectionDisabled:
					break;

				case TypeChangeEnum.ConfigurationCopiedToSlot:
					break;
			}
		}
	}
}
