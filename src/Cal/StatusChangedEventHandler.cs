namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// Delgate that implements a method used by the <see cref="AlignExec.CallSubscriberStatusUpdate"/>
    /// method.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="StatusEventArgs"/> instance containing the event data.</param>
    public delegate void StatusChangedEventHandler(object sender, StatusEventArgs e);


	/// <summary>
	/// This enumeration specifies where the given RF Source is getting it's levelling data from.
	/// </summary>
    internal enum WhereFrom
    {
		/// <summary>
		/// The return level source is from a default value (as set by the places in the code that
		/// set the correction tables when no other values are available or designated)
		/// </summary>
		DEFAULT = 0,
		/// <summary>
		/// The return level source is from the factory cal file.
		/// </summary>
		FACTORY_CAL,
		/// <summary>
		/// The return level source is from the user cal file.
		/// </summary>        
		USER_CAL,
		/// <summary>
		/// The return level source is from an alignment run in this session.
		/// </summary>        
		ALIGNMENT,
		/// <summary>
		/// The return level source is from a file.
		/// </summary>        
		FILE,
    }
}
