/*
 * Checks CalDataListHelper, which flattens a cal model's prologue and its arrays into a
 * List<object> and reads them back. Each FromList or PrologueFromList call takes the offset at
 * which to start and returns the offset just past what it consumed, so reads must follow the order
 * of the writes. The remaining tests pin the exact messages for a wrong prologue and a bad list or
 * offset, and the type mapping done by CalDeserializationBinder.
 */
using System;
using System.Collections.Generic;
using Agilent.ModularInstruments.PXIeRf.Cal;
using Agilent.PXIeRf.Example;
using Keysight.ModularInstruments.Core.DspLib;
using Xunit;

namespace Agilent.PXIeRf.Tests
{
    public class CalDataListTests
    {
        [Fact]
        public void PrologueAndArraysRoundTripThroughTheList()
        {
            // A fixed time stamp lets the read-back value be compared exactly.
            var stamp = new DateTime(2026, 1, 2, 3, 4, 5);
            var doubles2D = new double[,] { { 1, 2 }, { 3, 4 } };
            var jaggedDoubles = new[] { new[] { 1.0 }, new[] { 2.0, 3.0 } };
            var jaggedInts = new[] { new[] { 6 }, new[] { 7, 8 } };
            var complex = new[] { new Complex(1, 2) };
            var complex2D = new Complex[,] { { new Complex(1, 2), new Complex(3, 4) }, { new Complex(5, 6), new Complex(7, 8) } };
            var jaggedComplex = new[] { new[] { new Complex(5, 6) }, new[] { new Complex(7, 8), new Complex(9, 10) } };
            // Every ToList call appends to this one list; the reads below walk it in the same
            // order, threading the offset from each call to the next.
            var list = new List<object>();
            CalDataListHelper.CreatePrologue(list, "OutputPowerCal", "Factory", 3, stamp);
            CalDataListHelper.ToList(list, new[] { 1.0, 2.0 });
            CalDataListHelper.ToList(list, doubles2D);
            CalDataListHelper.ToList(list, jaggedDoubles);
            CalDataListHelper.ToList(list, new[] { 4, 5 });
            // This overload and the one for null below take a name string, while the matching
            // FromList reads take none.
            CalDataListHelper.ToList(list, "ints", jaggedInts);
            CalDataListHelper.ToList(list, complex);
            CalDataListHelper.ToList(list, complex2D);
            CalDataListHelper.ToList(list, jaggedComplex);
            // Null arrays are written too and must read back as null, keeping the later offsets
            // aligned.
            CalDataListHelper.ToList(list, (double[])null);
            CalDataListHelper.ToList(list, (Complex[])null);
            CalDataListHelper.ToList(list, "none", null);

            var target = new OutputPowerCal();
            // Fills the target's DataSource, Version and TimeStamp from the prologue and returns
            // the offset of the first array.
            int offset = CalDataListHelper.PrologueFromList(list, 0, target);
            offset = CalDataListHelper.FromList(list, offset, out double[] doubles);
            offset = CalDataListHelper.FromList(list, offset, out double[,] doubles2DRead);
            offset = CalDataListHelper.FromList(list, offset, out double[][] jaggedDoublesRead);
            offset = CalDataListHelper.FromList(list, offset, out int[] ints);
            offset = CalDataListHelper.FromList(list, offset, out int[][] jaggedIntsRead);
            offset = CalDataListHelper.FromList(list, offset, out Complex[] complexRead);
            offset = CalDataListHelper.FromList(list, offset, out Complex[,] complex2DRead);
            offset = CalDataListHelper.FromList(list, offset, out Complex[][] jaggedComplexRead);
            offset = CalDataListHelper.FromList(list, offset, out double[] nullDoubles);
            offset = CalDataListHelper.FromList(list, offset, out Complex[] nullComplex);
            offset = CalDataListHelper.FromList(list, offset, out int[][] nullInts);

            Assert.Equal(CalDataSources.Factory, target.DataSource);
            Assert.Equal(3, target.Version);
            Assert.Equal(stamp, target.TimeStamp);
            Assert.Equal(new[] { 1.0, 2.0 }, doubles);
            Assert.Equal(doubles2D, doubles2DRead);
            Assert.Equal(jaggedDoubles, jaggedDoublesRead);
            Assert.Equal(new[] { 4, 5 }, ints);
            Assert.Equal(jaggedInts, jaggedIntsRead);
            Assert.Equal(complex, complexRead);
            Assert.Equal(complex2D, complex2DRead);
            Assert.Equal(jaggedComplex, jaggedComplexRead);
            Assert.Null(nullDoubles);
            Assert.Null(nullComplex);
            Assert.Null(nullInts);
            // The final offset equals the list's count, so every entry written was consumed
            // exactly once.
            Assert.Equal(list.Count, offset);
        }

        /// <summary>
        /// Builds a five-entry prologue in the order identifier, model name, location, version,
        /// time stamp, and returns the message of the exception PrologueFromList must throw.
        /// </summary>
        private static string Refusal(string identifier, string name, string location)
        {
            var list = new List<object> { identifier, name, location, 1, DateTime.Now };
            return Assert.Throws<Exception>(() => CalDataListHelper.PrologueFromList(list, 0, new OutputPowerCal())).Message;
        }

        [Fact]
        public void PrologueFromListRefusesOtherContent()
        {
            // Each case changes one field of an otherwise valid prologue: the identifier, the
            // model name against the target's type, a File location, and a location with no case.
            Assert.Equal("The list of objects does not contain cal data.", Refusal("#Other", "OutputPowerCal", "User"));
            Assert.Equal("The list of objects provided supports GainCal.  OutputPowerCal expected.", Refusal("#CalData", "GainCal", "User"));
            Assert.Equal("File location is not implemented.", Refusal("#CalData", "OutputPowerCal", "File"));
            Assert.Equal("Unsupported location Lab", Refusal("#CalData", "OutputPowerCal", "Lab"));
        }

        [Fact]
        public void ListCheckRefusesNullEmptyShortAndNegative()
        {
            // ListCheck refuses a null list, an empty list, an offset past the list's count, and a
            // negative offset, each with its own message.
            Assert.Equal("List was null when attempting to read data.", Assert.Throws<Exception>(() => CalDataListHelper.ListCheck(null, 0)).Message);
            Assert.Equal("List was empty when attempting to read data.", Assert.Throws<Exception>(() => CalDataListHelper.ListCheck(new List<object>(), 0)).Message);
            Assert.Equal("List count too short for requested offset (2)", Assert.Throws<Exception>(() => CalDataListHelper.ListCheck(new List<object> { 1 }, 2)).Message);
            Assert.Equal("Received negative offset.", Assert.Throws<Exception>(() => CalDataListHelper.ListCheck(new List<object> { 1 }, -1)).Message);
        }

        [Fact]
        public void BinderMapsOldComplexAndPXIeRfTypes()
        {
            // Built over the assembly that holds OutputPowerCal, which is where example type names
            // are resolved.
            var binder = new CalDeserializationBinder(typeof(OutputPowerCal).Assembly);

            // The old DspLib Complex name maps to Keysight's Complex, for the single value and for
            // the array.
            Assert.Equal(typeof(Complex), binder.BindToType("Agilent.DspLib", "Agilent.ModularInstruments.DspLib.Complex"));
            Assert.Equal(typeof(Complex[]), binder.BindToType("Agilent.DspLib", "Agilent.ModularInstruments.DspLib.Complex[]"));
            // A PXIeRf name from another assembly name, version included, binds to the type in the
            // given assembly.
            Assert.Equal(typeof(OutputPowerCal), binder.BindToType("Agilent.PXIeRf.RfSource, Version=1.0.0.0", "Agilent.PXIeRf.Example.OutputPowerCal"));
            Assert.Equal(typeof(Version), binder.BindToType(typeof(Version).Assembly.FullName, "System.Version"));
            // An unknown namespace gives null rather than a type.
            Assert.Null(binder.BindToType("Agilent.PXIeRf.RfSource", "Vendor.OutputPowerCal"));
        }
    }
}
