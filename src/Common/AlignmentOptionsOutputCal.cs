/*
 * Holds four boolean settings for the output calibration alignment, passed around as an
 * AlignmentOptionsBase, and gives each a fixed starting value when constructed.
 */
using System.Reflection;

namespace Agilent.PXIeRf.Common
{
    /// <summary>Options for the output calibration alignment.</summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class AlignmentOptionsOutputCal : AlignmentOptionsBase
    {
        private bool mOption1;

        /// <summary>
        /// Defaults alternate: Option1 and Option3 start false, while Option2 and Option4 start
        /// true.
        /// </summary>
        internal AlignmentOptionsOutputCal()
        {
            Option1 = false;
            Option2 = true;
            Option3 = false;
            Option4 = true;
        }

        internal bool Option1
        {
            get { return mOption1; }
            set { mOption1 = value; }
        }

        internal bool Option2 { get; set; }

        internal bool Option3 { get; set; }

        internal bool Option4 { get; set; }
    }
}
