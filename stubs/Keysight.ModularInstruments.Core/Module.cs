// Stand-in for Keysight's core library (Keysight.ModularInstruments.Core.Breckenridge.Module): the base class of a
// module driver, with only the members that the cal support library calls. The driver that derives from it runs its
// own alignment and hands its boards (each with its flash) to this base.
using Keysight.ModularInstruments.Core.Flash;
using Keysight.ModularInstruments.Core.Utility;

namespace Keysight.ModularInstruments.Core.Breckenridge.Module
{
    public abstract class CommonModule
    {
        private readonly Board[] mBoards;

        protected CommonModule(string moduleName, params Board[] boards)
        {
            ModuleName = moduleName;
            mBoards = boards;
        }

        public string ModuleName { get; }

        public ErrorLog ErrorLog { get; } = new ErrorLog();

        public Board GetBoard(int index)
        {
            return mBoards[index];
        }

        public abstract void RunAlignment(object calibrationManager, int setup);
    }

    public class Board
    {
        public Board(AbstractFlash flash, string serialNumber)
        {
            Flash = flash;
            BoardInfo = new BoardInfo(serialNumber);
        }

        public AbstractFlash Flash { get; }

        public BoardInfo BoardInfo { get; }
    }

    public class BoardInfo
    {
        public BoardInfo(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }
    }
}
