// Stand-in for Keysight's core library (Keysight.ModularInstruments.Core.DspLib): only what the cal support library uses.
using System;

namespace Keysight.ModularInstruments.Core.DspLib
{
    /// <summary>A complex number: real part re, imaginary part im.</summary>
    [Serializable]
    public struct Complex
    {
        public double re;
        public double im;

        public Complex(double re, double im)
        {
            this.re = re;
            this.im = im;
        }
    }
}
