using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// This container is used to process a double[] for alignment.
    /// The series and the args are processed separately.
    /// </summary>
    public class GraphData
    {
        /// <summary>
        /// Holds the series and its args as untyped objects, so callers must cast each back.
        /// </summary>
        public GraphData(Object series, Object args)
        {
            this.Series = series;
            this.Args = args;
        }

        public Object Series { get; set; }

        public Object Args { get; set; }
    }
}
