using System;
using Keysight.ModularInstruments.Core.DspLib;

namespace Agilent.PXIeRf.Common
{
    /// <summary>
    /// This enumeration specifies the valid alignment setups for the Synthesizer.
    /// </summary>
    /// <remarks>
    /// The Synthesizer alignment setup is required to accomplish the
    /// calibration of the Synthesizer.
    /// </remarks>
    public enum SynthesizerAlignmentSetups
    {
        /// <summary>
        /// This value specifies that the RF output be terminated in the system
        /// characteristic impedance (normally resulting in a return loss better
        /// than 20 dB) before calibration is to be carried out.  No other test
        /// equipment need be connected.
        /// </summary>
        AllTerminated = 0,

        /// <summary>
        /// This value specifies that an RF power meter attached to Synthesizer RF
        /// Output 1A be used for determining the output power of the Synthesizer
        /// during calibration.
        /// </summary>
        PowerMeter1A,

        /// <summary>
        /// This value specifies that an RF power meter attached to Synthesizer RF
        /// Output 1B be used for determining the output power of the Synthesizer
        /// during calibration.
        /// </summary>
        PowerMeter1B,

        /// <summary>
        /// This value specifies that an RF power meter attached to Synthesizer RF
        /// Output 2A be used for determining the output power of the Synthesizer
        /// during calibration.
        /// </summary>
        PowerMeter2A,

        /// <summary>
        /// This value specifies that an RF power meter attached to Synthesizer RF
        /// Output 2B be used for determining the output power of the Synthesizer
        /// during calibration.
        /// </summary>
        PowerMeter2B,

        /// <summary>
        /// This value specifies that an IQ receiver attached to Synthesizer RF
        /// Output 1A be used for determining the output power of the Synthesizer
        /// during calibration.
        /// </summary>
        /// <remarks>
        /// When this value is selected, a system receiver module must also be
        /// selected via the <see cref="PxiSystem.SystemReceiverModuleInfo"/>
        /// property.  Additionally, the synthesizer output should be
        /// terminated in either a power sensor or power splitter.
        /// </remarks>
        Receiver1A,

        /// <summary>
        /// This value specifies that an IQ receiver attached to Synthesizer RF
        /// Output 2A be used for determining the output power of the Synthesizer
        /// during calibration.
        /// </summary>
        /// <remarks>
        /// When this value is selected, a system receiver module must also be
        /// selected via the <see cref="PxiSystem.SystemReceiverModuleInfo"/>
        /// property.  Additionally, the synthesizer output should be
        /// terminated in either a power sensor or power splitter.
        /// </remarks>
        Receiver2A
    }

    /// <summary>
    /// This enumeration specifies the valid alignment setups for the RF Output.
    /// </summary>
    /// <remarks>
    /// The RF Output alignment setup is required to accomplish the
    /// calibration of the RF Output.
    /// </remarks>
    public enum RfOutputAlignmentSetups
    {
        /// <summary>
        /// This value specifies that a power meter is to be used to measure the
        /// the output of the RF Output during calibration.
        /// </summary>
        PowerMeterOnly = 0,

        /// <summary>
        /// This value specifies that both a power meter and a system receiver are
        /// to be used to measure the the output of the RF Output during calibration.
        /// </summary>
        /// <remarks>
        /// When this value is selected, a system receiver module must also be
        /// selected via the <see cref="PxiSystem.SystemReceiverModuleInfo"/>
        /// property.
        /// </remarks>
        PowerMeterAndReceiver
    }

    /// <summary>
    /// This enumeration specifies the valid alignment setups for the Modulator.
    /// </summary>
    /// <remarks>
    /// The Modulator alignment setup is required to accomplish the
    /// calibration of the Modulator.
    /// </remarks>
    public enum ModulatorAlignmentSetups
    {
        /// <summary>
        /// This value specifies that a power meter is to be used to measure the
        /// the output of the Modulator during calibration.
        /// </summary>
        PowerMeterOnly = 0,

        /// <summary>
        /// This value specifies that an IQ receiver is to be used to measure the
        /// the output of the Modulator during calibration.
        /// </summary>
        ReceiverOnly
    }

    /// <summary>
    /// This enumeration specifies the valid alignment setups for the Down Converter.
    /// </summary>
    /// <remarks>
    /// The Down Converter alignment setup is required to accomplish the
    /// calibration of the Down Converter.
    /// </remarks>
    public enum DownConverterAlignmentSetups
    {
        /// <summary>
        /// This value specifies that the Down Converter be terminated through the
        /// mtestation switch matrix in the system characteristic impedance
        /// (normally resulting in a return loss better than 20 dB) before
        /// calibration is to be carried out. The Down Converter will read the
        /// noise-floor of the receiver to use to adjust consecutive measurements.
        /// </summary>
        DirectConnection = 0,

        /// <summary>
        /// This value specifies that the Down Converter be connected to the
        /// switch matrix that is connected to a synthesizer that generates a
        /// calibrated carrier frequency for the calibration process.
        /// </summary>
        PowerSplitter
    }

    /// <summary>
    /// This enumeration specifies the location of stored calibration information.
    /// </summary>
    public enum CalStorageLocations
    {
        /// <summary>
        /// This value specifies that calibration data is stored at the user level.
        /// </summary>
        User = 0,

        /// <summary>
        /// This value specifies that calibration data is stored in the factory.
        /// </summary>
        Factory
    }
}
