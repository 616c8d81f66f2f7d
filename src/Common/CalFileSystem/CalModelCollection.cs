/*
 * Manages a fixed, ID-indexed array of calibration models and moves them between the module's
 * factory and user flash areas, a disk file, and freshly constructed defaults. Each load or write
 * opens a Cal.Flash.CalFileSystem over streams built for the chosen source, refreshes that
 * source's per-ID "file present" flags, works through the models marked Selected, and then closes
 * the file system. Opening a file system also switches which presence array is "current active",
 * so every open must be followed by UpdateCalFilesPresent before another source is opened. Loaded
 * cal models replace the old instances in the array, while the old instance still supplies ID,
 * name, version, type and selection. Subclasses supply the model array and presence arrays and
 * override the loaded-models notification.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Keysight.ModularInstruments.Core.Breckenridge.Module;
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Utility;
using Cal = Agilent.ModularInstruments.PXIeRf.Cal;

namespace Agilent.PXIeRf.Common.CalFileSystem
{
	/// <summary>
	/// Abstract base that is its own enumerator, so every GetEnumerator call resets and hands out
	/// the same shared index over the model array.
	/// </summary>
	public abstract class CalModelCollection : IEnumerator, IEnumerable
	{
		#region Protected Fields

		/// <summary>
		/// Indexed by each model's ID (see AddCalModel), so array position and file ID are the same
		/// number throughout this class.
		/// </summary>
		protected Cal.BaseCal[] mCalModelCollection;
		/// <summary>
		/// Indices of monitored models that loaded successfully during the current LoadCalModels
		/// call, cleared at its start when monitoring is on.
		/// </summary>
		protected List<int>     mCalModelsLoaded                  = new List<int>(3);
		protected List<int>     mCalModelsMonitoredForLoading     = new List<int>(3);
		protected bool          m_bMonitorCalModelsLoaded;
		/// <summary>
		/// The presence arrays hold one flag per cal model ID: IsFilePresent indexes them by file
		/// ID and UpdateCalFilesPresent fills the active one up to its own length.
		/// </summary>
		protected bool[]        mCalFilesPresent_Factory;
		protected bool[]        mCalFilesPresent_User;
		protected bool[]        mCalFilesPresent_Disk;
		/// <summary>
		/// Aliases whichever of the three arrays above belongs to the file system most recently
		/// opened by OpenCalFileSystem.
		/// </summary>
		protected bool[]        mCalFilesPresent_CurrentActive;

		#endregion

		#region Private Fields

		private string         mFileAndPath               = String.Empty;
		/// <summary>
		/// Byte sizes are cached each time the matching file system is opened and stay 0 until
		/// then.
		/// </summary>
		private int            mFileSystemSizeFactory_Bytes;
		private int            mFileSystemSizeUser_Bytes;
		private int            mFileSystemSizeDisk_Bytes;
		private int            mStartBlock_FactoryCal;
		private int            mStartBlock_UserCal;
		private int            mNumBlocks;
		private CommonModule   mModuleBase;
		/// <summary>
		/// Never assigned, so it keeps the default false and the single-argument load, write and
		/// delete overloads always run with internal access rights switched off.
		/// </summary>
		private readonly bool  PublicAccessRightsOnly;
		private int            m_IEnumerableIndex = -1;
		private IErrorLog      errorLog;
		/// <summary>
		/// Set by PowerUpInitCalModels and handed back by ResolveAssembly for RF Source assemblies.
		/// </summary>
		private Assembly       mDefaultAssembly;

		#endregion

		#region Constructors

		/// <summary>
		/// Factory and user cal live at different flash start blocks but share numBlocks; the error
		/// log is captured from the module once, here.
		/// </summary>
		internal CalModelCollection (CommonModule pmb, int FactoryCal_StartBlock, int UserCal_StartBlock, int numBlocks)
		{
			mModuleBase = pmb;
			mStartBlock_FactoryCal = FactoryCal_StartBlock;
			mStartBlock_UserCal = UserCal_StartBlock;
			mNumBlocks = numBlocks;
			errorLog = mModuleBase.ErrorLog;
		} // end CalModelCollection()

		#endregion

		#region Accessor methods
		public int CalModelCount
		{
			get { return mCalModelCollection.Length; }
		}

		/// <summary>
		/// Counts the factory flags as of the last factory refresh, so it only reflects flash after
		/// a factory file system has been opened and scanned.
		/// </summary>
		public int NumFactoryCalFilesPresent
		{
			get { 
				int factoryFileCnt = 0;

				for (int i = 0; i < CalModelCount; i++) 
				{
					if (mCalFilesPresent_Factory[i])
						factoryFileCnt++;
				}
				return factoryFileCnt; 
			}
		}

		/// <summary>
		/// Path used both as the disk file and as the file-system name when the File source is
		/// chosen.
		/// </summary>
		internal string FileAndPath
		{
			get { return mFileAndPath; }
			set { mFileAndPath = value; }
		}

		/// <summary>
		/// When false, models still holding default data are skipped by the add path of
		/// WriteCalModels.
		/// </summary>
		internal bool AllowDefaultWrites { get; set; }

		#endregion

		#region Internal methods

		/// <summary>
		/// Default and Align are rejected with ArgumentException; for the others the size cached by
		/// the last open is returned, or 0 if that source was never opened.
		/// </summary>
		internal Int32 FileSystemSize(Cal.CalDataSources fileSystem)
		{
			Int32 size = 0;
			ThrowArgumentExceptionOnInvalidChoice(Cal.CalDataSources.Default | Cal.CalDataSources.Align, "FileSystemSize of ", fileSystem);
			switch (fileSystem) 
			{
				case Agilent.ModularInstruments.PXIeRf.Cal.CalDataSources.Factory: 
					size = mFileSystemSizeFactory_Bytes;
					break;
				case Agilent.ModularInstruments.PXIeRf.Cal.CalDataSources.User:
					size = mFileSystemSizeUser_Bytes;
					break;
				case Agilent.ModularInstruments.PXIeRf.Cal.CalDataSources.File:
					size = mFileSystemSizeDisk_Bytes;
					break;

			}
			return size;
		}

		internal bool LoadCalModels(Cal.CalDataSources LoadSource)
		{
			return LoadCalModels(LoadSource, PublicAccessRightsOnly);
		}

		internal bool DeleteCalModels(Cal.CalDataSources fileSystem)
		{
			return DeleteCalModels(fileSystem, PublicAccessRightsOnly);
		}

		internal bool WriteCalModels(Cal.CalDataSources fileSystem)
		{
			return WriteCalModels(fileSystem, PublicAccessRightsOnly);
		}
		/// <summary>
		/// A null model reports not present instead of throwing.
		/// </summary>
		internal bool FilePresent(Cal.BaseCal calModel, Cal.CalDataSources fileSystem)
		{
			return calModel != null && IsFilePresent(calModel.ID, fileSystem);
		}

		internal bool FilePresent(int fileID, Cal.CalDataSources fileSystem)
		{
			return IsFilePresent(fileID, fileSystem);
		}

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			this.Reset();
			return this;
		}
		#endregion

		#region IEnumerator Members
		/// <summary>
		/// Advances first, then compares, so the first call moves from -1 to 0; once the index
		/// reaches Length it returns false, and Current at that point would be out of range.
		/// </summary>
		public bool MoveNext()
		{
			bool returnStatus = true;
			m_IEnumerableIndex++;
			if (m_IEnumerableIndex >= this.mCalModelCollection.Length)
				returnStatus = false;
			return returnStatus;
		}
		                                         
		public object Current
		{
			get { return this.mCalModelCollection[m_IEnumerableIndex]; }
		}

		public void Reset()
		{
			m_IEnumerableIndex = -1; // reset index value to start from beginning.     
		}
		#endregion    

		#endregion

		#region Internal Methods
		/// <summary>
		/// Without internal rights Default is also rejected, so only Factory, User and File can be
		/// loaded; Align is refused either way. Example: invalid = Align|Default = 8|1 = 9 and
		/// LoadSource Default = 1 gives 1 &amp; 9 = 1, so it throws.
		/// </summary>
		internal bool LoadCalModels(Cal.CalDataSources LoadSource, bool bInternalAccessRights)
		{
			bool returnStatus = true;
			bool calLoadStatus = true;
			if (this.m_bMonitorCalModelsLoaded)
				this.mCalModelsLoaded.Clear();
			Cal.CalDataSources    invalid;
			invalid = Cal.CalDataSources.Align;
			if (bInternalAccessRights == false)
				invalid |= Cal.CalDataSources.Default;
			ThrowArgumentExceptionOnInvalidChoice (invalid, "LoadCalModels from", LoadSource);
			// The Default path rebuilds each selected model from its parameterless constructor and
			// touches no storage.
			if (LoadSource == Cal.CalDataSources.Default)
			{
				for (int i = 0; i < CalModelCount; i++)
				{
					if (mCalModelCollection[i].Selected)
					{
						calLoadStatus = LoadCalModelFromDefault(i);
						returnStatus &= calLoadStatus;
						if (calLoadStatus)
						{
							if (this.m_bMonitorCalModelsLoaded && this.mCalModelsMonitoredForLoading.Contains(i))
								this.mCalModelsLoaded.Add(i);
						}
					}
				}
			}
			else
			{
				Cal.Flash.CalFileSystem calFileSystem = OpenCalFileSystem(LoadSource, FileAccess.Read);
				// Refreshing presence before the loop makes FilePresent below read this source's
				// current contents.
				UpdateCalFilesPresent(calFileSystem);

				for (int i = 0; i < CalModelCount; i++)
				{
					// Unselected models and models with no file in this source are left unchanged
					// and do not count as failures.
					if (mCalModelCollection[i].Selected && FilePresent(i, LoadSource))
					{
						// A failure on one model is logged and turns the overall result false, but
						// the loop carries on with the remaining models.
						try 
						{
							calLoadStatus = LoadCalModelFromFileSystem(i, calFileSystem, LoadSource);
							returnStatus &= calLoadStatus;
						}
						catch (Exception e)
						{
							mModuleBase.ErrorLog.AddError (e);
							returnStatus = calLoadStatus = false;
						}
						if (calLoadStatus)
						{
							if (this.m_bMonitorCalModelsLoaded && this.mCalModelsMonitoredForLoading.Contains(i))
								this.mCalModelsLoaded.Add(i);
						}
					}
				}
				calFileSystem.Close();
			}
			// The base notification throws, so a subclass that turns monitoring on must override
			// it.
			if (this.m_bMonitorCalModelsLoaded && this.mCalModelsLoaded.Count > 0)
				NotifySubscriberOfCalModelsLoaded();
			return returnStatus; 
		}

		internal bool WriteCalModels(Cal.CalDataSources fileSystem, bool bInternalAccessRights)
		{
			// Both public entry points share one private routine that differs only in whether
			// selected models are added or removed.
			return this.WriteCalModels(fileSystem, bInternalAccessRights, CalModelCollection.WriteAction.addCheckedFiles);
		}

		internal bool DeleteCalModels(Cal.CalDataSources fileSystem, bool bInternalAccessRights)
		{
			return this.WriteCalModels(fileSystem, bInternalAccessRights, CalModelCollection.WriteAction.deleteCheckedFiles);
		}
		#endregion

		#region Protected methods

		protected Cal.BaseCal CalModelGet(int calFileID)
		{  
			return mCalModelCollection[calFileID];
		}

		/// <summary>
		/// Same lookup as CalModelGet, exposed as an indexer for subclasses.
		/// </summary>
		protected Cal.BaseCal this[int fileID]
		{
			get
			{
				return mCalModelCollection[fileID];
			}
		}

		/// <summary>
		/// Both file systems are opened and scanned before any model loads, because each open
		/// switches the active presence array and the scan right after it fills the correct one.
		/// Models with no usable file keep their current instance.
		/// </summary>
		protected void PowerUpInitCalModels(Assembly defaultAssembly)
		{
			mDefaultAssembly = defaultAssembly;

			Cal.Flash.CalFileSystem factory = OpenCalFileSystem(Cal.CalDataSources.Factory, FileAccess.Read);
			UpdateCalFilesPresent(factory);

			Cal.Flash.CalFileSystem user = OpenCalFileSystem(Cal.CalDataSources.User, FileAccess.Read);
			UpdateCalFilesPresent(user);

			for (int i=0; i<mCalModelCollection.Length; i++)
			{
				LoadCalModelFromPreferences(i, factory, user);
			}

			factory.Close();
			user.Close(); 
		}

		/// <summary>
		/// The model's ID decides its slot, so IDs must lie inside the array, and a second model
		/// with the same ID overwrites the first.
		/// </summary>
		protected void AddCalModel(Cal.BaseCal calModel)
		{
			mCalModelCollection[calModel.ID] = calModel;
		}


		protected virtual void NotifySubscriberOfCalModelsLoaded()
		{
			// subclasses should override as needed
			throw new Exception("Method 'NotifySubscriberOfCalModelsLoaded()' is not implemented.");
		}

		#endregion

		#region Private methods

		private enum WriteAction
		{
			deleteCheckedFiles = 0,
			addCheckedFiles
		}

		/// <summary>
		/// Without internal rights Factory is also refused, leaving User and File writable; Default
		/// and Align are always refused. Example: invalid = 1|8|2 = 11, fileSystem User = 4, 4
		/// &amp; 11 = 0, so the write goes ahead.
		/// </summary>
		private bool WriteCalModels(Cal.CalDataSources fileSystem, bool bInternalAccessRights, WriteAction deleteOrAdd)
		{
			Cal.CalDataSources    invalid;
			invalid = Cal.CalDataSources.Default | Cal.CalDataSources.Align;
			if (bInternalAccessRights == false)
				invalid |= Cal.CalDataSources.Factory;
			ThrowArgumentExceptionOnInvalidChoice (invalid, "Writing to", fileSystem);

			bool wtStatus = true;
			Cal.Flash.CalFileSystem calFileSystem = OpenCalFileSystem(fileSystem, FileAccess.Write);

			for (int i=0; i<CalModelCount; i++)
			{
				if (mCalModelCollection[i].Selected)
				{
					if (deleteOrAdd == WriteAction.addCheckedFiles)
					{
                        // A model whose data is still the constructed default is written only when
                        // AllowDefaultWrites is set.
                        if (mCalModelCollection[i].DataSource != Cal.CalDataSources.Default || AllowDefaultWrites)
						    wtStatus &= calFileSystem.Add(mCalModelCollection[i]);
					}
					else
						wtStatus &= calFileSystem.Remove(i);
				}
			}

			try 
			{
				// Changes are only staged by Add and Remove until this call; a storage failure is
				// logged and reported as false, and presence is refreshed either way.
				calFileSystem.WriteToNvStorage();
			}
			catch (Exception e)
			{
				mModuleBase.ErrorLog.AddError (e);
				wtStatus = false;
			}
			UpdateCalFilesPresent(calFileSystem);
			calFileSystem.Close();
			calFileSystem.Close();
			
			return wtStatus;
		}

		private Cal.Flash.CalFileSystem OpenCalFileSystem(Cal.CalDataSources desiredFileSystem, FileAccess readOrWrite) 
		{
			return OpenCalFileSystem(desiredFileSystem, readOrWrite, false, false);
		}

		/// <summary>
		/// Both caller overloads pass false for the last two flags, so Factory and User always go
		/// to flash and only File uses a disk path.
		/// </summary>
		private Cal.Flash.CalFileSystem OpenCalFileSystem(Cal.CalDataSources desiredFileSystem, FileAccess readOrWrite, bool bCreateEmptyDirectory, bool bUseDefaultDiskFile) 
		{
			Stream rdStream = null;
			Stream wrStream = null;
			bool bWriting = false;
			if (readOrWrite == FileAccess.Write)
				bWriting = true;

			string calareaName, fileName;

			switch (desiredFileSystem)
			{
				case Cal.CalDataSources.Factory:
					calareaName = this.mModuleBase.ModuleName + "_FactoryCal";
					if (bUseDefaultDiskFile)
					{
						// create file streams for diskfile with the default name CalWriter uses
						fileName = CreateDefaultDiskFileName(@"Factory");
						CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
					}
					else
					{
						// create filestreams for actual Flash
						CreateFlashFileStreams(this.mStartBlock_FactoryCal, this.mNumBlocks, bWriting, out rdStream, out wrStream);
					}
					// Side effect relied on by UpdateCalFilesPresent: the active presence array
					// now follows this source.
					mCalFilesPresent_CurrentActive = mCalFilesPresent_Factory;
					break;
				case Cal.CalDataSources.User:
					calareaName = this.mModuleBase.ModuleName + "_UserCal";
					if (bUseDefaultDiskFile)
					{
						// create file streams for diskfile with the default name CalWriter uses
						fileName = CreateDefaultDiskFileName(@"User");
						CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
					}
					else
					{
						// create filestreams for actual Flash
						CreateFlashFileStreams(this.mStartBlock_UserCal, this.mNumBlocks, bWriting, out rdStream, out wrStream);
					}
					mCalFilesPresent_CurrentActive = mCalFilesPresent_User;
					break;
				case Cal.CalDataSources.File:
					calareaName = this.mFileAndPath;
					CreateDiskFileStreams(this.mFileAndPath, bWriting, out rdStream, out wrStream);
					mCalFilesPresent_CurrentActive = mCalFilesPresent_Disk;
					break;
				default:
					// Default and Align have no backing storage and end up here.
					throw new Cal.CalFileSystemException(string.Format("GetCalFileSystem '{0}' Not a valid file system choice.", Enum.GetName(typeof(Cal.CalDataSources), desiredFileSystem) ));
			}

			Cal.Flash.CalFileSystem returnCalFilesystem = new Cal.Flash.CalFileSystem(rdStream, wrStream, calareaName, bCreateEmptyDirectory, errorLog);

			// Caches the size reported by the newly built file system for FileSystemSize.
			switch (desiredFileSystem)
			{
				case Cal.CalDataSources.Factory:
					mFileSystemSizeFactory_Bytes = returnCalFilesystem.FileSystemSize;
					break;
				case Cal.CalDataSources.User:
					mFileSystemSizeUser_Bytes = returnCalFilesystem.FileSystemSize;
					break;
				case Cal.CalDataSources.File:
					mFileSystemSizeDisk_Bytes = returnCalFilesystem.FileSystemSize;
					break;
			}

			return returnCalFilesystem;
		}

		private void CreateFileStreams(Cal.CalDataSources desiredFileSystem, out Stream rdStream, out Stream wrStream, bool bWriting, bool bUseDefaultDiskFile)
		{
			string fileName;
			string calareaName;
			switch (desiredFileSystem)
			{
				case Cal.CalDataSources.Factory:
					calareaName = this.mModuleBase.ModuleName + "_FactoryCal";
					if (bUseDefaultDiskFile)
					{
						// create file streams for diskfile with the default name CalWriter uses
						fileName = CreateDefaultDiskFileName(@"Factory");
						CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
					}
					else
					{
						// create filestreams for actual Flash
						CreateFlashFileStreams(this.mStartBlock_FactoryCal, this.mNumBlocks, bWriting, out rdStream, out wrStream);
					}
					mCalFilesPresent_CurrentActive = mCalFilesPresent_Factory;
					break;
				case Cal.CalDataSources.User:
					calareaName = this.mModuleBase.ModuleName + "_UserCal";
					if (bUseDefaultDiskFile)
					{
						// create file streams for diskfile with the default name CalWriter uses
						fileName = CreateDefaultDiskFileName(@"User");
						CreateDiskFileStreams(fileName, bWriting, out rdStream, out wrStream);
					}
					else
					{
						// create filestreams for actual Flash
						CreateFlashFileStreams(this.mStartBlock_UserCal, this.mNumBlocks, bWriting, out rdStream, out wrStream);
					}
					mCalFilesPresent_CurrentActive = mCalFilesPresent_User;
					break;
				case Cal.CalDataSources.File:
					calareaName = this.mFileAndPath;
					CreateDiskFileStreams(this.mFileAndPath, bWriting, out rdStream, out wrStream);
					mCalFilesPresent_CurrentActive = mCalFilesPresent_Disk;
					break;
				default:
					throw new Cal.CalFileSystemException(string.Format("GetCalFileSystem '{0}' Not a valid file system choice.", Enum.GetName(typeof(Cal.CalDataSources), desiredFileSystem) ));
			}
		}

		/// <summary>
		/// Flash on board 0 is used; the write stream exists only when writing, otherwise the file
		/// system gets null for it.
		/// </summary>
		private void CreateFlashFileStreams(int flashStartBlock, int numBlocks, bool bWriting, out Stream rdStream, out Stream wrStream)
		{
			rdStream = new FlashStream(mModuleBase.GetBoard(0).Flash, flashStartBlock, numBlocks, FileAccess.Read);
			if (bWriting)
				wrStream = new FlashStream(mModuleBase.GetBoard(0).Flash, flashStartBlock, numBlocks, FileAccess.Write);
			else
				wrStream = null;
		}
		
		private void CreateDiskFileStreams(string fileName, bool bWriting, out Stream rdStream, out Stream wrStream)
		{
			// OpenOrCreate with ReadWrite creates an empty file when none exists, and when writing
			// the one stream serves as both read and write stream.
			rdStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
			if (bWriting)
				wrStream = rdStream;
			else
				wrStream = null;
		}

		/// <summary>
		/// Tests flag bits, so any bit shared between choice and InvalidOptions throws, and the
		/// message names the choice via Enum.GetName.
		/// </summary>
		private void ThrowArgumentExceptionOnInvalidChoice(Cal.CalDataSources InvalidOptions, string prefix, Cal.CalDataSources choice)
		{
			if ((choice & InvalidOptions) != 0)
			{
				throw new ArgumentException(string.Format(" {0}'{1}' is not allowed.", prefix, Enum.GetName(typeof(Cal.CalDataSources), choice)));
			}
		}


		private bool IsFilePresent(int fileID, Cal.CalDataSources fileSystem)
		{
			bool[] calFilesPresent = null;

			// Only the upper bound is checked here; an ID at or past CalModelCount throws
			// ArgumentException.
			if (fileID >= CalModelCount)
				throw new ArgumentException("Parameter passed in for fileID was not a valid fileID.");

			switch (fileSystem)
			{
				case Cal.CalDataSources.Factory:
					calFilesPresent = mCalFilesPresent_Factory;
					break;
				case Cal.CalDataSources.User:
					calFilesPresent = mCalFilesPresent_User;
					break;
				case Cal.CalDataSources.File:
					calFilesPresent = mCalFilesPresent_Disk;
					break;
				default:
					// Default and Align have no presence arrays.
					throw new ArgumentException("Parameter passed for CalDataSources was invalid.");
			}
			return calFilesPresent[fileID];
		}

		/// <summary>
		/// User cal wins over factory cal. If the user load throws, a warning is logged and factory
		/// is tried; if it returns false because deserialization produced null, factory is tried
		/// without a warning. If factory also fails, the model keeps its current instance.
		/// </summary>
		private void LoadCalModelFromPreferences(int i, Cal.Flash.CalFileSystem factory, Cal.Flash.CalFileSystem user)
		{
			Cal.BaseCal calModel = mCalModelCollection[i];
			if (FilePresent(calModel, Cal.CalDataSources.User))
			{
				try 
				{
					if (LoadCalModelFromFileSystem(i, user, Cal.CalDataSources.User))
						return;
				}
				catch (Exception e)
				{
					string warning = e.Message;
					if (FilePresent(calModel, Cal.CalDataSources.Factory))
						warning += Environment.NewLine + "Will attempt to load from Factory Cal.";
					mModuleBase.ErrorLog.AddWarning(warning);
				}
			}
			if (FilePresent(calModel, Cal.CalDataSources.Factory))
			{
				try 
				{
					LoadCalModelFromFileSystem(i, factory, Cal.CalDataSources.Factory);
				}
				catch (Exception e) 
				{
					string warning = e.Message + Environment.NewLine + "Will use default Cal.";
					mModuleBase.ErrorLog.AddWarning(warning);
				}
							
			}
		}


		/// <summary>
		/// Reflection calls the runtime type's own parameterless constructor, public or not, so
		/// each cal model type needs one; the result records Default as source, zero data size and
		/// the old selection.
		/// </summary>
		private bool LoadCalModelFromDefault(int collectionIndex)
		{
			Cal.BaseCal oldCalModel = mCalModelCollection[collectionIndex];
			Cal.BaseCal newCalModel;
			Type t = oldCalModel.GetType();

			try 
			{
				newCalModel = (Cal.BaseCal)t.InvokeMember(null,
					BindingFlags.DeclaredOnly | 
					BindingFlags.Public | 
					BindingFlags.NonPublic | 
					BindingFlags.Instance | 
					BindingFlags.CreateInstance, 
					null,
					null, 
					null);
			}
			catch (Exception e)
			{
				// The original exception is kept as the inner exception.
				throw new Exception(string.Format("Failure calling default Cal Model constructor for {0}.  {1}", oldCalModel.Name, e.Message), e);
			}

			newCalModel.DataSource = Cal.CalDataSources.Default;
			newCalModel.Selected = oldCalModel.Selected;
			newCalModel.DataSize = 0;
			
			mCalModelCollection[collectionIndex] = newCalModel;
			return true;
		}

		#endregion

		/// <summary>
		/// The caller owns the returned file system and must close it; Default yields null and
		/// Align throws.
		/// </summary>
		internal Cal.Flash.CalFileSystem GetFileSystem(Cal.CalDataSources location)
		{

			Cal.Flash.CalFileSystem calFileSystem;
			switch (location)
			{
				case Cal.CalDataSources.Factory:
					calFileSystem = OpenCalFileSystem(Cal.CalDataSources.Factory, FileAccess.Read);
					break;
				case Cal.CalDataSources.User:
					calFileSystem = OpenCalFileSystem(Cal.CalDataSources.User, FileAccess.Read);
					break;
				case Cal.CalDataSources.File:
					calFileSystem = OpenCalFileSystem(Cal.CalDataSources.File, FileAccess.Read);
					break;
				case Cal.CalDataSources.Align:
					throw new Exception("Unsupported location for filesystem");
				case Cal.CalDataSources.Default:
					calFileSystem = null;
					break;
				default:
					throw new Exception("Unexpected file system location");
			}

			if (calFileSystem != null)
					UpdateCalFilesPresent(calFileSystem);

			return calFileSystem;
		}

		/// <summary>
		/// Writes into whichever array the last OpenCalFileSystem selected, setting each flag from
		/// whether the file system holds that ID as a key.
		/// </summary>
		private void UpdateCalFilesPresent(Cal.Flash.CalFileSystem calFileSystem)
		{
			for (int i=0; i<mCalFilesPresent_CurrentActive.Length; i++)
			{
				this.mCalFilesPresent_CurrentActive[i] = calFileSystem.ContainsKey(i);
			}
		}

		/// <summary>
		/// Writes the bytes to "readData" or "writeData" in the current directory, replacing any
		/// existing file of that name.
		/// </summary>
		internal static void WriteToFile(bool read, byte[] fileData)
		{
			string filename;
			if (read == true)
				filename = "readData";
			else
				filename = "writeData";
			FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
			fileStream.Write(fileData, 0, fileData.Length);
			fileStream.Close();
		}

		/// <summary>
		/// Default and Align return false without opening anything. For other sources the file
		/// system is closed in finally, and exceptions from opening, adding or writing still reach
		/// the caller.
		/// </summary>
		internal bool WriteCalToLocation(Cal.BaseCal cal, Cal.CalDataSources location)
		{
			bool ret;
            Cal.Flash.CalFileSystem calFileSystem = null;

			switch (location)
			{
				case Cal.CalDataSources.Default:
				case Cal.CalDataSources.Align:
					ret = false;
					break;
				default:
					try 
					{
						calFileSystem = OpenCalFileSystem(location, FileAccess.Write);
						ret = calFileSystem.Add(cal);
						calFileSystem.WriteToNvStorage();
						UpdateCalFilesPresent(calFileSystem);
					}
					finally 
					{
						if (calFileSystem != null)
							calFileSystem.Close();
					}
					break;
			}
			return ret;
		}

		// Cal Model types are resolved while deserializing cal files.  The RF Source assembly and
		// its product variants resolve to the default assembly; any other assembly resolves to a
		// loaded assembly of the same name, preferring the same version as the executing assembly.
		private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			// The short name is everything before the first comma of the full assembly name.
			var shortAssemblyName = args.Name.Split(new string[] {","}, StringSplitOptions.None)[0];
			var appDomainAssemblies = AppDomain.CurrentDomain.GetAssemblies();

			// Names matching this pattern are redirected whatever version they ask for.
			if ((shortAssemblyName == "Agilent.PXIeRf.RfSource") ||
                System.Text.RegularExpressions.Regex.IsMatch(shortAssemblyName, @"Agilent\.PXIeRf\.G\d+"))
				// return the default assembly, or the executing assembly if no default was given
				return mDefaultAssembly ?? Assembly.GetExecutingAssembly();

			// Find the same version the executing assembly is using
			var assemblyMatchFwVersion = Assembly.GetExecutingAssembly().FullName.Split(new string[] { "," }, StringSplitOptions.None)[1];
			foreach (var a in appDomainAssemblies)
			{
				var assemblyParts = a.FullName.Split(new string[] { "," }, StringSplitOptions.None);
				if (shortAssemblyName == assemblyParts[0] && assemblyMatchFwVersion == assemblyParts[1])
				{
					return a;
				}
			}

			// No exact matches?  Take the first loaded assembly with the same name...
			return appDomainAssemblies.Where((assembly) => { return shortAssemblyName == assembly.FullName.Split(new string[] {","}, StringSplitOptions.None)[0]; }).FirstOrDefault() ?? mDefaultAssembly;
		}

		/// <summary>
		/// Throws on corrupt data, a deserialization failure or a version mismatch, and leaves the
		/// array unchanged in those cases; returns false only when Deserialize returns null.
		/// </summary>
		private bool LoadCalModelFromFileSystem(int collectionIndex, Cal.Flash.CalFileSystem calFileSystem, Cal.CalDataSources source)
		{
			byte[] fileData;
			Cal.BaseCal oldCalModel = mCalModelCollection[collectionIndex];
            if (calFileSystem.GetFileData(oldCalModel.ID, out fileData) == false)
            {
				throw new Cal.CalFileDataException(string.Format("Unable to Load file: {0} {1} due to file data corruption.\n\r", calFileSystem.Name, oldCalModel.Name));
            }

			var t = oldCalModel.GetType();
			Cal.BaseCal newCalModel;

			// lazy assembly loading... hook into assembly resolution on the next call to load BaseCal Model Type
			AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            
			try 
			{
				// Calls a static Deserialize taking the file bytes on the model's runtime type.
				newCalModel = (Cal.BaseCal)t.InvokeMember("Deserialize", 
				    BindingFlags.Public | 
				    BindingFlags.NonPublic | 
				    BindingFlags.Static | 
				    BindingFlags.InvokeMethod, 
				    null, 
				    null, 
				    new Object[]{fileData}); 
			}
			catch (Exception e)
			{
				// Reflection wraps a throw inside Deserialize in an outer exception, so the inner
				// message is preferred.
				var ex = e.InnerException ?? e;
				throw new Cal.CalFileDataException("Unable to deserialize cal file " + oldCalModel.Name + ". " + ex.Message);
			}
			finally 
			{
				AppDomain.CurrentDomain.AssemblyResolve -= ResolveAssembly;
			}
                

			// The version is checked after deserialization, so a mismatched file is rejected even
			// if it deserialized. Example: code version 3 and file version 2 throw
			// CalFileVersionException.
			int calCodeVersion = oldCalModel.Version;
			int calFileVersion = calFileSystem.GetFileVersion(oldCalModel.ID);

			if (calCodeVersion != calFileVersion)
			{
				throw new Cal.CalFileVersionException("Incompatible cal file version.  File " + oldCalModel.Name + 
					" version is " + calFileVersion.ToString() + ", expected " + calCodeVersion.ToString() + ". ");
			}

			if (newCalModel != null)
			{
				newCalModel.DataSource = source;
				newCalModel.Selected   = oldCalModel.Selected;
				newCalModel.DataSize   = calFileSystem.GetFileSize(oldCalModel.ID);
				
				mCalModelCollection[collectionIndex] = newCalModel;
				return true;
			}
				
			return false;
		}
		
		/// <summary>
		/// Drops the last character of the module name, then adds the board 0 serial number and the
		/// kind. Example: module "ABC1", serial "S9" and "User" give "ABC_S9_User.cal"; an empty
		/// module name makes Substring throw.
		/// </summary>
		private string CreateDefaultDiskFileName(string FactoryOrUser)
		{
			string CalWriterDefaultFileName;
            CalWriterDefaultFileName = this.mModuleBase.ModuleName;
			CalWriterDefaultFileName = CalWriterDefaultFileName.Substring(0, CalWriterDefaultFileName.Length - 1);
			CalWriterDefaultFileName = CalWriterDefaultFileName + "_" + this.mModuleBase.GetBoard(0).BoardInfo.SerialNumber;
			CalWriterDefaultFileName = CalWriterDefaultFileName + "_" + FactoryOrUser + ".cal";
			return CalWriterDefaultFileName;
		}

    
	}
}
