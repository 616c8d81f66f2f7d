using System;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Attribute to describe alignment methods.
    /// By default, Regular alignments are set to IsTest = false, 
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class AlignmentMethodAttribute : Attribute
    {
        /// <summary>
        /// Description used to report status when the method is what is being run.
        /// </summary>
        private String description;

        /// <summary>
        /// Stays 0 for the constructors that take no step.
        /// </summary>
        private uint sequenceCount;
        /// <summary>
        /// A public field, so it can also be set as a named argument in the attribute usage, for
        /// example [AlignmentMethod("Gain", 2, IsTest = true)].
        /// </summary>
        public bool IsTest;

        /// <summary>
        /// Description used to tag alignments.
        /// </summary>
        public String Description
        {
            get { return description; }
            set { description = value;} 
        }

        /// <summary>
        /// Sequence number for this alignment.
        /// </summary>
        public uint SequenceNumber
        {
            get { return sequenceCount; }
            set { sequenceCount = value; }
        }

        #region ctor and public interface

        /// <summary>
        /// Alignment Method attribute constructor that describes the alignment type.
        /// </summary>
        /// <param name="_description"></param>
        public AlignmentMethodAttribute(String _description)
        {
            description = _description;
            IsTest = false;
        }

        /// <summary>
        /// Alignment Method attribute constructor that describes the alignment type
        /// and identify which step is currently executing.
        /// </summary>
        /// <param name="_description"></param>
        /// <param name="_step"></param>
        public AlignmentMethodAttribute(String _description, uint _step)
        {
            description = _description;
            sequenceCount = _step;
            IsTest = false;
        }

        /// <summary>
        /// Alignment Method attribute constructor that describes the alignment type
        /// and identify which step is currently executing.
        /// When the alignment is a test, use IsTest to true.
        /// </summary>
        /// <param name="_description"></param>
        /// <param name="isTest"></param>
        public AlignmentMethodAttribute(String _description, bool isTest)
        {
            // SequenceNumber stays 0 with this constructor. If a step is needed, set
            // SequenceNumber as a named argument.
            description = _description;
            IsTest = isTest;
        }

        #endregion
    }
}
