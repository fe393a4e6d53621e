/*
 * Adds a settable list of routing weights to Input; the constructor only passes the channel type
 * to the base class.
 */
using System.Collections;

using PelriLor.Help;

namespace DaldeLor.Logic.Inputs
{
    public class AnalogInput : Input
    {
        private ArrayList routingWeights;

        public AnalogInput(InputChannelEnum type)
            : base(type)
        {

        }

        public ArrayList Weights
        {
            get
            {
                return routingWeights;
            }
            set
            {
                routingWeights = value;                
            }
        }
    }
}
