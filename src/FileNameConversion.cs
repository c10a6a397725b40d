/*
 * Converts Windows paths between short 8.3 form and long form by calling the kernel32
 * GetShortPathName and GetLongPathName functions, each with a 255-character buffer. The class
 * keeps no state, so the two methods can be called in any order.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace Evveto.GroupWise.SystemDiscovery
{
    public class FileNameConversion
    {
        [DllImport("kernel32.dll", EntryPoint = "GetLongPathName", CharSet = CharSet.Auto)]
        public static extern int GetLongPathName(
            [MarshalAs(UnmanagedType.LPTStr)] string path,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder longPath,
            int longPathLength);

        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto)]
        public static extern int GetShortPathName(
                [MarshalAs(UnmanagedType.LPTStr)] string path,
                [MarshalAs(UnmanagedType.LPTStr)] StringBuilder shortPath,
                int shortPathLength);


        public FileNameConversion()
        {

        }

        public string GetLongFileName(string shortFileName)
        {
            StringBuilder longBuffer = new StringBuilder(255);
            // The returned length is not checked, so the result is whatever text the call left in
            // the buffer, which starts out empty.
            GetLongPathName(shortFileName, longBuffer, longBuffer.Capacity);
            return longBuffer.ToString();
        }

        public string GetShortFileName(string longFileName)
        {
            StringBuilder shortBuffer = new StringBuilder(255);
            GetShortPathName(longFileName, shortBuffer, shortBuffer.Capacity);
            return shortBuffer.ToString();
        }
    }
}
