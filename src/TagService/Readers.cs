/*
 * Exposes entry points of the native EasyBook_Rfid.dll for reader status, tag reads, EAS get and
 * set, data writes and initialization, and reader sound. Each returns an int, passes results back
 * through ref or StringBuilder arguments, and targets reader 1 unless readerNo is given.
 */
using System.Text;

using System.Runtime.InteropServices;

namespace TagService
{
    public static class Readers
    {
        [DllImport(@"EasyBook_Rfid.dll")]
        public static extern int IsReaderOnline(ref int stateOk, int readerNo = 1);

        /// <summary>
        /// The native code writes tag data into this StringBuilder, limited by its capacity.
        /// </summary>
        [DllImport(@"EasyBook_Rfid.dll")]
        public static extern int RfidReadDataByCfgPtr(ref int tagsCount, StringBuilder data, int readerNo = 1, int fullDm = 0, int eas = 0, int readTypeId = -1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASGetPtr(StringBuilder uid, ref byte value, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidEASSetPtr(StringBuilder uid, byte value, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidDM15WritePtr(StringBuilder uid, StringBuilder dm, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int RfidDM15InitPtr(StringBuilder uid, byte aTypeUsage, int readerNo = 1);

        [DllImport("EasyBook_Rfid.dll")]
        public static extern int ReaderSound(int timeOut, int other, int count, int readerNo = 1);
    }
}
