/*
 * A device I/O contract: send bytes with retries, either reading a reply or not, or read data
 * alone.
 */
using Microsoft.Win32.SafeHandles;

namespace QuavaVex.Services.DAO {
    internal interface ISafeFileHandleDAO {

        byte[] SendDataWithReturn(byte[] outBytes, int retries);
        bool SendDataNoRead(byte[] outBytes, int retries);
        byte[] ReadData();
    }
}
