using System;

namespace Agilent.PXIeRf.Common
{
    /// <summary>Base type for options passed to an alignment.</summary>
    [Serializable]
    public abstract class AlignmentOptionsBase
    {
        /// <summary>
        /// Protected so that only derived option types can be constructed.
        /// </summary>
        protected AlignmentOptionsBase()
        {
        }
    }
}
