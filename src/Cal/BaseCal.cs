using System;
using System.Reflection;
using Keysight.ModularInstruments.Core.Utility.Log;
using Agilent.ModularInstruments.PXIeRf.Cal;
using Agilent.ModularInstruments.PXIeRf.Cal.Flash;
using System.Collections.Generic;
using Common = Agilent.PXIeRf.Common;

namespace Agilent.ModularInstruments.PXIeRf.Cal
{
    /// <summary>
    /// The abstract base class from which all the specific cal types are derived
    /// </summary>
    [Serializable]
    public abstract class BaseCal
    {
        /// <summary>
        /// NonSerialized fields are runtime state and are not part of the serialized cal data.
        /// LoadCalFromLocation sets DataSource and Selected after loading.
        /// </summary>
        [NonSerialized]
        public bool Selected;               // Is the target selected for flash writing

        [NonSerialized]
        public CalDataSources DataSource;
        [NonSerialized]
        public Common.CalFileSystem.Reason Reason;    // why the flash FS has deemed this type out of date

        public string Name { get; set; }
        public int ID { get; protected set; }
        public int Version { get; set; }
        public DateTime TimeStamp { get; set; }
        public int DataSize { get; set; }
        [NonSerialized]
        protected readonly ILogger mLogger = LogManager.RootLogger;

        [NonSerialized]
        public Common.AlignmentOptionsBase mAlignOptions = null;

        public Common.AlignmentOptionsBase AlignOptions
        {
            get { return mAlignOptions; }
            set { mAlignOptions = value; }
        }

        /// <summary>
        /// Static, so all cal objects share it. The constructor fills it from the singleton the
        /// first time any cal is created.
        /// </summary>
        [NonSerialized]
        public static AlignMgr AlignMgr;

        protected BaseCal()
        {
            if (AlignMgr == null)
            {
                AlignMgr = AlignMgr.GetAlignMgrInstance;
            }
        }

        // virtual methods
        public abstract System.Collections.Generic.List<Object> CalData();
        public abstract bool SetState(System.Collections.Generic.List<Object> calData, CalDataSources location, bool forceWrite);

        // internal methods
        internal virtual Byte[] Serialize()
        { throw new Exception("NotImplemented"); }

        /// <summary>
        /// Builds a cal object of type T, either default-constructed or deserialized from file ID
        /// in targetFileSystem. T must derive from BaseCal. For non-default locations, T must also
        /// declare a static Deserialize method taking a byte array.
        /// </summary>
        internal static BaseCal LoadCalFromLocation(CalDataSources location, CalFileSystem targetFileSystem,
                                                            Type T, int ID, string name)
        {
            // The Default cal is just a placeholder.  We call the BaseCal default
            // constructor which sets all the necessary configuration defaults.
            BaseCal baseCalObj;

            if (location == CalDataSources.Default)
            {
                // NonPublic together with DeclaredOnly allows a non-public parameterless
                // constructor declared on T itself.
                baseCalObj = (BaseCal)T.InvokeMember(null,
                            BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic |
                            BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null);

                baseCalObj.DataSource = CalDataSources.Default;
                // No file data backs a default object, so its size is 0.
                baseCalObj.DataSize = 0;
            }
            else                // marshal the raw byte data  to the appropriate baseCalObj derived type - as indicated by T
            {
                // A failed read throws CalFileDataException instead of returning null.
                if (!targetFileSystem.GetFileData(ID, out Byte[] deSerialBuff))
                {
                    throw new CalFileDataException(String.Format("Unable to Load file: {0} {1} due to file data corruption.\n\r", targetFileSystem.Name, name));
                }
                try
                {
                    // invoke the generics static Deserialize() function
                    baseCalObj = (BaseCal)T.InvokeMember("Deserialize",
                        BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                            null, null, new object[] { deSerialBuff });
                }
                catch (Exception e)
                {
                    // Reflection wraps exceptions thrown by Deserialize, so the inner message is
                    // reported when one is present.
                    throw new CalFileDataException("Unable to deserialize cal file " + name + ". " + (e.InnerException == null ? e.Message : e.InnerException.Message));
                }

                // A null from Deserialize is returned as is. Otherwise DataSize is taken from the
                // file system's size for ID, not from the deserialized object.
                if (baseCalObj != null) // if deserial fails - we should not fall into this block
                {
                    baseCalObj.DataSource = location;
                    baseCalObj.Selected = false;
                    // store the baseCalObj.DataSize from the header
                    baseCalObj.DataSize = targetFileSystem.GetFileSize(ID);
                }
            }
            return baseCalObj;
        }
    };
}
