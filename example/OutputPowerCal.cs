/*
 * Defines the output power cal model and converts it to and from stored form. CalData and SetState
 * turn it into and back from an object list holding a prologue, then the frequency array, then the
 * correction array. Serialize and Deserialize run BinaryFormatter on the whole object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.ModularInstruments.PXIeRf.Cal;

namespace Agilent.PXIeRf.Example
{
    /// <summary>The cal ids of the example module.</summary>
    public enum ExampleCalIds
    {
        OutputPower = 0
    }

    /// <summary>Output power correction, in dB, per frequency.</summary>
    [Serializable]
    public class OutputPowerCal : BaseCal
    {
        public double[] Frequencies = { 1e9, 2e9, 3e9, 4e9 };
        /// <summary>
        /// The array is sized to match the four frequencies, one correction per entry. SetState can
        /// replace both arrays with whatever lengths the stored data holds.
        /// </summary>
        public double[] Corrections = new double[4];

        public OutputPowerCal()
        {
            Name = "OutputPowerCal";
            ID = (int)ExampleCalIds.OutputPower;
            Version = 1;
            DataSource = CalDataSources.Default;
        }

        public override List<object> CalData()
        {
            var calData = new List<object>();
            CalDataListHelper.CreatePrologue(calData, Name, DataSource.ToString(), Version, TimeStamp);
            CalDataListHelper.ToList(calData, Frequencies);
            CalDataListHelper.ToList(calData, Corrections);
            return calData;
        }

        public override bool SetState(List<object> calData, CalDataSources location, bool forceWrite)
        {
            // Each read returns the offset where the next item starts, so fields must be read in
            // the exact order CalData wrote them.
            int offset = CalDataListHelper.PrologueFromList(calData, 0, this);
            offset = CalDataListHelper.FromList(calData, offset, out Frequencies);
            CalDataListHelper.FromList(calData, offset, out Corrections);
            return true;
        }

        internal override byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, this);
                return stream.ToArray();
            }
        }

        public static OutputPowerCal Deserialize(byte[] fileData)
        {
            // Deserialization goes through a CalDeserializationBinder built from this assembly.
            var formatter = new BinaryFormatter { Binder = new CalDeserializationBinder(typeof(OutputPowerCal).Assembly) };
            using (var stream = new MemoryStream(fileData))
                return (OutputPowerCal)formatter.Deserialize(stream);
        }
    }
}
