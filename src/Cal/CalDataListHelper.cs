/*
 * Flattens calibration data into a List<object> and reads it back by position. The ToList
 * overloads append entries, and the FromList overloads take the list and a start offset and return
 * the offset just past what they consumed. A caller must therefore chain reads in exactly the
 * order the data was written. A record normally opens with the five-entry prologue from
 * CreatePrologue, which PrologueFromList checks back. Most array writers store a null array as the
 * null token, which readers test for with NullTokenCheck. Array shapes go ahead of the element
 * data, as leading int counts or as an int[] of lengths.
 */
using System;
using System.Collections.Generic;
using Keysight.ModularInstruments.Core.DspLib;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{

    /// <summary>
    /// All members are static and the class holds no state, so the list and the returned offset
    /// carry all progress between calls.
    /// </summary>
    public class CalDataListHelper
    {
        /// <summary>
        /// First entry of every prologue; CheckContent compares against it ignoring case.
        /// </summary>
        public const string CAL_DATA_IDENTIFIER = "#CalData";
        /// <summary>
        /// Stands in place of an array's shape when the array is null; NullTokenCheck matches any
        /// string entry containing it after lowercasing, so the "#null name" entries written for
        /// int[][] match too.
        /// </summary>
        public const string CAL_DATA_NULL_TOKEN = "#null";


        /// <summary>
        /// Throws when the list is null or empty or when offset is not a valid index. The tests run
        /// in order, so a negative offset passes the count test (count 3, offset -1: 3 &lt;= -1 is
        /// false) and is caught by the last one. Only the array readers and NullTokenCheck call
        /// this; scalar readers and the prologue checks index the list directly, so a bad offset
        /// there surfaces as the List indexer's ArgumentOutOfRangeException.
        /// </summary>
        public static void ListCheck(List<object> list, int offset)
        {
            if (list == null)
            {
                throw new Exception("List was null when attempting to read data.");
            }
            if (list.Count == 0)
            {
                throw new Exception("List was empty when attempting to read data.");
            }
            if (list.Count <= offset)
            {
                throw new Exception(string.Format("List count too short for requested offset ({0})", offset));
            }
            if (offset < 0)
            {
                throw new Exception("Received negative offset.");
            }
        }

        /// <summary>
        /// Validates the offset, then reports whether the entry there is a string containing the
        /// null token in any letter case; non-string entries such as a boxed count give false. It
        /// never advances the offset, so callers skip the token themselves.
        /// </summary>
        public static bool NullTokenCheck(List<object> list, int offset)
        {
            bool nullSeen = false;

            ListCheck(list, offset);

            string str = list[offset] as string;

            if (str != null && str.ToLower().Contains(CAL_DATA_NULL_TOKEN))
            {

                nullSeen = true;
            }

            return nullSeen;
        }

        /// <summary>
        /// Appends the five prologue entries in the order PrologueFromList reads them: identifier,
        /// name, location, version, time stamp.
        /// </summary>
        public static int CreatePrologue(List<object> calData, string name, string location, int version, DateTime timeStamp)
        {
            calData.Add(CAL_DATA_IDENTIFIER);
            calData.Add(name);
            calData.Add(location);
            calData.Add(version);
            calData.Add(timeStamp);

            // This is the list's total count, which equals the offset past the prologue only if
            // calData started empty; for an empty list it returns 5.
            return calData.Count;
        }

        /// <summary>
        /// Reads a prologue at offset and copies its location, version and time stamp into target,
        /// returning offset + 5. It throws if the identifier is missing or the stored name differs
        /// from target.Name, ignoring case.
        /// </summary>
        public static int PrologueFromList(List<object> list, int offset, BaseCal target)
        {
            string name, location;
            int version;
            DateTime timeStamp;

            offset = CheckContent(list, offset);
            offset = CheckName(list, offset, target.Name, out name);
            offset = FromList(list, offset, out location);

            // Unlike the identifier and name checks, this match is case-sensitive, so "user" or a
            // null location falls to the default branch and throws.
            switch (location)
            {
                case "User":
                    {
                        target.DataSource = CalDataSources.User;
                        break;
                    }
                case "Factory":
                    {
                        target.DataSource = CalDataSources.Factory;
                        break;
                    }
                case "Default":
                    {
                        target.DataSource = CalDataSources.Default;
                        break;
                    }
                case "File":
                    {
                        throw new Exception("File location is not implemented.");
                    }
                default:
                    {
                        throw new Exception(string.Format("Unsupported location {0}", location ?? "null"));
                    }
            }

            // Version and time stamp are unboxed directly, so these entries must be a boxed int
            // and a boxed DateTime; any other type throws InvalidCastException.
            offset = FromList(list, offset, out version);
            target.Version = version;

            offset = FromList(list, offset, out timeStamp);
            target.TimeStamp = timeStamp;

            return offset;
        }

        /// <summary>
        /// Reads one entry without ListCheck, so an offset past the end throws from the List
        /// indexer; a non-string entry reads as null and is rejected below.
        /// </summary>
        public static int CheckContent(List<object> calData, int offset)
        {
            string id = calData[offset++] as string;

            if (id == null)
            {
                throw new Exception("Attempt to read cal data identifier from list returned null value");
            }

            // Both sides are lowercased, so "#CALDATA" is accepted.
            if (CAL_DATA_IDENTIFIER.ToLower() != id.ToLower())
            {
                throw new Exception("The list of objects does not contain cal data.");
            }

            return offset;
        }

        /// <summary>
        /// Consumes one entry that must equal expected ignoring case; value returns the stored
        /// spelling, not expected.
        /// </summary>
        public static int CheckName(List<object> calData, int offset, string expected, out string value)
        {
            string id = calData[offset++] as string;

            if (id == null)
            {
                throw new Exception("Attempt to check name failed...a null value encountered");
            }

            if (id.ToLower() != expected.ToLower())
            {
                throw new Exception(string.Format("The list of objects provided supports {0}.  {1} expected.", id, expected));
            }

            value = id;

            return offset;
        }



        #region Complex[,][]

        /// <summary>
        /// Writes rows and columns as two int entries, then each cell's Complex[] encoding (length,
        /// real, imaginary) in row-major order. Example: a 2 by 3 array becomes 2, 3 and six
        /// triples, 20 entries in all.
        /// </summary>
        public static void ToList(List<object> list, Complex[,][] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            int rank = values.GetLength(0);
            int length = values.GetLength(1);

            list.Add(rank);
            list.Add(length);

            for (int i = 0; i < rank; ++i)
            {
                for (int j = 0; j < length; ++j)
                {
                    // Resolves to the Complex[] overload, which always writes three entries, even
                    // for a null cell.
                    ToList(list, values[i, j]);
                }

            }
        }

        /// <summary>
        /// Reads the layout ToList(Complex[][]) writes: a count, an int[] of lengths, then that
        /// many Complex[] encodings. The lengths entry must be an int[], but each inner array's
        /// length is taken from its own encoding.
        /// </summary>
        public static int FromList(List<object> list, int offset, out Complex[][] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {

                value = null;

                ++offset; // Seen, so skip it

            }
            else
            {
                // Unboxing needs a boxed int here; a string entry other than the null token throws
                // InvalidCastException.
                int ranks = (int)list[offset++];

                if (!(list[offset++] is int[]))
                {
                    throw new Exception("Can't load array lengths from cal data list.");
                }

                Complex[][] data = new Complex[ranks][];

                for (int i = 0; i < ranks; ++i)
                {
                    offset = FromList(list, offset, out data[i]);
                }

                value = data;
            }

            return offset;
        }

        #endregion

        #region Complex[][]

        /// <summary>
        /// Writes the outer count, an int[] of inner lengths, then each inner array through the
        /// Complex[] writer. Example: inner lengths 2 and 0 give 2, {2, 0}, then 2, re, im and 0,
        /// empty, empty, eight entries.
        /// </summary>
        public static void ToList(List<object> list, Complex[][] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            int ranks = values.Length;
            list.Add(ranks);
            list.Add(Array.ConvertAll(values, array => array.Length));

            for (int i = 0; i < ranks; ++i)
            {
                ToList(list, values[i]);
            }
        }

        /// <summary>
        /// Reads the layout ToList(Complex[,]) writes: rows, columns, then for each row a double[]
        /// of real parts and a double[] of imaginary parts, rebuilt into row-major cells.
        /// </summary>
        public static int FromList(List<object> list, int offset, out Complex[,] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {
                value = null;
                ++offset; // Seen, so skip it
            }
            else
            {
                int rows = (int)list[offset++];
                int columns = (int)list[offset++];

                Complex[,] data = new Complex[rows, columns];

                for (int i = 0; i < rows; ++i)
                {
                    // Each row's real and imaginary arrays must hold at least columns values, or
                    // the inner loop throws IndexOutOfRangeException.
                    double[] real = list[offset++] as double[];

                    if (real == null)
                    {
                        throw new Exception("Real component failed to load from cal data list.");
                    }

                    double[] imaginary = list[offset++] as double[];

                    if (imaginary == null)
                    {
                        throw new Exception("Imaginary component failed to load from cal data list.");
                    }

                    for (int j = 0; j < columns; ++j)
                    {
                        data[i, j] = new Complex(real[j], imaginary[j]);
                    }
                }

                value = data;
            }

            return offset;
        }

        #endregion

        #region Complex[,]

        /// <summary>
        /// Stores each row as two parallel double[] entries rather than one entry per element.
        /// Example: a 2 by 3 array becomes 2, 3, re0, im0, re1, im1, six entries.
        /// </summary>
        public static void ToList(List<object> list, Complex[,] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            int rank = values.GetLength(0);
            int length = values.GetLength(1);

            list.Add(rank);
            list.Add(length);

            for (int i = 0; i < rank; ++i)
            {
                double[] real = new double[length];
                double[] imaginary = new double[length];

                for (int j = 0; j < length; ++j)
                {
                    real[j] = values[i, j].re;
                    imaginary[j] = values[i, j].im;
                }

                list.Add(real);
                list.Add(imaginary);
            }
        }

        /// <summary>
        /// Reads a length and then two entries, the real and the imaginary arrays, and pairs them
        /// index by index into Complex values.
        /// </summary>
        public static int FromList(List<object> list, int offset, out Complex[] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {
                value = null;
                ++offset; // Seen, so skip it
            }
            else
            {
                Complex[] data = null;
                // A zero length comes from both a null array and an empty one written by
                // ToList(Complex[]); both read back as null.
                int length = (int)list[offset++];

                if (length == 0)
                {

                    // Skips the two entries after the zero length so the offset still advances by
                    // three, matching the writer.
                    offset += 2;


                }
                else
                {
                    data = new Complex[length];

                    double[] real = list[offset++] as double[];

                    if (real == null)
                    {
                        throw new Exception("Real component failed to load from cal data list.");
                    }

                    double[] imaginary = list[offset++] as double[];

                    if (imaginary == null)
                    {
                        throw new Exception("Imaginary component failed to load from cal data list.");
                    }

                    for (int i = 0; i < length; ++i)
                    {
                        data[i] = new Complex(real[i], imaginary[i]);
                    }
                }

                value = data;
            }

            return offset;
        }

        /// <summary>
        /// Always writes exactly three entries so readers step over it at a fixed width; null is
        /// written as length 0 plus two null tokens.
        /// </summary>
        public static void ToList(List<object> list, Complex[] values)
        {
            if (values == null)
            {
                list.Add(0);
                list.Add(CAL_DATA_NULL_TOKEN);
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            int length = values.Length;
            list.Add(length);

            double[] real = new double[length];
            double[] imaginary = new double[length];

            for (int i = 0; i < length; ++i)
            {
                real[i] = values[i].re;
                imaginary[i] = values[i].im;
            }

            list.Add(real);
            list.Add(imaginary);
        }

        #endregion

        #region double[,]

        /// <summary>
        /// Reads rows and columns, then rows × columns individually boxed doubles in row-major
        /// order, as ToList(double[,]) writes them.
        /// </summary>
        public static int FromList(List<object> list, int offset, out double[,] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {
                value = null;

                ++offset; // Seen, so skip it

            }
            else
            {
                int rows = (int)list[offset++];
                int columns = (int)list[offset++];

                double[,] data = new double[rows, columns];

                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < columns; ++j)
                    {
                        // Each element must be a boxed double; a boxed int or float throws
                        // InvalidCastException.
                        data[i, j] = (double)list[offset++];
                    }
                }

                value = data;
            }

            return offset;
        }

        /// <summary>
        /// Writes each element as its own entry. Example: a 2 by 3 array takes 2 + 6 = 8 entries.
        /// </summary>
        public static void ToList(List<object> list, double[,] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            int rows = values.GetLength(0);
            list.Add(rows);

            int columns = values.GetLength(1);
            list.Add(columns);

            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < columns; ++j)
                {
                    list.Add(values[i, j]);
                }
            }
        }

        #endregion

        #region double[][]

        /// <summary>
        /// Reads a count, a required int[] of lengths, then that many entries, each taken as a
        /// double[]; an entry of another type reads as null.
        /// </summary>
        public static int FromList(List<object> list, int offset, out double[][] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {
                value = null;
                ++offset; // Seen, so skip it
            }
            else
            {
                int ranks = (int)list[offset++];
                double[][] arrayOfArrays = new double[ranks][];

                int[] arrayLengths = list[offset++] as int[];

                if (arrayLengths == null)
                {
                    throw new Exception("Could not get lengths of arrays from cal data list.");
                }

                for (int i = 0; i < ranks; ++i)
                {
                    arrayOfArrays[i] = new double[arrayLengths[i]];

                    arrayOfArrays[i] = list[offset++] as double[];
                }

                value = arrayOfArrays;
            }

            return offset;
        }

        /// <summary>
        /// Writes the count, an int[] of inner lengths, then each inner array as one entry; the
        /// list holds references to the caller's inner arrays, so later changes to them show in the
        /// list.
        /// </summary>
        public static void ToList(List<object> list, double[][] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            list.Add(values.Length);

            int[] arrayLengths = new int[values.Length];

            int i = 0;

            foreach (double[] array in values)
            {
                arrayLengths[i++] = array.Length;
            }

            list.Add(arrayLengths);

            foreach (double[] array in values)
            {
                list.Add(array);
            }
        }

        #endregion

        #region double[]

        /// <summary>
        /// Takes the entry as one double[]; an entry of another type gives null rather than
        /// throwing.
        /// </summary>
        public static int FromList(List<object> list, int offset, out double[] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {
                value = null;

                ++offset; // Seen, so skip it

            }
            else
            {
                value = list[offset++] as double[];
            }

            return offset;
        }

        /// <summary>
        /// Adds the caller's array itself as a single entry.
        /// </summary>
        public static void ToList(List<object> list, double[] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            list.Add(values);
        }

        #endregion

        #region double

        /// <summary>
        /// Scalar readers skip ListCheck and the null token; the entry must be a boxed double or
        /// the cast throws.
        /// </summary>
        public static int FromList(List<object> list, int offset, out double value)
        {
            value = (double)list[offset++];

            return offset;
        }

        public static void ToList(List<object> list, double value)
        {
            list.Add(value);
        }

        #endregion

        #region int[][]

        /// <summary>
        /// Same layout as the double[][] reader with int[] entries; the null check also matches
        /// "#null name" entries.
        /// </summary>
        public static int FromList(List<object> list, int offset, out int[][] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {

                value = null;

                ++offset; // Seen, so skip it
            }
            else
            {
                int ranks = (int)list[offset++];
                int[][] arrayOfArrays = new int[ranks][];

                int[] arrayLengths = list[offset++] as int[];

                if (arrayLengths == null)
                {
                    throw new Exception("The lengths array describing the lengths of array elements is null.");
                }

                for (int i = 0; i < ranks; ++i)
                {
                    arrayOfArrays[i] = new int[arrayLengths[i]];

                    arrayOfArrays[i] = list[offset++] as int[];
                }

                value = arrayOfArrays;
            }

            return offset;
        }

        /// <summary>
        /// Like the double[][] writer, but a null array is written as "#null " followed by name,
        /// which NullTokenCheck still recognizes because it tests containment.
        /// </summary>
        public static void ToList(List<object> list, string name, int[][] values)
        {
            if (values == null)
            {
                list.Add(string.Format("#null {0}", name));

                return;
            }

            list.Add(values.Length);

            int[] arrayLengths = new int[values.Length];

            int i = 0;

            foreach (int[] array in values)
            {
                arrayLengths[i++] = array.Length;
            }

            list.Add(arrayLengths);

            foreach (int[] array in values)
            {
                list.Add(array);
            }
        }

        #endregion

        #region int[]
        /// <summary>
        /// Takes the entry as one int[]; an entry of another type gives null.
        /// </summary>
        public static int FromList(List<object> list, int offset, out int[] value)
        {
            ListCheck(list, offset);

            if (NullTokenCheck(list, offset))
            {
                value = null;

                ++offset; // Seen, so skip it

            }
            else
            {
                value = list[offset++] as int[];
            }

            return offset;
        }

        public static void ToList(List<object> list, int[] values)
        {
            if (values == null)
            {
                list.Add(CAL_DATA_NULL_TOKEN);

                return;
            }

            list.Add(values);
        }

        #endregion

        #region int

        /// <summary>
        /// Needs a boxed int; a boxed uint or long throws InvalidCastException.
        /// </summary>
        public static int FromList(List<object> list, int offset, out int value)
        {
            value = (int)list[offset++];

            return offset;
        }

        public static void ToList(List<object> list, int value)
        {
            list.Add(value);
        }

        #endregion

        #region uint

        /// <summary>
        /// Needs a boxed uint, so an entry written through the int overload cannot be read here.
        /// </summary>
        public static int FromList(List<object> list, int offset, out uint value)
        {
            value = (uint)list[offset++];

            return offset;
        }

        public static void ToList(List<object> list, uint value)
        {
            list.Add(value);
        }

        #endregion

        #region string

        /// <summary>
        /// A non-string entry reads as null instead of throwing.
        /// </summary>
        public static int FromList(List<object> list, int offset, out string value)
        {
            value = list[offset++] as string;

            return offset;
        }

        public static void ToList(List<object> list, string value)
        {
            list.Add(value);
        }

        #endregion

        #region bool

        /// <summary>
        /// Needs a boxed bool, or the cast throws.
        /// </summary>
        public static int FromList(List<object> list, int offset, out bool value)
        {
            value = (bool)list[offset++];

            return offset;
        }

        public static void ToList(List<object> list, bool value)
        {
            list.Add(value);
        }

        #endregion

        #region DateTime

        /// <summary>
        /// Needs a boxed DateTime, the form in which CreatePrologue stores time stamps.
        /// </summary>
        public static int FromList(List<object> list, int offset, out DateTime value)
        {
            value = (DateTime)list[offset++];

            return offset;
        }

        public static void ToList(List<object> list, DateTime value)
        {
            list.Add(value);
        }

        #endregion

    }
}
