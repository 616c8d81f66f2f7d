/*
 * Checks CalData's table helpers. Their tables keep the headers in row 0 and column 0, linear
 * interpolation runs along a row, a column or both, and a search finds the header at or below a
 * value. The remaining tests cover the output attenuator latch lookup and the text file import and
 * export of tables.
 */
using System;
using System.IO;
using Agilent.ModularInstruments.PXIeRf.Cal;
using Xunit;

namespace Agilent.PXIeRf.Tests
{
    public class CalDataTableTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own CalData.
        /// </summary>
        private readonly CalData mCalData = new CalData();

        // Row 0 holds the column headers and column 0 the row headers: 0, 10, 20, ...
        private static short[,] HeaderTable(int size)
        {
            // For size 5 both header lines read 0, 10, 20, 30, 40, meeting at 0 in the corner; all
            // other cells stay 0.
            var table = new short[size, size];
            for (int i = 0; i < size; i++)
            {
                table[0, i] = (short)(10 * i);
                table[i, 0] = (short)(10 * i);
            }
            return table;
        }

        private static float[,] ToFloat(short[,] table)
        {
            // Copies cell by cell so the float overloads see the same headers as the short ones.
            var result = new float[table.GetLength(0), table.GetLength(1)];
            for (int i = 0; i < table.GetLength(0); i++)
                for (int j = 0; j < table.GetLength(1); j++)
                    result[i, j] = table[i, j];
            return result;
        }

        [Fact]
        public void InterpolatesBetweenColumns()
        {
            // Headers 0, 10, 20 over the values 1.0, 1.25, 1.75. At index 0, 5 is halfway from 0
            // to 10, so the result is 1.0 + 0.5 × 0.25 = 1.125.
            var floats = new float[,] { { 0, 10, 20 }, { 1.0f, 1.25f, 1.75f } };
            Assert.Equal(1.125f, mCalData.InterpolateBetweenColumns(0, 5f, ref floats, 1));
            // Index 2 is the last column, so 25 gives that column's value, 1.75, with no
            // extrapolation.
            Assert.Equal(1.75f, mCalData.InterpolateBetweenColumns(2, 25f, ref floats, 1));
            var equalHeaders = new float[,] { { 0, 10, 10 }, { 1.0f, 1.25f, 1.75f } };
            // Headers at the index and the next are both 10, and the result is the value at the
            // index, 1.25.
            Assert.Equal(1.25f, mCalData.InterpolateBetweenColumns(1, 10f, ref equalHeaders, 1));

            var shorts = new short[,] { { 0, 10, 20 }, { 100, 200, 400 } };
            // 15 is halfway between headers 10 and 20, so the result is halfway between 200 and
            // 400: 300.
            Assert.Equal(300, mCalData.InterpolateBetweenColumns(1, (short)15, ref shorts, 1));
            Assert.Equal(400, mCalData.InterpolateBetweenColumns(2, (short)25, ref shorts, 1));
        }

        [Fact]
        public void InterpolatesBetweenRowsAndIn2D()
        {
            // Row headers down column 0 are 0, 10, 20; column 1 holds 100 in row 1 and 300 in row
            // 2.
            var table = new short[,] { { 0, 10, 20 }, { 10, 100, 200 }, { 20, 300, 600 } };
            // 15 is halfway from 10 to 20, giving (100 + 300) / 2 = 200; at 12.5 a quarter of the
            // way, 100 + 0.25 × 200 = 150.
            Assert.Equal(200, mCalData.InterpolateBetweenRows(1, (short)15, ref table, 1));
            Assert.Equal(150, mCalData.InterpolateBetweenRows(1, 12.5f, ref table, 1));
            // Index 2 is the last row, so 25 gives that row's value, 300.
            Assert.Equal(300, mCalData.InterpolateBetweenRows(2, (short)25, ref table, 1));

            // The first pair selects rows and the second columns. At row 15 and column 15 the four
            // cells 100, 200, 300, 600 weigh equally, giving 300. At row 12.5, row 1 at column 15
            // is 150 and row 2 is 450, so 150 + 0.25 × 300 = 225.
            Assert.Equal(300, mCalData.Interpolate_2D(1, (short)15, 1, 15, ref table));
            Assert.Equal(225, mCalData.Interpolate_2D(1, 12.5f, 1, 15, ref table));
        }

        [Fact]
        public void SearchesRowAndColumnIndices()
        {
            var shorts = HeaderTable(5);
            var floats = ToFloat(shorts);
            // With headers 0 to 40, each search returns the index of the last header at or below
            // the value: 15 gives 1, an exact 20 gives 2, and 50, past the end, gives the last
            // index, 4.
            foreach (var (value, index) in new[] { (15, 1), (20, 2), (35, 3), (50, 4) })
            {
                Assert.Equal(index, mCalData.SearchRowIndices((short)value, ref shorts));
                Assert.Equal(index, mCalData.SearchColumnIndices((short)value, ref shorts));
                Assert.Equal(index, mCalData.SearchRowIndices(value, ref floats));
                Assert.Equal(index, mCalData.SearchColumnIndices(value, ref floats));
            }

            // The result holds one index per value, in argument order: 30 gives 3 and 10 gives 1.
            // On the eight-wide table, 65 gives 6 and 45 gives 4.
            Assert.Equal(new[] { 3, 1 }, mCalData.SearchIndices_2D(30, 10, ref shorts));
            var eight = HeaderTable(8);
            Assert.Equal(new[] { 6, 4 }, mCalData.SearchIndices_2D(65, 45, ref eight));
        }

        [Fact]
        public void NominalOutputAttenIndexesTheLatchTable()
        {
            // The three listed latch values map to 0, 2 and 60; a value with no entry throws, and
            // its message is matched exactly as the code builds it.
            Assert.Equal(0, mCalData.NominalOutputAtten(1023));
            Assert.Equal(2, mCalData.NominalOutputAtten(990));
            Assert.Equal(60, mCalData.NominalOutputAtten(0));
            Assert.Equal("/nBad output atten latch value.", Assert.Throws<Exception>(() => mCalData.NominalOutputAtten(5)).Message);
        }

        [Fact]
        public void InitReadsOneValuePerLineAndDumpWritesARowPerLine()
        {
            var path = Path.GetTempFileName();
            try
            {
                // InitCalData reads one value per line in row-major order: six lines fill the 2 by
                // 3 table as 1,2,3 then 4,5,6, and the two-element array takes only the first two
                // lines.
                File.WriteAllLines(path, new[] { "1", "2", "3", "4", "5", "6" });
                var table = new int[2, 3];
                mCalData.InitCalData(path, ref table);
                Assert.Equal(new[,] { { 1, 2, 3 }, { 4, 5, 6 } }, table);
                var values = new double[2];
                mCalData.InitCalData(path, ref values);
                Assert.Equal(new[] { 1.0, 2.0 }, values);

                // DumpCalData replaces the file, writing each row on one line with a comma after
                // every value; the second dump leaves only the array's two lines.
                mCalData.DumpCalData(path, ref table);
                Assert.Equal(new[] { "1,2,3,", "4,5,6," }, File.ReadAllLines(path));
                mCalData.DumpCalData(path, ref values);
                Assert.Equal(new[] { "1,", "2," }, File.ReadAllLines(path));
            }
            finally
            {
                // Deleted in finally so a failed assert leaves no temp file behind.
                File.Delete(path);
            }
        }
    }
}
