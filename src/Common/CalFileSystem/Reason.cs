namespace Agilent.PXIeRf.Common.CalFileSystem
{
	/// <summary>
	/// A description of the reason for a calibration data source being chosen.
	/// </summary>
	public enum Reason
	{
		/// <summary>
		/// The requested source was used.
		/// </summary>
		AsRequested = 0,
		/// <summary>
		/// The factory cal is not available.
		/// </summary>
		FactoryNotAvailable = 1,
		/// <summary>
		/// The user file is not available.
		/// </summary>
		UserNotAvailable = 2,
		/// <summary>
		/// The factory data is incompatible.
		/// </summary>
		FactoryIncompatible = 3,
		/// <summary>
		/// The user file is incompatible.
		/// </summary>
		UserIncompatible = 4,
		/// <summary>
		/// There was an error reading the requested file.
		/// </summary>
		ErrorReadingRequested = 5
	}
}
