/*
 * Holds calibration metadata and numeric helpers for calibration tables: loading and dumping
 * integer, float, short and double arrays as text, and linear interpolation in 2D tables whose row
 * 0 holds the column axis values and whose column 0 holds the row axis values. The search methods
 * turn an axis value into the lower of the two bracketing indices. That index is then passed as
 * lower_index or row_index/col_index to the interpolation methods, so a lookup is normally a
 * search followed by an interpolation on the same array. ModuleCalData is a separate holder of
 * metadata plus an element count.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
  
namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// The table helpers read only their arguments and never touch the metadata fields, so they
    /// work the same on any instance whatever metadata has been set.
    /// </summary>
    class CalData
    {
        #region local variables
        /// <summary>
        /// These six fields are plain backing stores for the internal properties below, with no
        /// validation on set.
        /// </summary>
        private string m_Name;      // Calibration Attribute
        private int m_ID;           // Calibration Attribute
        private int m_VersionNumber;    // Calibration Attribute
        private DateTime m_Timestamp;   // Calibration Attribute
        private WhereFrom m_Source;     // Calibration Attribute
        private int m_SizeInBytes;      // Calibration Attribute
        #endregion
        #region Properties
        internal string Name
        {
            get { return m_Name;  }
            set { m_Name = value; }
        }
        internal int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        internal int VersionNumber
        {
            get { return m_VersionNumber;  }
            set { m_VersionNumber = value; }
        }
        internal DateTime Timestamp
        {
            get { return m_Timestamp; }
            set { m_Timestamp = value; }
        }
        internal WhereFrom Source
        {
            get { return m_Source; }
            set { m_Source = value; }
        }
        internal int SizeInBytes
        {
            get { return m_SizeInBytes; }
            set { m_SizeInBytes = value; }
        }
        #endregion

        #region Initalize/Dump Calibration Data To a Text File
        #region inti/dump calibration data in a 2D array of integer type.
        /// <summary>
        /// The caller must allocate the array with its final dimensions, because GetLength drives
        /// how many lines are read. Values are read one per line in row-major order, so a 2x3 array
        /// consumes six lines: [0,0], [0,1], [0,2], [1,0] and so on.
        /// </summary>
        internal void InitCalData(String pathname, ref int[, ] array_reference)
        {
            // The using covers the whole nested loop, so the reader is disposed once every cell is
            // filled or a conversion throws.
            using (StreamReader sr = new StreamReader(pathname))
            for (int m = 0; m < array_reference.GetLength(0); m++)
            {
                for (int n = 0; n < array_reference.GetLength(1); n++)
                {
                    // If the file ends early, ReadLine returns null and Convert.ToInt32 turns null
                    // into 0, so the remaining cells become zero. A line that is not an integer
                    // throws FormatException.
                    array_reference[m, n] = Convert.ToInt32(sr.ReadLine());
                }
            }  
        }
        /// <summary>
        /// Writes one text line per table row. Each value is followed by a comma, including the
        /// last one, so a row of 1, 2, 3 is written as "1,2,3,".
        /// </summary>
        internal void DumpCalData(String pathname, ref int[, ] array_reference)
        {
            StreamWriter sw = new StreamWriter(pathname);
            StringBuilder build = new StringBuilder();

            for (int row = 0; row < array_reference.GetLength(0); row++)
            {
                for (int col = 0; col < array_reference.GetLength(1); col++)
                {
                    build.Append(array_reference[row, col]);
                    build.Append(",");
                }
                // AppendLine ends the row after its trailing comma, so the output has as many
                // lines as the array has rows.
                build.AppendLine();
            }
            sw.Write(build);
            sw.Close();
        }
        #endregion
        #region init/dump calibration data in a 2D array of single type.
        /// <summary>
        /// Same one-value-per-line, row-major read as the integer overload. Convert.ToSingle parses
        /// with the current culture, so the decimal separator in the file must match it.
        /// </summary>
        internal void InitCalData(String pathname, ref float[, ] array_reference)
        {
            using (StreamReader sr = new StreamReader(pathname))
            for (int m = 0; m < array_reference.GetLength(0); m++)
            {
                for (int n = 0; n < array_reference.GetLength(1); n++)
                {
                    array_reference[m, n] = Convert.ToSingle(sr.ReadLine());
                }
            }
        }
        /// <summary>
        /// Same row layout as the integer dump, written with the current culture's number
        /// formatting.
        /// </summary>
        internal void DumpCalData(String pathname, ref float[, ] array_reference)
        {
            StreamWriter sw = new StreamWriter(pathname);
            StringBuilder build = new StringBuilder();

            for (int row = 0; row < array_reference.GetLength(0); row++)
            {
                for (int col = 0; col < array_reference.GetLength(1); col++)
                {
                    build.Append(array_reference[row, col]);
                    build.Append(",");
                }
                build.AppendLine();
            }
            sw.Write(build);
            sw.Close();
        }
        #endregion
        #region inti/dump calibration data in a 2D array of short type.
        /// <summary>
        /// Convert.ToInt16 throws OverflowException for any line outside -32768 to 32767, so every
        /// line must fit in a short.
        /// </summary>
        internal void InitCalData(String pathname, ref short[,] array_reference)
        {
            using (StreamReader sr = new StreamReader(pathname))
            for (int m = 0; m < array_reference.GetLength(0); m++)
            {
                for (int n = 0; n < array_reference.GetLength(1); n++)
                {
                    array_reference[m, n] = Convert.ToInt16(sr.ReadLine());
                }
            }
        }
        //This routine is useful to create initial rows of drive and power tables
        internal void DumpCalData(String pathname, ref short[,] array_reference)
        {
            StreamWriter sw = new StreamWriter(pathname);
            StringBuilder build = new StringBuilder();

            for (int row = 0; row < array_reference.GetLength(0); row++)
            {
                for (int col = 0; col < array_reference.GetLength(1); col++)
                {
                        build.Append(array_reference[row, col]);
                        build.Append(",");
                }
                build.AppendLine();
            }
            sw.Write(build);
            sw.Close();
        }
        #endregion
        #region inti/dump calibration data in a 1D array of double type.
        /// <summary>
        /// One-dimensional variant: line n fills element n until the array is full.
        /// </summary>
        internal void InitCalData(String pathname, ref double[] array_reference)
        {
            using (StreamReader sr = new StreamReader(pathname))
            for (int n = 0; n < array_reference.GetLength(0); n++)
            {
                array_reference[n] = Convert.ToDouble(sr.ReadLine());
            }
        }
        //This routine is useful to create initial rows of drive and power tables
        internal void DumpCalData(String pathname, ref double[] array_reference)
        {
            StreamWriter sw = new StreamWriter(pathname);
            StringBuilder build = new StringBuilder();

            for (short index = 0; index < array_reference.GetLength(0); index++)
            {
                build.Append(array_reference[index]);
                build.Append(",");
                build.AppendLine();
            }
            sw.Write(build);
            sw.Close();
        }
        #endregion 
        #endregion
          //// Interpolate between columns
        internal short InterpolateBetweenColumns(int lower_index, short value, ref short[,] array_reference, int row_index)
        {
            // When the lower index is already the last column there is no right neighbour, so the
            // cell is returned as is rather than extrapolated.
            if (lower_index == array_reference.GetLength(1) -1)
            {
                return array_reference[row_index, lower_index];
            }
            float slope;
            float intercept;
            // Row 0 holds the column axis, so y1 and y2 are the axis values at the two bracketing
            // columns, not table data.
            float y1 = array_reference[0, lower_index];
            float y2 = array_reference[0, lower_index + 1];

            // Equal axis values would make the divisor zero, so the left cell is returned instead.
            if (y2 == y1)
            {
                return array_reference[row_index, lower_index];
            }
            // The fraction is not clamped, so a value outside y1..y2 extrapolates along the same
            // line.
            slope = (value - y1) / (y2 - y1);
            intercept = array_reference[row_index, lower_index];
            // Example: axis 10 and 20, value 15, cells 100 and 201 give a fraction of 0.5 and
            // 150.5, and the cast to short truncates this to 150.
            return (short)(intercept + ((array_reference[row_index, lower_index + 1] - intercept) * slope));         
        }

        /// <summary>
        /// Float twin of the short version; the same guards apply, but the result keeps its
        /// fraction.
        /// </summary>
        internal float InterpolateBetweenColumns(int lower_index, float value, ref float[,] array_reference, int row_index)
        {
            if (lower_index == array_reference.GetLength(1) - 1)
            {
                return array_reference[row_index, lower_index];
            }
            float slope;
            float intercept;
            float y1 = array_reference[0, lower_index];
            float y2 = array_reference[0, lower_index + 1];

            if (y2 == y1)
            {
                return array_reference[row_index, lower_index];
            }
            slope = (value - y1) / (y2 - y1);
            intercept = array_reference[row_index, lower_index];
            return intercept + ((array_reference[row_index, lower_index + 1] - intercept) * slope);
        }

          //// Interpolate between rows
        internal short InterpolateBetweenRows(int lower_index, short value, ref short[,] array_reference, int column_index)
        {
            // Mirror of the column version: column 0 holds the row axis, and the last row is
            // returned without extrapolation.
            if (lower_index == array_reference.GetLength(0) - 1)
            {
                return array_reference[lower_index, column_index];
            }
            float slope;
            float intercept;
            float x1 = array_reference[lower_index, 0];
            float x2 = array_reference[lower_index + 1, 0];
            if (x2 == x1)
            {
                return array_reference[lower_index, column_index];
            }

            // Example: row axis 0 and 10, value 4, cells 50 and 60 give 0.4 and 54.
            slope = (value - x1) / (x2 - x1);
            intercept = array_reference[lower_index, column_index];
            return (short)(intercept + ((array_reference[lower_index + 1, column_index] - intercept) * slope));
        }
        /// <summary>
        /// Lets a fractional row value be placed between the integer axis entries of a short table;
        /// only the parameter type differs from the overload above.
        /// </summary>
        internal short InterpolateBetweenRows(int lower_index, float value, ref short[,] array_reference, int column_index)
        {
            if (lower_index == array_reference.GetLength(0) - 1)
            {
                return array_reference[lower_index, column_index];
            }
            float slope;
            float intercept;
            float x1 = array_reference[lower_index, 0];
            float x2 = array_reference[lower_index + 1, 0];

            if (x2 == x1)
            {
                return array_reference[lower_index, column_index];
            }
            slope = (value - x1) / (x2 - x1);
            intercept = array_reference[lower_index, column_index];
            return (short)(intercept + ((array_reference[lower_index + 1, column_index] - intercept) * slope));
        }

        //// Perform a simple 2D Linear Interpolation using the original row values.
        //// I.e. perform two 1D Linear Interpolations at different row values, and then find linear interpolation between the two 1D Linear Interpolation.
        ////               |
        ////          y2 <-+------+
        ////               |   /
        ////           b <-+--/
        ////               | /
        ////               |/
        ////     y1 <------+---------
        ////               |      a
        ////               ^
        ////               Linear
        ////               Interpolation
        internal short Interpolate_2D(int row_index, short row_value, int col_index, int col_value, ref short[,] array_reference)
        {
            // First interpolates down the rows in the two bracketing columns. Both results are
            // truncated to short before the column step.
            short y1 = InterpolateBetweenRows(row_index, row_value, ref array_reference, col_index);
            short y2 = InterpolateBetweenRows(row_index, row_value, ref array_reference, col_index + 1);
            // Unlike the 1D helpers, there is no guard here, so col_index must leave room for
            // col_index + 1 and the two column axis values must differ.
            float slope = ((float)col_value - (float)array_reference[0, col_index]) / ((float)array_reference[0, col_index + 1] -
                    (float)array_reference[0, col_index]);
            // Example: row axis 0 and 10, column axis 100 and 200, cells 10, 20 on the upper row
            // and 30, 40 on the lower row. Row value 5 gives y1 = 20 and y2 = 30, and column value
            // 150 gives a slope of 0.5, so the result is 25.
            return (short)(y1 + ((y2 - y1) * slope));
        }

        /// <summary>
        /// Same two-step interpolation, using the float row-value overload of
        /// InterpolateBetweenRows.
        /// </summary>
        internal short Interpolate_2D(int row_index, float row_value, int col_index, int col_value, ref short[,] array_reference)
        {
            short y1 = InterpolateBetweenRows(row_index, row_value, ref array_reference, col_index);
            short y2 = InterpolateBetweenRows(row_index, row_value, ref array_reference, col_index + 1);
            float slope = ((float)col_value - (float)array_reference[0, col_index]) / ((float)array_reference[0, col_index + 1] -
                    (float)array_reference[0, col_index]);
            return (short)(y1 + ((y2 - y1) * slope));
        }
        
            // Function to find a particular element in ascending order in the two-dimensional array in column 0
            // based upon binary search algorithm.  Notice that we return the position of the row index that came before.
        internal int SearchRowIndices(short searched_value, ref short[,] array_reference)
        {
            // Binary search over column 0 from row 0 to the last row, which must be in ascending
            // order. The result is the lower bracketing row for InterpolateBetweenRows.
            int position;
            int head = 0;
            int rear = array_reference.GetLength(0) - 1;
            position = array_reference.GetLength(0) / 2;

            // The loop stops on an exact match or once the search range has collapsed.
            while ((searched_value != array_reference[position, 0]) && (rear > head))
            {
                if (searched_value < array_reference[position, 0])
                {
                    rear = position - 1;
                }
                else
                {
                    head = position + 1;
                }
                // Integer division keeps position inside the range. When rear becomes -1 and head
                // is 0, (-1 + 0) / 2 truncates to 0.
                position = (rear + head) / 2;
            }
            // Example with column 0 = {0,10,20,30,40} and value 25: the search settles on position
            // 2, and 20 <= 25 < 30 returns 2. A value below the first entry ends at position 0,
            // fails the check and returns -1.
            if (position < (array_reference.GetLength(0) - 1))
            {
                if (array_reference[position, 0] <= searched_value && searched_value < array_reference[position + 1, 0])
                {
                    return position;
                }
                else
                {
                    return (position - 1);
                }
            }
            else
            {
                // On the last row, a value strictly inside the final interval returns the row
                // before it. Anything else, such as 40 or 50 in the example above, returns the
                // last row, which the interpolation methods then return unchanged.
                if (array_reference[position - 1, 0] < searched_value && searched_value < array_reference[position, 0])
                {
                    return (array_reference.GetLength(0) - 2);
                }
                else
                {
                    return (array_reference.GetLength(0) - 1);
                }
            }
        }
        /// <summary>
        /// Float version of the row search with identical bracketing and edge results.
        /// </summary>
        internal int SearchRowIndices(float searched_value, ref float[,] array_reference)
        {
            int position;
            int head = 0;
            int rear = array_reference.GetLength(0) - 1;
            position = array_reference.GetLength(0) / 2;

            while ((searched_value != array_reference[position, 0]) && (rear > head))
            {
                if (searched_value < array_reference[position, 0])
                {
                    rear = position - 1;
                }
                else
                {
                    head = position + 1;
                }
                position = (rear + head) / 2;
            }
            if (position < (array_reference.GetLength(0) - 1))
            {
                if (array_reference[position, 0] <= searched_value && searched_value < array_reference[position + 1, 0])
                {
                    return position;
                }
                else
                {
                    return (position - 1);
                }
            }
            else
            {
                if (array_reference[position - 1, 0] < searched_value && searched_value < array_reference[position, 0])
                {
                    return (array_reference.GetLength(0) - 2);
                }
                else
                {
                    return (array_reference.GetLength(0) - 1);
                }
            }
        }

        /// <summary>
        /// Same algorithm applied across row 0, which holds the column axis, returning the lower
        /// bracketing column for InterpolateBetweenColumns.
        /// </summary>
        internal int SearchColumnIndices(short searched_value, ref short[,] array_reference)
        {
            int position;
            int head = 0;
            int rear = array_reference.GetLength(1) - 1;
            position = array_reference.GetLength(1) / 2;

            while ((searched_value != array_reference[0, position]) && (rear > head))
            {
                if (searched_value < array_reference[0, position])
                {
                    rear = position - 1;
                }
                else
                {
                    head = position + 1;
                }
                position = (rear + head) / 2;
            }
            if (position < (array_reference.GetLength(1) - 1))
            {
                if (array_reference[0, position] <= searched_value && searched_value < array_reference[0, position + 1])
                {
                    return position;
                }
                else
                {
                    return (position - 1);
                }
            }
            else
            {
                if (array_reference[0, position - 1] < searched_value && searched_value < array_reference[0, position])
                {
                    return (array_reference.GetLength(1) - 2);
                }
                else
                {
                    return (array_reference.GetLength(1) - 1);
                }
            }
        }
        /// <summary>
        /// Float version of the column search.
        /// </summary>
        internal int SearchColumnIndices(float searched_value, ref float[,] array_reference)
        {
            int position;
            int head = 0;
            int rear = array_reference.GetLength(1) - 1;
            position = array_reference.GetLength(1) / 2;

            while ((searched_value != array_reference[0, position]) && (rear > head))
            {
                if (searched_value < array_reference[0, position])
                {
                    rear = position - 1;
                }
                else
                {
                    head = position + 1;
                }
                position = (rear + head) / 2;
            }
            if (position < (array_reference.GetLength(1) - 1))
            {
                if (array_reference[0, position] <= searched_value && searched_value < array_reference[0, position + 1])
                {
                    return position;
                }
                else
                {
                    return (position - 1);
                }
            }
            else
            {
                if (array_reference[0, position - 1] < searched_value && searched_value < array_reference[0, position])
                {
                    return (array_reference.GetLength(1) - 2);
                }
                else
                {
                    return (array_reference.GetLength(1) - 1);
                }
            }
        }

        //This function performs a 2D search in a calibration table.
        internal int[] SearchIndices_2D(short row_value, short column_value, ref short[,] array_reference)
        {
            // Uses a halving-step search rather than head/rear bounds. The index starts at the
            // middle and moves left or right by a step that halves before each move, ending once
            // the step reaches 1.
            int row_index;
            int col_index = array_reference.GetLength(1) / 2;
            int step_halve = col_index;

            //// For column search, skip the header row and column.
            //// Find the two column indices to search the row in between the columns.
            //// This is a binary column search loop.
            while ((step_halve > 1) && (column_value != array_reference[0, col_index]))
            {
                // Moves left while the target is below the current axis value.
                while ((column_value < array_reference[0, col_index]) && (step_halve > 1))
                {
                    step_halve = step_halve / 2;
                    col_index = col_index - step_halve;
                }
                // Moves right while the target is above it. The outer loop alternates these two
                // passes until there is an exact match or the step runs out.
                while ((column_value > array_reference[0, col_index]) && (step_halve > 1))
                {
                    step_halve = step_halve / 2;
                    col_index = col_index + step_halve;
                }
            }
            // Example: row 0 = {h,10,20,30,40,50,60,70} and column value 25. The search starts at
            // 4 (40), steps to 2 (20), then to 3 (30). Because 25 < 30 it steps back to 2, so 20
            // <= 25 < 30.
            if (column_value < array_reference[0, col_index])
            {
                col_index--;
            }


            //// For row search, skip the header row and column.
            //// Find the two row indices to search the values in between the rows.
            step_halve = (array_reference.GetLength(0) / 2);
            // The row search repeats the same procedure down column 0, starting from the middle
            // row.
            row_index = step_halve;
            while ((step_halve > 1) && (row_value != array_reference[row_index, 0]))
            {
                while ((row_value < array_reference[row_index, 0]) && (step_halve > 1))
                {
                    step_halve = step_halve / 2;
                    row_index = row_index - step_halve;
                }
                while ((row_value > array_reference[row_index, 0]) && (step_halve > 1))
                {
                    step_halve = step_halve / 2;
                    row_index = row_index + step_halve;
                }
            }
            // As with the columns, this step back makes the row index point at the axis entry at
            // or just below the target.
            if (row_value < array_reference[row_index, 0])
            {
                row_index--;
            }

            //// return a new array with the valid row and column indices.
            int[] indices = new int[2];
            // The pair is returned as {row, col}, matching the row_index and col_index arguments
            // of Interpolate_2D.
            indices[0] = row_index;
            indices[1] = col_index;
            return indices;
        }
        // This function returns the nominal value of output attenuator from a given latch value
        internal short NominalOutputAtten(short OutputAttenLatch)
        {
            // The result is the position of the latch value in this table, not the latch value
            // itself.
            short[] OUT_ATTEN_LATCH = { 1023, 1022, 990, 1020, 988, 956, 924, 1016, 984, 952, 920, 888, 856, 824, 792, 1008, 976, 944, 912, 880, 848, 816,
                                                504, 472, 440, 408, 376, 344, 312, 280, 496, 464, 432, 400, 368, 336, 304, 272, 240, 208, 176, 144, 112, 80, 48,
                                                480, 448, 416, 384, 352, 320, 288, 256, 224, 192, 160, 128, 96, 64, 32, 0 };
            short i;
            short index = -1;

            // The loop does not break on a match, so if a value appeared more than once, the last
            // position would win.
            for (i = 0; i < OUT_ATTEN_LATCH.Length; i++)
            {
                if (OutputAttenLatch == OUT_ATTEN_LATCH[i])
                {
                    index = i;
                }
            }
            // Any latch value not in the table is rejected with an exception rather than mapped to
            // a nearest entry.
            if (index < 0)
            {
                throw new Exception("/nBad output atten latch value.");
            }
            // The position fits in a short because the table is far shorter than 32767 entries.
            return index;
        }
    }



    /// <summary>
    /// Public type whose accessors are all internal, so only code in the same assembly can read or
    /// set its metadata.
    /// </summary>
    public class ModuleCalData
    {
        #region Member Variables
        private string m_Name;      // Calibration Attribute
        private int m_ID;           // Calibration Attribute
        private int m_VersionNumber;    // Calibration Attribute
        private DateTime m_Timestamp;   // Calibration Attribute
        private int m_SizeInBytes;      // Calibration Attribute
        /// <summary>
        /// Element count kept alongside the byte size; nothing in this class ties the two together
        /// or checks them against each other.
        /// </summary>
        private int m_NumbElements;
        #endregion

        #region Properties
        internal string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }
        internal int ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
        internal int VersionNumber
        {
            get { return m_VersionNumber; }
            set { m_VersionNumber = value; }
        }
        internal DateTime Timestamp
        {
            get { return m_Timestamp; }
            set { m_Timestamp = value; }
        }
        internal int SizeInBytes
        {
            get { return m_SizeInBytes; }
            set { m_SizeInBytes = value; }
        }
        internal int NumbElements
        {
            get { return m_NumbElements; }
            set { m_NumbElements = value; }
        }
        #endregion
    }
}
