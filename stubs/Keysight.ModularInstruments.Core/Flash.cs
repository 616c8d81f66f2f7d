// Stand-in for Keysight's core library (Keysight.ModularInstruments.Core.Flash): only what the cal support library
// uses. MemoryFlash stands in for the module's flash chip (a device): it keeps its blocks in memory, erased to 0xFF.
using System;
using System.IO;

namespace Keysight.ModularInstruments.Core.Flash
{
    /// <summary>A block number of a module's flash.</summary>
    public enum FlashBlocks
    {
    }

    public abstract class AbstractFlash
    {
        public abstract int BlockSize { get; }

        public abstract void Read(long address, byte[] buffer, int offset, int count);

        public abstract void Write(long address, byte[] buffer, int offset, int count);

        public FlashMemRegion OpenRegion(uint startBlock, uint numBlocks)
        {
            return new FlashMemRegion((long)startBlock * BlockSize, (long)numBlocks * BlockSize);
        }
    }

    /// <summary>The bytes of a run of blocks of a flash.</summary>
    public class FlashMemRegion
    {
        public FlashMemRegion(long startAddress, long length)
        {
            StartAddress = startAddress;
            Length = length;
        }

        public long StartAddress { get; }

        public long Length { get; }
    }

    /// <summary>The flash chip, in memory: every byte reads 0xFF until it is written.</summary>
    public class MemoryFlash : AbstractFlash
    {
        private readonly byte[] mMemory;
        private readonly int mBlockSize;

        public MemoryFlash(int blockSize, int numBlocks)
        {
            mBlockSize = blockSize;
            mMemory = new byte[blockSize * numBlocks];
            for (int i = 0; i < mMemory.Length; i++)
                mMemory[i] = 0xFF;
        }

        public override int BlockSize
        {
            get { return mBlockSize; }
        }

        public override void Read(long address, byte[] buffer, int offset, int count)
        {
            Buffer.BlockCopy(mMemory, (int)address, buffer, offset, count);
        }

        public override void Write(long address, byte[] buffer, int offset, int count)
        {
            Buffer.BlockCopy(buffer, offset, mMemory, (int)address, count);
        }
    }

    /// <summary>A seekable stream over a run of blocks of a flash.</summary>
    public class FlashStream : Stream
    {
        private readonly AbstractFlash mFlash;
        private readonly FlashMemRegion mRegion;
        private readonly FileAccess mAccess;
        private long mPosition;

        public FlashStream(AbstractFlash flash, int startBlock, int numBlocks, FileAccess access)
        {
            mFlash = flash;
            mRegion = flash.OpenRegion((uint)startBlock, (uint)numBlocks);
            mAccess = access;
        }

        public override bool CanRead
        {
            get { return (mAccess & FileAccess.Read) != 0; }
        }

        public override bool CanWrite
        {
            get { return (mAccess & FileAccess.Write) != 0; }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override long Length
        {
            get { return mRegion.Length; }
        }

        public override long Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (!CanRead)
                throw new NotSupportedException("The flash stream was not opened for reading.");
            count = (int)Math.Max(0, Math.Min(count, Length - mPosition));
            mFlash.Read(mRegion.StartAddress + mPosition, buffer, offset, count);
            mPosition += count;
            return count;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite)
                throw new NotSupportedException("The flash stream was not opened for writing.");
            if (mPosition + count > Length)
                throw new IOException("Write past the end of the flash region.");
            mFlash.Write(mRegion.StartAddress + mPosition, buffer, offset, count);
            mPosition += count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            switch (origin)
            {
                case SeekOrigin.Begin:
                    mPosition = offset;
                    break;
                case SeekOrigin.Current:
                    mPosition += offset;
                    break;
                default:
                    mPosition = Length + offset;
                    break;
            }
            return mPosition;
        }

        public override void Flush()
        {
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("A flash region has a fixed length.");
        }
    }

    /// <summary>Writes byte arrays one after another to a flash stream.</summary>
    public class FlashStreamWriter
    {
        private readonly Stream mStream;

        public FlashStreamWriter(Stream stream)
        {
            mStream = stream;
        }

        public void Write(byte[] data)
        {
            mStream.Write(data, 0, data.Length);
        }
    }
}
