/*
 * MarshalByRefObject holding a settable collection of Instrument objects, which starts empty. Init
 * takes an address and has an empty body.
 */
using System;
using System.Collections.ObjectModel;

namespace Agilent.SS.Framework
{
    public class HardwareSetup : MarshalByRefObject
    {
        public HardwareSetup()
        {
            Instruments = new Collection<Instrument>();
        }

        public virtual Collection<Instrument> Instruments
        {
            get;
            set;
        }

        internal void Init(string address)
        {
        }

    }
}
