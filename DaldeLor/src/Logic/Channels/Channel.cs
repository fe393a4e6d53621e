/*
 * Models one output channel: level, delay, phase, mute and status flags, a parametric EQ bank, and
 * a second "free" EQ bank with its own level and delay, plus low-pass and high-pass crossover
 * filters. The transfer-function methods sample these responses on a grid of eight frequencies per
 * band and return dB values as BodePairValues. getTransferFunction adds the EQ, the crossover and
 * half the output level. Channels can also be joined into a doubly linked chain through
 * previousChannel and nextChannel, which addChannelToLink, removeFromLink and isChannelLinked
 * maintain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DaldeLor.Logic.Filters;
using DaldeLor.Logic.Filters.EQs;
using DaldeLor.Logic.Filters.xOver;
using DaldeLor.Help;

namespace DaldeLor.Logic.Channels
{
    public class Channel
    {
        private bool mute = false;
        private int outputLevel;
        private int phase;
        private int delay;
        private int freeOutputLevel;
        private int freeDelay;
        private bool delayBypass = false;
        private bool eqsBypass = false;
        private string alias;
        private ChannelBridgedEnum bridged = ChannelBridgedEnum.None;
        private bool overcurrent = false;
        private bool clipping = false;
        private ChannelLoadEnum load = ChannelLoadEnum.Load2Ohm;
        private DelayGroupEnum delayGroup = DelayGroupEnum.None;
        private SpeakerStatusEnum speakerStatus = SpeakerStatusEnum.OK;
        private Filter lowPassFilter;
        private Filter highPassFilter;
        private OutputChannelEnum outChannelType;
        private int channelTag = 0;
        private List<ParametricEq> bands;
        private List<ParametricEq> freeBands;
        /// <summary>
        /// Neighbours in the chain of linked channels; both are null when the channel stands alone.
        /// Every walk over the chain stops only at a null end, so the links must not form a cycle.
        /// </summary>
        private Channel nextChannel = null;
        private Channel previousChannel = null;
        private Channel currentChannel;
        private List<Channel> channels;

        /// <summary>
        /// bandsList must be non-empty because its size defines the sampling grid of every transfer
        /// function; a null bandsList throws NullReferenceException on Count before the check.
        /// freeBandsList may be empty. The lists and filters are kept by reference, so later
        /// changes made through them show up here.
        /// </summary>
        public Channel(OutputChannelEnum outChannelT, List<ParametricEq> bandsList, List<ParametricEq> freeBandsList, Filter lPFilter, Filter hPFilter, int tag)
        {
            if (bandsList.Count == 0 || lPFilter == null || hPFilter == null || freeBandsList == null)
            {
                throw new ArgumentException();
            }
            outChannelType = outChannelT;
            bands = bandsList;
            lowPassFilter = lPFilter;
            highPassFilter = hPFilter;
            channelTag = tag;
            freeBands = freeBandsList;
        }

        public int OutputLevel { get => outputLevel; set => outputLevel = value; }
        public int FreeOutputLevel { get => freeOutputLevel; set => freeOutputLevel = value; }
        public int Phase { get => phase; set => phase = value; }
        public int Delay { get => delay; set => delay = value; }
        public int FreeDelay { get => freeDelay; set => freeDelay = value; }
        public bool Mute { get => mute; set => mute = value; }
        public bool BypassDelay { get => delayBypass; set => delayBypass = value; }
        public bool BypassEQs { get => eqsBypass; set => eqsBypass = value; }
        public ChannelBridgedEnum BridgedChannel { get => bridged; set => bridged = value; }
        public SpeakerStatusEnum SpeakerStatus { get => speakerStatus; set => speakerStatus = value; }
        public bool Overcurrent { get => overcurrent; set => overcurrent = value; }
        public bool IsClipping { get => clipping; set => clipping = value; }
        public ChannelLoadEnum Load { get => load; set => load = value; }
        public string Alias { get => alias; set => alias = value; }
        /// <summary>
        /// The alias wins when set; otherwise the result is the localized word plus the one-based
        /// tag, so tag 0 gives "Channel 1".
        /// </summary>
        public string ChannelName
        {
            get
            {
                if (alias != null)
                    return alias;
                else
                    return LocalizerStrings.LocalizeString("Channel", "Channel") + " " + (this.ChannelTag + 1);

            }
        }
        public int ChannelTag { get => channelTag; set => channelTag = value; }
        public List<ParametricEq> Bands { get => bands; }
        public List<ParametricEq> FreeBands { get => freeBands; }
        public Filter HighPassFilter { get => highPassFilter; }
        public Filter LowPassFilter { get => lowPassFilter; }
        public OutputChannelEnum OutputChannelType { get => outChannelType; set => outChannelType = value; }
        public Channel PreviousChannel => previousChannel;
        public Channel NextChannel => nextChannel;
        public DelayGroupEnum ChannelGroup { get => delayGroup; set => delayGroup = value; }

        /// <summary>
        /// Appends addChannel after the tail of this chain, and does nothing if it is this channel
        /// or already in the chain. If addChannel sits inside another chain, the part before it is
        /// moved ahead of this chain's head: with p1-p2-a-a2 and h-t, the result is p1-p2-h-t-a-a2.
        /// </summary>
        public void addChannelToLink(Channel addChannel)
        {
            if (addChannel != this && !isChannelLinked(addChannel))
            {
                Channel tail = this.getTail();
                Channel head = this.getHead();

                tail.nextChannel = addChannel;

                if (addChannel.previousChannel != null)
                {
                    //La coda della catena gia presente diventa la testa
                    head.previousChannel = addChannel.previousChannel;
                    addChannel.previousChannel.nextChannel = head;
                }

                addChannel.previousChannel = tail;
            }
        }
        /// <summary>
        /// Unlinks this channel and joins its neighbours to each other, so a-b-c becomes a-c with b
        /// alone; a channel that is already alone is left as it is.
        /// </summary>
        public void removeFromLink()
        {
            if (this.nextChannel != null || this.previousChannel != null)
            {
                if (this.previousChannel != null)
                {
                    this.previousChannel.nextChannel = this.nextChannel;
                }

                if (this.nextChannel != null)
                {
                    this.nextChannel.previousChannel = this.previousChannel;
                }

                this.previousChannel = null;
                this.nextChannel = null;
            }
        }
        /// <summary>
        /// True when the channel is this one or can be reached forwards or backwards. Both walks
        /// continue to the ends even after a match and log each hit; a null argument gives false.
        /// </summary>
        public bool isChannelLinked(Channel channel)
        {
            bool channelIsLinked = false;

            if (channel == this)
                channelIsLinked = true;


            Channel chain = nextChannel;

            while (chain != null)
            {
                if (chain == channel)
                {
                    Console.WriteLine("trovato canale " + channel.ToString());
                    channelIsLinked = true;
                }

                chain = chain.nextChannel;
            }

            chain = previousChannel;

            while (chain != null)
            {
                if (chain == channel)
                {
                    Console.WriteLine("trovato canale " + channel.ToString());
                    channelIsLinked = true;
                }

                chain = chain.previousChannel;
            }

            return channelIsLinked;
        }
        /// <summary>
        /// Any type other than Mono or Stereo yields an empty string.
        /// </summary>
        public string toStringOutputChannelType()
        {
            string s = "";
            if (outChannelType == OutputChannelEnum.Mono)
            {
                s = "MONO";
            }
            else if (outChannelType == OutputChannelEnum.Stereo)
            {
                s = "STEREO";
            }

            return s;
        }
        /// <summary>
        /// Matches on centre frequency only and returns the first free band with the same Fo, or
        /// null if none matches.
        /// </summary>
        public ParametricEq getEquivalentFreeEq(ParametricEq eq)
        {
            ParametricEq equivalent = null;
            foreach (ParametricEq parametricEq in freeBands)
            {
                if (parametricEq.Fo == eq.Fo)
                {
                    equivalent = parametricEq;
                    break;
                }
            }
            return equivalent;
        }
        public List<BodePairValues> getEQsTransferFunction(bool bypassActive)
        {
            // Each band contributes eight sample frequencies, from 94% to 115% of its Fo in 3%
            // steps: Fo 1000 gives 940, 970, 1000, 1030, 1060, 1090, 1120 and 1150. The grid
            // follows band order and is not sorted. Every transfer-function method rebuilds the
            // same grid, so their outputs line up point for point.
            int[] xCoordinates = new int[8 * this.bands.Count];

            for (int i = 0; i < bands.Count; i++)
            {

                ParametricEq parametricEq = bands.ElementAt(i);

                int fo = parametricEq.Fo;
                int k = i * 8;
                for (int f = -6; f <= 15; f += 3)
                {
                    double z = (100 + f) / 100.0;
                    int x = (int)(Math.Round(fo * z));
                    xCoordinates[k] = x;
                    k++;
                }
            }

            double[] yPBandsValues = new double[xCoordinates.Count()];

            foreach (ParametricEq parametricEq in bands)
            {
                // With bypassActive the channel's EQ bypass flag is passed on; otherwise false is
                // always passed. Each band's linear magnitude is turned into dB and added, which
                // equals multiplying the magnitudes. A magnitude of 0 gives negative infinity, and
                // yP must be no longer than the grid.
                double[] yP = parametricEq.getTransferFunction(xCoordinates, bypassActive ? eqsBypass : false);

                for (int i = 0; i < yP.Count(); i++)
                {
                    yPBandsValues[i] += (20 * Math.Log10(yP[i]));
                }
            }


            List<BodePairValues> bodePairList = new List<BodePairValues>();
            for (int i = 0; i < xCoordinates.Count(); i++)
            {
                BodePairValues bodePair = new BodePairValues(xCoordinates[i], yPBandsValues[i]);
                bodePairList.Add(bodePair);

            }
            return bodePairList;

        }
        public List<BodePairValues> getFreeEQsTransferFunction()
        {
            // The grid comes from the main bands, not the free ones, so both banks are plotted on
            // the same frequencies even when their Fo values differ.
            int[] xCoordinates = new int[8 * this.bands.Count];

            for (int i = 0; i < bands.Count; i++)
            {

                ParametricEq parametricEq = bands.ElementAt(i);

                int fo = parametricEq.Fo;
                int k = i * 8;
                for (int f = -6; f <= 15; f += 3)
                {
                    double z = (100 + f) / 100.0;
                    int x = (int)(Math.Round(fo * z));
                    xCoordinates[k] = x;
                    k++;
                }
            }

            double[] yPBandsValues = new double[xCoordinates.Count()];

            foreach (ParametricEq parametricEq in freeBands)
            {
                // false is always passed as the bypass argument for the free bands.
                double[] yP = parametricEq.getTransferFunction(xCoordinates, false);

                for (int i = 0; i < yP.Count(); i++)
                {
                    yPBandsValues[i] += (20 * Math.Log10(yP[i]));
                }
            }


            List<BodePairValues> bodePairList = new List<BodePairValues>();
            for (int i = 0; i < xCoordinates.Count(); i++)
            {
                BodePairValues bodePair = new BodePairValues(xCoordinates[i], yPBandsValues[i]);
                bodePairList.Add(bodePair);

            }
            return bodePairList;
        }

        public List<BodePairValues> getXOversTransferFunction()
        {


            int[] xCoordinates = new int[8 * this.bands.Count];

            for (int i = 0; i < bands.Count; i++)
            {

                ParametricEq parametricEq = bands.ElementAt(i);

                int fo = parametricEq.Fo;
                int k = i * 8;
                for (int f = -6; f <= 15; f += 3)
                {
                    double z = (100 + f) / 100.0;
                    int x = (int)(Math.Round(fo * z));
                    xCoordinates[k] = x;
                    k++;
                }
            }

            // Each filter's current type computes the response for that filter. The low-pass and
            // high-pass dB values are added per point, which equals multiplying the two
            // magnitudes.
            FilterType lowPassType = lowPassFilter.CurrentType;
            FilterType highPassType = highPassFilter.CurrentType;

            double[] yLPFs = lowPassType.getTransferFunction(lowPassFilter, xCoordinates);
            double[] yHPFs = highPassType.getTransferFunction(highPassFilter, xCoordinates);

            List<BodePairValues> bodePairList = new List<BodePairValues>();
            for (int i = 0; i < xCoordinates.Count(); i++)
            {
                double lpf = (20 * Math.Log10(yLPFs[i]));
                double hpf = (20 * Math.Log10(yHPFs[i]));

                double filterValue = (lpf + hpf);
                BodePairValues bodePair = new BodePairValues(xCoordinates[i], filterValue);
                bodePairList.Add(bodePair);
            }

            return bodePairList;
        }

        public List<BodePairValues> getTransferFunction()
        {

            // Passing true lets the BypassEQs flag reach each band. Both lists share the grid
            // rebuilt below, so index i refers to the same frequency in all three.
            List<BodePairValues> bodePairListEq = getEQsTransferFunction(true);
            List<BodePairValues> bodePairListXOver = getXOversTransferFunction();

            int[] xCoordinates = new int[8 * this.bands.Count];

            for (int i = 0; i < bands.Count; i++)
            {

                ParametricEq parametricEq = bands.ElementAt(i);

                int fo = parametricEq.Fo;
                int k = i * 8;
                for (int f = -6; f <= 15; f += 3)
                {
                    double z = (100 + f) / 100.0;
                    int x = (int)(Math.Round(fo * z));
                    xCoordinates[k] = x;
                    k++;
                }
            }


            // The level is halved before being added in dB, so an OutputLevel of -6 shifts the
            // whole curve by -3.
            double outLevel = outputLevel / 2.0;

            List<BodePairValues> bodePairList = new List<BodePairValues>();
            for (int i = 0; i < xCoordinates.Count(); i++)
            {
                double filterValue = bodePairListEq.ElementAt(i).YValue + bodePairListXOver.ElementAt(i).YValue + outLevel;
                BodePairValues bodePair = new BodePairValues(xCoordinates[i], filterValue);
                bodePairList.Add(bodePair);
            }

            return bodePairList;
        }

        public List<BodePairValues> getFreeTransferFunction()
        {

            // Only the free EQ bank and FreeOutputLevel are combined here; the crossover filters
            // and the EQ bypass flag play no part.
            List<BodePairValues> bodePairListFreeEq = getFreeEQsTransferFunction();

            int[] xCoordinates = new int[8 * this.bands.Count];

            for (int i = 0; i < bands.Count; i++)
            {

                ParametricEq parametricEq = bands.ElementAt(i);

                int fo = parametricEq.Fo;
                int k = i * 8;
                for (int f = -6; f <= 15; f += 3)
                {
                    double z = (100 + f) / 100.0;
                    int x = (int)(Math.Round(fo * z));
                    xCoordinates[k] = x;
                    k++;
                }
            }


            double outLevel = FreeOutputLevel / 2.0;

            List<BodePairValues> bodePairList = new List<BodePairValues>();
            for (int i = 0; i < xCoordinates.Count(); i++)
            {
                double filterValue = bodePairListFreeEq.ElementAt(i).YValue + outLevel;
                BodePairValues bodePair = new BodePairValues(xCoordinates[i], filterValue);
                bodePairList.Add(bodePair);
            }

            return bodePairList;
        }

        /// <summary>
        /// Follows previous links to the first channel of the chain; a lone channel returns itself.
        /// </summary>
        private Channel getHead()
        {
            Channel current = this;
            Channel head = current;

            while (current.previousChannel != null)
            {
                head = current.previousChannel;
                current = current.previousChannel;
            }

            return head;
        }
        /// <summary>
        /// Follows next links to the last channel of the chain; a lone channel returns itself.
        /// </summary>
        private Channel getTail()
        {
            Channel current = this;
            Channel tail = current;

            while (current.nextChannel != null)
            {
                tail = current.nextChannel;
                current = current.nextChannel;
            }

            return tail;
        }

    }
    


}
