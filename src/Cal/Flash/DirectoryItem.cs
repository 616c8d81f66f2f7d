/*
 * Base for fixed-size directory records in calibration flash. Each record starts with a 28-byte
 * common block: a structure-version Int32, a 16-byte MD5 hash and an 8-byte DateTime from
 * ToBinary, which subclasses extend with their own fields. Reading takes one slot of
 * MaxSizeOfDirectoryItem bytes from the stream's current position. It treats 0xFF in the first
 * four bytes as unprogrammed flash and parses further only when the stored version equals
 * DirectoryStructureVersion. Writing copies fields into a caller's byte array with BitConverter,
 * in host byte order, advancing a ref offset.
 */
using System;
using System.IO;
using System.Text;
using Keysight.ModularInstruments.Core.Flash;

namespace Agilent.ModularInstruments.PXIeRf.Cal.Flash
{
    abstract class DirectoryItem
    {
        protected DateTime mTimeLastModified = System.DateTime.MinValue;
        /// <summary>
        /// Fixed at 16 bytes; the MD5Hash setter copies into this buffer and serialization writes
        /// all 16 bytes.
        /// </summary>
        protected byte[] mMD5Hash = new byte[16];
        /// <summary>
        /// Starts true and is set by each read; an object built with the parameterless constructor
        /// keeps true.
        /// </summary>
        private bool m_bFlashIsUnprogrammed = true;
        /// <summary>
        /// Set true only by a read whose version matches and never reset to false.
        /// </summary>
        private bool m_bStructureVersionMatch = false;
        

        public abstract int DirectoryStructureVersion
        {
            get;
        }
        public abstract int MaxSizeOfDirectoryItem
        {
            get;
        }

        /* Children are responsible for layering a set of fields on top of this base implementation ... you need to call ReadFromNV_CommonItems() and then add additional deserialization operations */
        protected abstract void ReadFromNVStorage(Stream reader);

        public DateTime TimeLastModified
        {
            get
            {
                return mTimeLastModified;
            }
            protected set
            {
                mTimeLastModified = value;
            }
        }

        public byte[] MD5Hash
        {
            get
            {
                return mMD5Hash;
            }
            set
            {
                // Copies into the existing buffer, so a longer value throws ArgumentException from
                // BlockCopy and a shorter one leaves the remaining bytes as they were; the getter
                // returns the buffer itself, so callers can change it.
                System.Buffer.BlockCopy(value, 0, mMD5Hash, 0, value.Length);
            }
        }

        public bool FlashIsUnProgrammed
        {
            get
            {
                return m_bFlashIsUnprogrammed;
            }
        }


        public DirectoryItem(Stream flashReader)
        {
            // C# runs field initializers before constructor bodies, so mMD5Hash already exists
            // when the override fills it, but the subclass's own constructor body has not run yet.
            ReadFromNVStorage(flashReader);
        }

        public DirectoryItem()
        {
        }

        /// <summary>
        /// Returns true only when the slot is programmed and its version matches, with offset then
        /// at 28, just past the common block. Otherwise it returns false with offset 0 for
        /// unprogrammed flash, or 4 after a version mismatch; bytes holds the raw slot either way.
        /// </summary>
        protected bool ReadFromNV_CommonItems(Stream reader, out byte[] bytes, out int arrayOffset)
        {
            int offset = 0;
            bool bReadFromFlashIsValid = false;
            byte[] dirItem = ReadDirectoryItemContentsFromNV(reader);

            /* See if the space was all F's */
            m_bFlashIsUnprogrammed = IsFlashUnProgrammed(dirItem);

            if (this.FlashIsUnProgrammed == false)
            {
                /* Check for a matching header structure on the NV read deserialized byte array */
                if (this.DirectoryStructureVersion == ParseFromArray_Int32(dirItem, ref offset))
                {
                    m_bStructureVersionMatch = true;
                    bReadFromFlashIsValid = true;

                    /* Deserialize the data into the fields & properties */
                    ParseFromArray_Bytes(dirItem, mMD5Hash, ref offset);
                    this.mTimeLastModified = this.ParseFromArray_DateTime(dirItem, ref offset);
                }
            }

            bytes = dirItem;
            arrayOffset = offset;

            return bReadFromFlashIsValid;
        }



        /// <summary>
        /// Virtual with a ref offset; the subclass overloads call it and then append their fields
        /// at the advanced offset. Example: starting at 0x80, the offset ends at 0x80 + 28 = 0x9C.
        /// </summary>
        public virtual void SerializeToByteArray(byte[] byteArray, ref int flashRegionOffset)
        {
            CopyToByteArray_Int32(this.DirectoryStructureVersion, byteArray, ref flashRegionOffset);
            CopyToByteArray_Bytes(mMD5Hash, byteArray, ref flashRegionOffset);
            CopyToByteArray_DateTime(mTimeLastModified, byteArray, ref flashRegionOffset);
        }

        void ValidateFlashRegionOffset(int flashRegionOffset)
        {
            /* This should always be true since we are using directories of known sizes */
            /* Occassionally we need to find where a bug exists */
            if (flashRegionOffset % this.MaxSizeOfDirectoryItem != 0)
            {
                throw new Exception(String.Format("The flash region offset for a directory item: 0x{0:x} must be a multiple of 0x{1:x}.",
                                    flashRegionOffset, this.MaxSizeOfDirectoryItem));
            }
        }

        public bool MatchesDirectoryStructureVersionInFlash
        {
            get
            {
                return this.m_bStructureVersionMatch;
            }
        }

        /* NOTE: reader needs to already be set to the proper offset to pass into here */
        protected byte[] ReadDirectoryItemContentsFromNV(Stream reader)
        {
            byte[] dirItem = new byte[MaxSizeOfDirectoryItem];
            // Stream.Read may return fewer bytes than asked; only a zero-byte read, as at end of
            // stream, is treated as erased, and a short read leaves the rest of the buffer zeroed.
            int bytesRead = reader.Read(dirItem, 0, MaxSizeOfDirectoryItem);

            if (bytesRead == 0)
            {
                /* Simulate erasure */
                for (int i = 0; i < dirItem.Length; ++i)
                {
                    dirItem[i] = 0xFF;
                }
            }

            return dirItem;
        }



        /* Determins if the flash was unprogrammed vs flash was erased */
        bool IsFlashUnProgrammed(byte[] byteArray)
        {
            // Only the first four bytes, where the structure version sits, are tested, so a slot
            // whose version field reads 0xFFFFFFFF counts as unprogrammed whatever follows; a null
            // array also counts as unprogrammed.
            bool isUnprogrammed = true;

            if (byteArray == null)
            {
                return isUnprogrammed;
            }

            for (int i = 0; i < 4; i++)
            {
                /* Return early if anything didn't match the 0xFFFFFFFF */
                if (byteArray[i] != 0xFF)
                {
                    isUnprogrammed = false;
                    break;
                }
            }

            return isUnprogrammed;
        }

        protected void WriteToFlash_DateTime(FlashStreamWriter flashWriter, DateTime time)
        {
            // ToBinary packs ticks and Kind into 8 bytes; ParseFromArray_DateTime reverses it with
            // DateTime.FromBinary.
            byte[] dateTime = BitConverter.GetBytes(time.ToBinary());
            flashWriter.Write(dateTime);
        }

        protected void CopyToByteArray_Int32(int value, byte[] array, ref int arrayOffset)
        {
            byte[] value32;

            value32 = BitConverter.GetBytes(value);
            System.Buffer.BlockCopy(value32, 0, array, arrayOffset, value32.Length);

            arrayOffset += value32.Length;
        }

        protected void CopyToByteArray_DateTime(DateTime dt, byte[] array, ref int arrayOffset)
        {
            byte[] value64;

            value64 = BitConverter.GetBytes(dt.ToBinary());
            System.Buffer.BlockCopy(value64, 0, array, arrayOffset, value64.Length);

            arrayOffset += value64.Length;
        }

        protected void CopyToByteArray_Bytes(byte[] bytes, byte[] array, ref int arrayOffset)
        {
            System.Buffer.BlockCopy(bytes, 0, array, arrayOffset, bytes.Length);

            arrayOffset += bytes.Length;
        }

        protected int ParseFromArray_Int32(byte[] array, ref int offset)
        {
            int value;
            int valueLength = 4;

            // Host byte order, matching what CopyToByteArray_Int32 writes on the same machine.
            value = BitConverter.ToInt32(array, offset);
            offset += valueLength;

            return value;
        }

        protected DateTime ParseFromArray_DateTime(byte[] array, ref int offset)
        {
            long lvalue;
            int lvalueLength = 8;

            lvalue = BitConverter.ToInt64(array, offset);

            offset += lvalueLength;

            return DateTime.FromBinary(lvalue);
        }

        /* Copy all of the bytes from src into dest (dest.Length determines the number of bytes, starting at srcOffset to parse) */
        protected void ParseFromArray_Bytes(byte[] src, byte[] dest, ref int srcOffset)
        {
            // The number of bytes copied comes from dest.Length, 16 for the MD5 buffer.
            System.Buffer.BlockCopy(src, srcOffset, dest, 0, dest.Length);
            srcOffset += dest.Length;
        }

        protected byte[] ParseFromArray_Bytes(byte[] src, int bytesToParse, ref int srcOffset)
        {
            // Allocates a fresh array of bytesToParse bytes, copies into it and advances srcOffset
            // by the same amount.
            byte[] dest = new byte[bytesToParse];

            System.Buffer.BlockCopy(src, srcOffset, dest, 0, bytesToParse);

            srcOffset += bytesToParse;

            return dest;
        }
    }
}
