/*
 * Models the device's audio sources. Input pairs a source channel with an enabled flag and the
 * routing byte sent to the device. Its constructor picks a starting routing from the channel: USB
 * gets iPod, Toslink gets Toslink, and any other channel gets Hi_Low_Sum_6. USBInput and
 * ToslinkInput add only an untyped ArrayList of weights.
 */
using System.Collections;

namespace DaldeLor.Logic.Inputs
{
    // Order of DSPDevice.InputsList: analog, USB, Toslink.
    public enum InputChannelEnum
    {
        Analog = 0,
        USB = 1,
        Toslink = 2
    }

    // Byte of Get/SetSelectedInput (data[8]); the code fixes no number, so the numbers follow
    // declaration order.
    public enum InputRoutingEnum
    {
        /// <summary>
        /// No numbers are written, so Hi_Low_Sum_6 is 0 and Toslink is 14; inserting a member
        /// shifts every later byte.
        /// </summary>
        Hi_Low_Sum_6,
        Hi_Low_Sum_4,
        Hi_Low_Front_Rear,
        Hi_Low_Stereo,
        Hi_Low_8_Indipendent,
        Hi_Low_Sum_8,
        RCA_F_R_Sub_Center,
        RCA_Front_Rear,
        RCA_Stereo,
        RCA_3_Ways,
        Aux_Stereo,
        Aux_Nav,
        Aux_Phone,
        iPod,
        Toslink
    }

    public class Input
    {
        private InputChannelEnum inputChannel;
        /// <summary>
        /// Each source starts enabled; nothing in this class turns it off.
        /// </summary>
        private bool enabled = true;
        private InputRoutingEnum inputRouting;

        public Input(InputChannelEnum type)
        {
            inputChannel = type;
            // The routing a source is selected with until the device reports another one.
            if (type == InputChannelEnum.USB)
                inputRouting = InputRoutingEnum.iPod;
            else if (type == InputChannelEnum.Toslink)
                inputRouting = InputRoutingEnum.Toslink;
            else
                inputRouting = InputRoutingEnum.Hi_Low_Sum_6;
        }

        public InputChannelEnum InputChannel
        {
            get { return inputChannel; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public InputRoutingEnum InputRouting
        {
            get { return inputRouting; }
            set { inputRouting = value; }
        }

        /// <summary>
        /// Gives only the channel's enum name, such as "USB", never the routing.
        /// </summary>
        public override string ToString()
        {
            return inputChannel.ToString();
        }
    }

    public class USBInput : Input
    {
        /// <summary>
        /// Stays null until a caller assigns it; neither constructor fills it.
        /// </summary>
        private ArrayList routingWeights;

        public USBInput(InputChannelEnum type)
            : base(type)
        {
        }

        public ArrayList Weights
        {
            get { return routingWeights; }
            set { routingWeights = value; }
        }
    }

    public class ToslinkInput : Input
    {
        private ArrayList routingWeights;

        public ToslinkInput(InputChannelEnum type)
            : base(type)
        {
        }

        public ArrayList Weights
        {
            get { return routingWeights; }
            set { routingWeights = value; }
        }
    }
}
