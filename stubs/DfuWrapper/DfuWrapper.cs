// Stand-in for the DFU flashing library that drives the unit's USB DFU bootloader, which is not
// available to this project. It talks to no device: Upgrade checks that the file exists and reads it
// through in the background, reporting progress up to 100; ExitDFU and EraseAll answer true.
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace App
{
    public class DfuWrapper
    {
        private string _currDFUName;
        private volatile int _progress;

        /// <summary>
        /// Percent of the last Upgrade's file read through.
        /// </summary>
        public int Progress
        {
            get { return _progress; }
        }

        public unsafe sbyte* CurrDFUName
        {
            set { _currDFUName = new string(value); }
        }

        public unsafe bool Upgrade(sbyte* path)
        {
            string file = new string(path);
            _progress = 0;
            if (!File.Exists(file)) return false;
            Task.Run(() =>
            {
                using (FileStream stream = File.OpenRead(file))
                {
                    byte[] block = new byte[1024];
                    while (stream.Read(block, 0, block.Length) > 0)
                    {
                        _progress = (int)(stream.Position * 99 / stream.Length);
                        Thread.Sleep(5);
                    }
                }
                _progress = 100;
            });
            return true;
        }

        public bool ExitDFU()
        {
            return true;
        }

        public bool EraseAll()
        {
            return true;
        }
    }
}
