/*
 * Runs a fixed chain of request and reply exchanges with a DSP device over a serial port or
 * socket, then turns the collected replies into one nested configuration dictionary. Each reply is
 * parsed from payload bytes starting at index 8 and stored under a string key in dictionaryConf.
 * The handler then removes the current command and queues the next request, so each reply
 * determines the step that follows. The chain reads owner, title, attenuation, the three routing
 * tables, output levels, phase, delay settings, crossovers, EQ bands, band bypass and finally
 * firmware version. The firmware reply triggers GenerateJSONConfiguration and the
 * foundConfiguration event, and any exception inside the handler is reported through
 * errorConfiguration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using DaldeLor.Help;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;

namespace DaldeLor.Logic.Connection.States
{
	public class ConfigurationGrabberState : ConnectionState
	{

		/// <summary>
		/// Holds every parsed reply until the firmware step; GenerateJSONConfiguration casts each
		/// entry back to the exact type stored here, so keys and types must stay matched on both
		/// sides. Most steps use Add, so a second reply for the same key throws ArgumentException,
		/// which the catch reports.
		/// </summary>
		private Dictionary<string,Object> dictionaryConf = new Dictionary<string,Object>();

		private List<byte[]> channelsEQs=new List<byte[]>();

		/// <summary>
		/// Stays null unless an owner reply passes the hex check; null also makes "isPrivate" false
		/// in the generated info.
		/// </summary>
		private string ownerId=null;

		/// <summary>
		/// Set only when the title reply holds at least one byte other than 0x00 and 0xFF;
		/// otherwise it stays null.
		/// </summary>
		private string buttonTitle=null;

		/// <summary>
		/// A value of -1 makes every parameter request use slot 0, and any other value uses slot 1;
		/// the value is also passed unchanged to foundConfiguration.
		/// </summary>
		private int slotNumber;

		/// <summary>
		/// Sent as-is as the slot for the owner and title requests, independent of the -1 mapping
		/// used for slotNumber.
		/// </summary>
		private int slotForTitleAndOwner;


		private bool isFromRemote=false;
		/// <summary>
		/// Checked at the start of every reply; see selfHandleHasByte.
		/// </summary>
		private bool abortGrabber=false;

		/// <summary>
		/// Raised only from the FWVersionCommand reply, with the generated dictionary and
		/// slotNumber.
		/// </summary>
		public event GrabberDidFoundConfiguration foundConfiguration;

		/// <summary>
		/// Receives the message of any exception thrown while a reply is parsed or the
		/// configuration is generated.
		/// </summary>
		public event GrabberDidFinishWithError errorConfiguration;

		public int SlotNumber {
			get {
				return slotNumber;
			}
			set {
				slotNumber = value;
			}
		}

		public int SlotForTitleAndOwner {
			get {
				return slotForTitleAndOwner;
			}
			set {
				slotForTitleAndOwner = value;
			}
		}

		/// <summary>
		/// Write-only; setting it true makes the next reply only drop the current command, so no
		/// further request is queued and foundConfiguration never fires.
		/// </summary>
		public bool AbortGrabber { set { abortGrabber = value; } }
		public bool IsFromRemote {
			get {
				return isFromRemote;
			}
			set {
				isFromRemote = value;
			}
		}

		/// <summary>
		/// Opening a port or socket needs no action here, because all work is driven by incoming
		/// reply bytes.
		/// </summary>
		protected override void SelfHandleSerialPortOpen(SerialPort serialPort)
		{
		}

		protected override void SelfHandleSocketEventOpen(DSPSocket socket)
		{
		}

		/// <summary>
		/// Socket and serial replies share one parser, and the transport that is not in use is
		/// passed as null.
		/// </summary>
		protected override void SelfHandleDataFromSocket(byte[] buffer, int bufferLenght, DSPSocket socket)
		{
			selfHandleHasByte (buffer, bufferLenght, null, socket);
		}

		protected override void SelfHandleDataFromSerialPort(byte[] buffer, int bufferLenght, SerialPort serialPort)
		{
			selfHandleHasByte (buffer, bufferLenght, serialPort, null);
		}

		/// <summary>
		/// Chooses the parser from the type of _subject.Currentcommand, so buffer must be the reply
		/// to that command. Byte 4 gives the length used by variable-size replies. bufferLenght is
		/// not consulted, so a reply shorter than the indices read throws IndexOutOfRangeException,
		/// which ends up in the catch.
		/// </summary>
		void selfHandleHasByte (byte[] buffer, int bufferLenght, SerialPort serialPort, DSPSocket socket)
		{
			Command command = _subject.Currentcommand;

			// The command is removed, but no follow-up is queued, so the chain stops here.
			if (abortGrabber) {
				_subject.removeCurrentCommandFromTail ();
				return;
			}

			try
			{
				switch (command.Type)
				{
					// Eight output-assignment bytes, one per channel, are read first. This step
					// writes through the indexer rather than Add, so a repeated reply overwrites
					// the entry instead of throwing.
					case CommandType.GetChannelConfiguration:

						int[] canalsOutputs = new int[8];

						for (int i = 0; i < 8; i++)
						{
							canalsOutputs[i] = buffer[8 + i];
						}

						dictionaryConf["channelsOutput"] = canalsOutputs;

						Dictionary<string, Object> temp = new Dictionary<string, Object>();
						temp.Add("slot", slotForTitleAndOwner);

						_subject.removeCurrentCommandFromTail();
						_subject.stringOutput ("0%");

						Command generatedCommand = new Command(CommandType.GetPresetOwner, temp);
						_subject.forceCommand(generatedCommand);
						break;

					case CommandType.GetPresetOwner:
						// The owner reply is 32 bytes, and each must be an ASCII digit (0x30-0x39)
						// or a lowercase a-f (0x61-0x66). The first byte outside these ranges
						// stops the scan. For example, an uppercase 'A' (0x41) fails the check and
						// leaves ownerId unchanged.
						byte[] bytesArray = new byte[32];
						bool okId = true;
						for (int i = 0; i < 32; i++)
						{
							if ((buffer[8 + i] >= (byte)0x30 && buffer[8 + i] <= (byte)0x39) || (buffer[8 + i] >= (byte)0x61 && buffer[8 + i] <= (byte)0x66))
							{
								bytesArray[i] = buffer[8 + i];
							}
							else
							{
								okId = false;
								break;
							}
						}

						if (okId)
						{
							// The bytes are all ASCII at this point, so UTF-8 decoding yields a
							// 32-character string with one character per byte.
							string retID = System.Text.Encoding.UTF8.GetString(bytesArray);
							if (!retID.Equals("00000000000000000000000000000000"))
								ownerId = retID;
							Console.WriteLine("ownerId " + ownerId);
						}
						else
							Console.WriteLine("No owner ");
						
					
						// The title request is queued whether or not a valid owner was found.
						_subject.removeCurrentCommandFromTail();

                        Dictionary<string, Object> temp2 = new Dictionary<string, Object>();
                        temp2.Add("slot", slotForTitleAndOwner);
						Command comm = new Command(CommandType.GetSetupTitle, temp2);
						comm.TypeChange = TypeChangeEnum.SlotTitleReaded;
						_subject.forceCommand(comm);

						break;
					case CommandType.GetSetupTitle:
						// Counts how many of the eight title bytes are neither 0x00 nor 0xFF, then
						// copies that many bytes from the start. For example, 0x41 0x42 followed
						// by six 0xFF gives titleLen 2 and the title "AB".
						bool okText = false;
						int titleLen = 0;
						for (int i = 0; i < 8; i++)
						{
							byte tempByte = buffer[8 + i];
							if (tempByte !=(byte)0xff && tempByte != (byte)0x00)
							{
								titleLen++;
								okText = true;
							}
						}

						byte[] titleArray = new byte[titleLen];
						for (int i = 0; i < titleLen; i++)
						{
							titleArray [i] = buffer [8 + i];
						}
						if (okText)
							buttonTitle = System.Text.Encoding.UTF8.GetString (titleArray);

						// From this step on, every request maps slotNumber -1 to slot 0 and any
						// other value to slot 1.
						int slotForPrampeters = slotNumber == -1 ? 0 : 1;

						Dictionary<string, Object>temp3 = new Dictionary<string, Object>();
                        temp3.Add("slot", slotForPrampeters);

						_subject.removeCurrentCommandFromTail();

						Command genCom2 = new Command(CommandType.GetAttenuation, temp3);
						_subject.forceCommand(genCom2);
						break;
					case CommandType.GetAttenuation:

						// Six raw attenuation bytes are stored here; GenerateJSONConfiguration
						// negates them.
						int[] inputAtenuations = new int[6];
						for (int i = 0; i < 6; i++)
						{
							inputAtenuations[i] = buffer[8 + i];
						}
						dictionaryConf.Add("inputAttenuation", inputAtenuations);

						int slotForInputsRouting = slotNumber == -1 ? 0 : 1;
						Dictionary<string, Object>temp4 = new Dictionary<string, Object>();
                        temp4.Add("slot", slotForInputsRouting);

						_subject.removeCurrentCommandFromTail();
						_subject.stringOutput ("5%");

						Command genCom3 = new Command(CommandType.GetAnalogRouting, temp4);
						_subject.forceCommand(genCom3);
						break;


					case CommandType.GetAnalogRouting:

						// The 48 payload bytes become eight rows of six weights, where row k
						// covers buffer[8+6k] to buffer[13+6k].
						ArrayList inputRoutings = new ArrayList();
						for (int i = 0; i < 48; i = i + 6)
						{
							int[] tempRouting = new int[6];
							for (int j = 0; j < 6; j++)
							{
								tempRouting[j] = buffer[8 + i + j];
							}
							inputRoutings.Add(tempRouting);
						}
						dictionaryConf.Add("inputRouting",inputRoutings);

						int slotForUSBRouting = slotNumber == -1 ? 0 : 1;
						Dictionary<string, Object> temp5 = new Dictionary<string, Object>();
                        temp5.Add("slot", slotForUSBRouting);

						_subject.removeCurrentCommandFromTail();

						Command genCom4 = new Command(CommandType.GetUSBRouting, temp5);
						_subject.forceCommand(genCom4);
						break;


					case CommandType.GetUSBRouting:

					
					// The 16 USB routing bytes become eight pairs, where pair k is buffer[8+2k]
					// and buffer[9+2k].
					ArrayList inputUSBRoutings = new ArrayList();
					for (int i = 0; i < 16; i = i + 2)
					{
						int[] tempRouting = new int[2];
						for (int j = 0; j < 2; j++)
						{
							tempRouting[j] = buffer[8 + i + j];
						}
						inputUSBRoutings.Add(tempRouting);
					}
					dictionaryConf.Add("usbInputRouting", inputUSBRoutings);

					int slotForToslinkRouting = slotNumber == -1 ? 0 : 1;
                        Dictionary<string, Object> temp6 = new Dictionary<string, Object>();
                        temp6.Add("slot", slotForToslinkRouting);

						_subject.removeCurrentCommandFromTail();

						Command genCom5 = new Command(CommandType.GetToslinkRouting, temp6);
						_subject.forceCommand(genCom5);
						break;


					case CommandType.GetToslinkRouting:

					// Uses the same eight-pair layout as the USB routing table.
					ArrayList inputToslinkRoutings = new ArrayList();
					for (int i = 0; i < 16; i = i + 2)
					{
						int[] tempRouting = new int[2];
						for (int j = 0; j < 2; j++)
						{
							tempRouting[j] = buffer[8 + i + j];
						}
						inputToslinkRoutings.Add(tempRouting);
					}
					dictionaryConf.Add("toslinkInputRouting", inputToslinkRoutings);

					int slotForOutputLevel = slotNumber == -1 ? 0 : 1;
                        Dictionary<string, Object> temp7 = new Dictionary<string, Object>();
                        temp7.Add("slot", slotForOutputLevel);

						_subject.removeCurrentCommandFromTail();

						Command genCom6 = new Command(CommandType.GetChannelOutputLevel, temp7);
						_subject.forceCommand(genCom6);
						break;


					case CommandType.GetChannelOutputLevel:

						// Eight raw level bytes are stored here, and the generator later negates
						// them.
						int[] outputLevels = new int[8];
						for (int i = 0; i < 8; i++)
						{
							outputLevels[i] = buffer[8 + i];
						}
						dictionaryConf.Add("channelsOutputLevel",outputLevels);

						int slotForFreeOutputLevels = slotNumber == -1 ? 0 : 1;
						Dictionary<string, Object> temp8 = new Dictionary<string, Object>();
                        temp8.Add("slot", slotForFreeOutputLevels);

						_subject.removeCurrentCommandFromTail();

						_subject.stringOutput ("10%");
						Command genCom7 = new Command(CommandType.GetChannelFreeOutputLevel, temp8);
						_subject.forceCommand(genCom7);
						break;

					case CommandType.GetChannelFreeOutputLevel:

						// Uses the same eight-byte layout as the main output levels; these values
						// feed the "free" section of each channel.
						int[] freeOutputLevels = new int[8];
						for (int i = 0; i < 8; i++)
						{
							freeOutputLevels[i] = buffer[8 + i];
						}
						dictionaryConf.Add("channelsFreeOutputLevel",freeOutputLevels);

						int slotForPhasses = slotNumber == -1 ? 0 : 1;
						Dictionary<string, Object> temp9 = new Dictionary<string, Object>();
                        temp9.Add("slot", slotForPhasses);

						_subject.removeCurrentCommandFromTail();

						Command genCom8 = new Command(CommandType.GetChannelPhase, temp9);
						_subject.forceCommand(genCom8);
						break;


					case CommandType.GetChannelPhase:
						
					// Stores one phase byte per channel, passed through unchanged to "phase".
					int[]phasses = new int[8];
					for (int i = 0; i < 8; i++)
					{
						phasses[i] = buffer[8 + i];
					}
					dictionaryConf.Add("channelsPhase",phasses);

					int slotForChannelsStatus = slotNumber == -1 ? 0 : 1;
                        Dictionary<string, Object> temp10 = new Dictionary<string, Object>();
                        temp10.Add("slot", slotForChannelsStatus);

						_subject.removeCurrentCommandFromTail();

						_subject.stringOutput ("20%");
						Command genCom9 = new Command(CommandType.GetChannelDelayBypass, temp10);
						_subject.forceCommand(genCom9);
						break;
					case CommandType.GetChannelDelayBypass:

					// Stores one byte per channel; any non-zero value later becomes "bypassDelay"
					// true.
					int[] bypasses = new int[8];
					for (int i = 0; i < 8; i++)
					{
						bypasses[i] = buffer[8 + i];
					}
					dictionaryConf.Add("channelsDelayBypass",bypasses);
					
					int slotForChannelsDelay = slotNumber == -1 ? 0 : 1;
                        Dictionary<string, Object> temp11 = new Dictionary<string, Object>();
                        temp11.Add("slot", slotForChannelsDelay);

						_subject.removeCurrentCommandFromTail();

						Command genCom10 = new Command(CommandType.GetChannelDelay, temp11);
						_subject.forceCommand(genCom10);
						break;
					

						case CommandType.GetChannelDelay:

					// Reads eight big-endian 16-bit delays, high byte first. For example, bytes
					// 0x01 0x2C give (1 << 8) | 44 = 300.
					int[] delays = new int[8];
					for (int i = 0; i < 16; i = i + 2)
					{
						int delay = (buffer[8 + i] << 8) | (buffer[8 + i + 1]);
						var key = i / 2;
						delays[key] = delay;
					}
					dictionaryConf.Add("channelsDelay",delays);

						_subject.removeCurrentCommandFromTail();

					int slotForChannelsFreeDelay = slotNumber == -1 ? 0 : 1;
						_subject.stringOutput ("30%");
						Dictionary<string, Object> temp12c = new Dictionary<string, Object>();
                        temp12c.Add("slot", slotForChannelsFreeDelay);

						Command genCom10c = new Command(CommandType.GetChannelFreeDelay, temp12c);
						// From here on, requests go through sendCommand instead of forceCommand,
						// and the subject's forceSend flag is set; the FWVersionCommand reply
						// clears the flag again.
						_subject.sendCommand(genCom10c);
					_subject.forceSend = true;
					break;


					case CommandType.GetChannelFreeDelay:
							
					// Decoded like the main delays, with eight big-endian pairs.
					int[] freeDelays = new int[8];
					for (int i = 0; i < 16; i = i + 2)
					{
						int delay = (buffer[8 + i] << 8) | (buffer[8 + i + 1]);
						var key = i / 2;
						freeDelays[key] = delay;
					}
					dictionaryConf.Add("channelsFreeDelay",freeDelays);

						_subject.removeCurrentCommandFromTail();
					
					int slotForXover = slotNumber == -1 ? 0 : 1;

					Dictionary<string, Object> temp13 = new Dictionary<string, Object>();
                    temp13.Add("slot", slotForXover);

						Command genCom11 = new Command(CommandType.GetxOverConfiguration, temp13);
						_subject.sendCommand(genCom11);
					_subject.forceSend = true;
					break;


						case CommandType.GetxOverConfiguration:

						// Byte 4 is the reply length, and each channel takes six bytes: LPF type,
						// slope and cutoff, followed by HPF type, slope and cutoff. With length
						// 51, i runs 0, 6, ..., 42, which gives eight entries keyed "0" to "7".
						// These are the keys the generator looks up.
						int response_lenght = buffer[4];
						_subject.removeCurrentCommandFromTail();

					Dictionary<string,Dictionary<string, int>> xOvers = null;
					// An existing crossover map is reused, so a repeated reply throws on the
					// duplicate channel key in Add.
					if (!dictionaryConf.ContainsKey("xOvers"))
						xOvers = new Dictionary<string,Dictionary<string,int>>();
					else
						xOvers = (Dictionary<string,Dictionary<string,int>>) dictionaryConf["xOvers"];

						for (int i = 0; i < response_lenght - 3; i = i + 6)
						{

							int lpfType = buffer[8 + i];
							int lpfSlope = buffer[8 + i + 1];
							int lpfCutoff = buffer[8 + i + 2];


							int hpfType = buffer[8 + i + 3];
							int hpfSlope = buffer[8 + i + 4];
							int hpfCutoff = buffer[8 + i + 5];

							int key = i / 6;

							{

											Dictionary<string,int> diccChannel = new Dictionary<string,int>();
											diccChannel.Add("lpfType",lpfType);
											diccChannel.Add("lpfSlope",lpfSlope);
											diccChannel.Add("lpfCutoff",lpfCutoff);

											diccChannel.Add("hpfType",hpfType);
											diccChannel.Add("hpfSlope",hpfSlope);
											diccChannel.Add("hpfCutoff",hpfCutoff);
							
							xOvers.Add(key.ToString(), diccChannel);
							}
						}

					dictionaryConf["xOvers"] = xOvers;

						int slotForXoverBypass = slotNumber == -1 ? 0 : 1;

					Dictionary<string, Object> temp14 = new Dictionary<string, Object>();
                    temp14.Add("slot", slotForXoverBypass);

						Command genCom12 = new Command(CommandType.GetxOverBypass, temp14);
						_subject.sendCommand(genCom12);
					break;

					case CommandType.GetxOverBypass:

					// Holds two bypass bytes per channel: the LPF bypass at index 2*i and the HPF
					// bypass at index 2*i+1.
					int[]xOverBypass = new int[16];
					for (int i = 0; i < 16; i++)
					{
						int tempB = buffer[8 + i];
						
						xOverBypass[i] = tempB;
					}
					dictionaryConf.Add("xOverBypass",xOverBypass);

						_subject.removeCurrentCommandFromTail();

					int slotForEQs = slotNumber == -1 ? 0 : 1;
						_subject.stringOutput ("60%");
						// forceSend is set before the batch below is queued.
						_subject.forceSend = true;

					// Queues 24 EQ requests back to back without waiting for replies. Each of the
					// eight channels gets one free-band request (halfBands 0) and two band
					// requests (halfBands 0 and 1). The EQ reply handlers queue nothing, so the
					// band bypass request queued after the loop is what continues the chain.
					for (int i = 0; i < 8; i++)
					{
						Dictionary<string, Object> temp15 = new Dictionary<string, Object>();
						temp15.Add("slot", slotForEQs);
						temp15.Add("channel", i);
                        temp15.Add("halfBands", 0);
                        temp15.Add("notRemove", true);

						Command genCom13 = new Command(CommandType.GetFreeBandConfiguration, temp15);
						_subject.sendCommand(genCom13);

						Dictionary<string, Object> temp16 = new Dictionary<string, Object>();
						temp16.Add("slot", slotForEQs);
						temp16.Add("channel", i);
                        temp16.Add("halfBands", 0);
                        temp16.Add("notRemove", true);

						Command genCom14 = new Command(CommandType.GetBandConfiguration, temp16);
						_subject.sendCommand(genCom14);

							Dictionary<string, Object> temp20 = new Dictionary<string, Object>();
							temp20.Add("slot", slotForEQs);
							temp20.Add("channel", i);
                            temp20.Add("halfBands", 1);
                            temp20.Add("notRemove", true);

							Command genCom19 = new Command(CommandType.GetBandConfiguration, temp20);
							_subject.sendCommand(genCom19);
					}

					Dictionary<string, Object> temp17 = new Dictionary<string, Object>();
					temp17.Add("slot", slotForEQs);

					Command genCom16 = new Command(CommandType.GetBandBypass, temp17);
					_subject.sendCommand(genCom16);

					break;

					// Keep-alive replies are only cleared from the queue, and the chain is
					// unaffected.
					case CommandType.KeepAliveCommand:
						_subject.removeCurrentCommandFromTail();

						break;

					// This is the final step. The firmware payload is not read; the reply only
					// triggers building and publishing the configuration.
					case CommandType.FWVersionCommand:
						_subject.stringOutput("100%");
						
						_subject.forceSend = false;

						_subject.removeCurrentCommandFromTail();

						// This call runs inside the try, so a missing key or a bad cast during
						// generation is reported through errorConfiguration instead of
						// foundConfiguration.
						var dictFile=GenerateJSONConfiguration();

						if (foundConfiguration != null) foundConfiguration(dictFile, slotNumber);
						
					break;


						case CommandType.GetBandBypass:

						// Stores one byte per channel; any non-zero value later becomes
						// "bypassEQs" true.
						int[]EQbypass = new int[8];
					for (int i = 0; i < 8; i++)
					{
						int tempB = buffer[8 + i];
						
						EQbypass[i] = tempB;
					}
						
						
					dictionaryConf.Add("channelsBandBypass",EQbypass);

					int slotForFW = slotNumber == -1 ? 0 : 1;
					Dictionary<string, Object> temp18 = new Dictionary<string, Object>();
                    temp18.Add("slot", slotForFW);

						_subject.removeCurrentCommandFromTail();

					// The firmware request is queued last, so its reply marks the end of the whole
					// chain.
					Command genCom17 = new Command(CommandType.FWVersionCommand, null);
						_subject.sendCommand(genCom17);
					
					break;



					case CommandType.GetBandConfiguration:

						// Byte 8 is the channel, and byte 9 selects the half: 0 starts band
						// numbering at 0, and any other value starts it at 15. Triples of q, delta
						// and gain begin at index 10. With length 50, i runs 0 to 42 in steps of
						// 3, which gives 15 bands.
						int response_lenght_bands = buffer[4];

						_subject.removeCurrentCommandFromTail();

						int channelBand = buffer[8];
						int bandInicial = (buffer[9] == 0) ? 0 : 15;

						Dictionary<string, List<Dictionary<string, int>>> eqs = null;
						if (!dictionaryConf.ContainsKey("EQs"))
						{
							eqs = new Dictionary<string, List<Dictionary<string, int>>>();
						}
						else
						{
							eqs = (Dictionary<string, List<Dictionary<string, int>>>)dictionaryConf["EQs"];
						}


						List<Dictionary<string, int>> bandsPerChannel = null;

							// Both halves of a channel are appended to the same list, in arrival
							// order, so the bandIndex values rather than list positions identify
							// bands.
							if (!eqs.ContainsKey(channelBand.ToString()))
							{
							bandsPerChannel = new List<Dictionary<string, int>>();
							}
							else
							{
							bandsPerChannel = (List<Dictionary<string, int>>)eqs[channelBand.ToString()];
							}


							for (int i = 0; i < response_lenght_bands - 5; i = i + 3)
							{
								int tempQ = buffer[10 + i];
								int tempDelta = buffer[10 + i + 1];
								int tempGain = buffer[10 + i + 2];

								Dictionary<string, int> bandValues = new Dictionary<string, int>();
								bandValues.Add("bandIndex", bandInicial);
								bandValues.Add("q", tempQ);
								bandValues.Add("delta", tempDelta);
								bandValues.Add("gain", tempGain);

								bandsPerChannel.Add(bandValues);

								bandInicial++;

							}

				eqs[channelBand.ToString()] = bandsPerChannel;
					dictionaryConf["EQs"] = eqs;

					break;

					case CommandType.GetFreeBandConfiguration:

					// Uses the same layout and half rule as GetBandConfiguration, stored under
					// "FreeEQs"; only half 0 is requested for the free bands.
					int response_lenght_freeBands = buffer[4];

						_subject.removeCurrentCommandFromTail();


					int channelFreeBand = buffer[8];
					int bandInicialFree = (buffer[9] == 0) ? 0 : 15;

						Dictionary<string, List<Dictionary<string, int>>> freeEQs = null;
						if (!dictionaryConf.ContainsKey("FreeEQs"))
						{
							freeEQs = new Dictionary<string, List<Dictionary<string, int>>>();
						}
						else
						{
							freeEQs = (Dictionary<string, List<Dictionary<string, int>>>)dictionaryConf["FreeEQs"];
						}


						List<Dictionary<string, int>> bandsFreePerChannel = null;
						
							if (!freeEQs.ContainsKey(channelFreeBand.ToString()))
							{
								bandsFreePerChannel = new List<Dictionary<string, int>>();
							}
							else
							{
								bandsFreePerChannel = (List<Dictionary<string, int>>)freeEQs[channelFreeBand.ToString()];
							}


							for (int i = 0; i < response_lenght_freeBands - 5; i = i + 3)
							{
								int tempQ = buffer[10 + i];
								int tempDelta = buffer[10 + i + 1];
								int tempGain = buffer[10 + i + 2];

								Dictionary<string, int> bandValues = new Dictionary<string, int>();
								bandValues.Add("bandIndex", bandInicialFree);
								bandValues.Add("q", tempQ);
								bandValues.Add("delta", tempDelta);
								bandValues.Add("gain", tempGain);

								bandsFreePerChannel.Add(bandValues);

								bandInicialFree++;

							}

						freeEQs[channelFreeBand.ToString()] = bandsFreePerChannel;
						dictionaryConf["FreeEQs"] = freeEQs;

							break;

				}
			}
				catch(Exception ex)
			{
				// After logging, the error event is raised. A failure before the follow-up request
				// is queued leaves the chain stopped.
				Console.WriteLine (ex.ToString());
				if (errorConfiguration != null) errorConfiguration(ex.Message);
			}
		}

		ArrayList tempGetFakeWeights()
		{
			ArrayList f = new ArrayList();
			f.Add(50);
			f.Add(50);
			f.Add(0);
			f.Add(0);
			f.Add(0);
			f.Add(0);

			return f;
		}

		/// <summary>
		/// Keeps a routing row summing to at most 100. While the sum is above 100, the excess is
		/// taken from the largest weight, with a floor of 0, and the check runs again. For example,
		/// [70, 50, 0, 0, 0, 0] sums to 120, so 20 comes off 70, giving [50, 50, 0, 0, 0, 0]. The
		/// array is changed in place, so the row stored in dictionaryConf changes as well.
		/// </summary>
		int[] validateWeight(int[] weights)
		{
			var sum = Helper.summIntInArray(weights);
			if(sum<=100)
			{
				return weights;
			}
			else
			{
				var diff = sum - 100;

				var index = Helper.getIndexOfMaxValue(weights);
				var max = weights[index];

				var newMax = max - diff;

				newMax = (newMax >= 0) ? newMax : 0;

				weights[index] = newMax;
				return validateWeight(weights);

			}
		}

		/// <summary>
		/// Reads every key that the reply chain stores and throws KeyNotFoundException if any step
		/// is missing. The result has an "info" part (button title, owner, privacy) and a
		/// "configuration" part (inputs, three routing tables and eight channels).
		/// </summary>
		Dictionary<String, Object> GenerateJSONConfiguration()
		{
			
			Dictionary<string,Object> retVal=new Dictionary<string,Object>();

			Dictionary<string,Object> presetDescription=new Dictionary<string,Object>();
			presetDescription.Add ("id", -1);
			presetDescription.Add ("username",-1);

			Dictionary<string,Object> infoConfiguration=new Dictionary<string,Object>();
			infoConfiguration.Add("title",null);
			infoConfiguration.Add("button",buttonTitle);
			infoConfiguration.Add("description",null);
			infoConfiguration.Add("ownerId",ownerId);
			// "isPrivate" is true exactly when an owner id was parsed.
			infoConfiguration.Add ("isPrivate", (ownerId!=null));

			Dictionary<string,Object> ampConfiguration=new Dictionary<string,Object>();
			ArrayList inputs = new ArrayList ();

			var inputAttenuation=(int[]) dictionaryConf ["inputAttenuation"];
			for(var i=0;i<inputAttenuation.Count();i++)
			{
				// The device byte is stored as a positive step and exposed negated, so a byte of
				// 12 becomes -12.
				var value = inputAttenuation [i] * -1;
				Dictionary<string,Object> temp=new Dictionary<string,Object>();
				temp.Add ("id", i);
				temp.Add ("value", value);
				inputs.Add(temp);
			}

			ampConfiguration.Add ("inputs", inputs);

			var inputRouting =(ArrayList) dictionaryConf ["inputRouting"];

			ArrayList finalInputRouting=new ArrayList();

			for (int i = 0; i < inputRouting.Count; i++)
						{
							var weights = (int[]) inputRouting [i];

							// Each analog row is capped to 100 before copying; the USB and Toslink
							// loops below apply the same rule.
							weights = validateWeight (weights);

							var innerInputRouting=new ArrayList();

							for (int j = 0; j < weights.Length; j++) {
								innerInputRouting.Add (weights[j]);
							}

							finalInputRouting.Add (innerInputRouting);
						}

			ampConfiguration.Add ("routing", finalInputRouting);

			var inputUSBRouting =(ArrayList) dictionaryConf ["usbInputRouting"];

			ArrayList finalInputUSBRouting=new ArrayList();

			for (int i = 0; i < inputUSBRouting.Count; i++)
						{
				var weights = (int[]) inputUSBRouting [i];

				weights = validateWeight (weights);

							var innerInputRouting=new ArrayList();

							for (int j = 0; j < weights.Length; j++) {
								innerInputRouting.Add (weights[j]);
							}

							finalInputUSBRouting.Add (innerInputRouting);
						}

			ampConfiguration.Add ("usbRouting", finalInputUSBRouting);

			var inputToslinkRouting =(ArrayList) dictionaryConf ["toslinkInputRouting"];

			ArrayList finalInputToslinkRouting=new ArrayList();

			for (int i = 0; i < inputToslinkRouting.Count; i++)
						{
				var weights = (int[]) inputToslinkRouting [i];

				weights = validateWeight (weights);

							var innerInputRouting=new ArrayList();

							for (int j = 0; j < weights.Length; j++) {
								innerInputRouting.Add (weights[j]);
							}

							finalInputToslinkRouting.Add (innerInputRouting);
						}

			ampConfiguration.Add ("toslinkRouting", finalInputToslinkRouting);

			ArrayList canals=new ArrayList();

						// Builds eight channel entries by indexing each per-channel array at i,
						// which requires all arrays to hold at least eight values.
						for (var i = 0; i < 8; i++)
						{
							int ouput = ((int[])dictionaryConf["channelsOutput"])[i];

							// The level is negated in the same way as the input attenuation.
							var outlevel = -1 * ((int[])dictionaryConf["channelsOutputLevel"])[i];
							int delay = ((int[])dictionaryConf["channelsDelay"])[i];
							int phase = ((int[])dictionaryConf["channelsPhase"])[i];
							int bandBypass = ((int[])dictionaryConf["channelsBandBypass"])[i];
							int delayBypass = ((int[])dictionaryConf["channelsDelayBypass"])[i];
				
							Dictionary<string,Object> tempC=new Dictionary<string,Object>();
							tempC.Add("id",i);
							tempC.Add("ouput", ouput);
							tempC.Add("outlevel", outlevel);
							tempC.Add("delay", delay);
							tempC.Add("phase", phase);
							tempC.Add("bypassEQs", (bandBypass!=0));
							tempC.Add("bypassDelay", (delayBypass!=0));
							tempC.Add ("alias", null);


							Dictionary<string, Dictionary<string, int>> xOvers = (Dictionary<string, Dictionary<string, int>>)dictionaryConf["xOvers"];
				Dictionary<string, int> xOver = (Dictionary<string, int>)xOvers[i.ToString()];

							var xOverBypass = (int[])dictionaryConf["xOverBypass"];

							Dictionary<string, Object> lPF = new Dictionary<string, Object>();

				// A type of 0 becomes 1. A cutoff step n other than 0 is looked up as
				// FcForStep(n-1), while step 0 uses the fixed value 20480.
				if (xOver["lpfType"] != 0)
								lPF.Add("type", xOver["lpfType"]);
							else
								lPF.Add("type", 1);

				if (xOver["lpfCutoff"] != 0)
					lPF.Add("cutoff", DaldeLor.Logic.Filters.Filter.FcForStep(xOver["lpfCutoff"] - 1));
							else
					lPF.Add("cutoff",20480);

				// The slope byte is multiplied by 6, so a byte of 4 becomes 24.
				lPF.Add("slope", xOver["lpfSlope"]*6);

							var bypassLPF = xOverBypass[(i * 2)];
							lPF.Add("bypass", bypassLPF);

							tempC.Add("lpf", lPF);

							Dictionary<string, Object> hPF = new Dictionary<string, Object>();

				if (xOver["hpfType"] != 0)
					hPF.Add("type", xOver["hpfType"]);
							else
					hPF.Add("type", 1);

				// This mirrors the LPF rules, except that a cutoff step of 0 uses the fixed value
				// 212.
				if (xOver["hpfCutoff"] != 0)
						hPF.Add("cutoff", DaldeLor.Logic.Filters.Filter.FcForStep(xOver["hpfCutoff"] - 1));
					else
						hPF.Add("cutoff", 212);

				hPF.Add("slope", xOver["hpfSlope"]*6);

							// The HPF bypass is the odd entry of the channel's pair in
							// xOverBypass.
							var bypassHPF = xOverBypass[(i * 2) + 1];
							hPF.Add("bypass", bypassHPF);

							tempC.Add("hpf", hPF);



							ArrayList eqs = new ArrayList();

					var eq = (Dictionary<string, List<Dictionary<string, int>>>)dictionaryConf["EQs"];

				// Throws if no band reply arrived for this channel, because the key is the channel
				// number as text.
				var eqD = (List<Dictionary<string, int>>)eq[i.ToString()];

				foreach (var band in eqD)
							{
					int bandI = band["bandIndex"];
					int q = band["q"];
					int delta = band["delta"];
					int gain = band["gain"];

					Dictionary<string, Object> tempEQ = new Dictionary<string, Object>();
					tempEQ.Add("id", bandI);
					tempEQ.Add("gain", ParametricEq.GainForStep (gain));
					tempEQ.Add("delta", ParametricEq.DeltaForStep (delta));

					// A q step n other than 0 maps to QForStep(n-1), while step 0 gives 4.5. Both
					// results are converted to decimal.
					if (q != 0)
						tempEQ.Add("q", Convert.ToDecimal(ParametricEq.QForStep (q-1)));
					else
						tempEQ.Add("q", Convert.ToDecimal(4.5));


					eqs.Add(tempEQ);
								
							}

							tempC.Add("eqs", eqs);


				// The free section combines the free output level (negated), the free delay and
				// the free EQ bands, all built with the same conversions as the main ones.
				var outlevelFree = -1 * ((int[])dictionaryConf["channelsFreeOutputLevel"])[i];
				var delayFree = ((int[])dictionaryConf["channelsFreeDelay"])[i];

				Dictionary<string, Object> free=new Dictionary<string,Object>();

				free.Add("outlevel",outlevelFree);
				free.Add("delay", delayFree);

							ArrayList eqsFree = new ArrayList();

					var freeEq = (Dictionary<string, List<Dictionary<string, int>>>)dictionaryConf["FreeEQs"];

					var freeEqD = (List<Dictionary<string, int>>)freeEq[i.ToString()];

					foreach (var band in freeEqD)
							{
					int bandI = band["bandIndex"];
					int q = band["q"];
					int delta = band["delta"];
					int gain = band["gain"];

					Dictionary<string, Object> tempEQFree = new Dictionary<string, Object>();
					tempEQFree.Add("id", bandI);
					tempEQFree.Add("gain", ParametricEq.GainForStep(gain));
					tempEQFree.Add("delta", ParametricEq.DeltaForStep(delta));

					// Applies the same q rule as the main EQ bands: step 0 gives 4.5.
					if (q != 0)
						tempEQFree.Add("q", Convert.ToDecimal(ParametricEq.QForStep(q-1)));
					else
						tempEQFree.Add("q", Convert.ToDecimal(4.5));

					eqsFree.Add(tempEQFree);
							}

						free.Add("eqs", eqsFree);

							tempC.Add ("free",free);

				canals.Add (tempC);
						}

					ampConfiguration.Add ("channels", canals);

			retVal.Add("info",infoConfiguration);

			retVal.Add ("configuration",ampConfiguration);
			return retVal;
		}

	}
}
