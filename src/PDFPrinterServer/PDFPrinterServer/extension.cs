/*
 * Holds one plugin: the file type it serves, the executable to run, and the argument text placed
 * before the file name and before the printer name. Print joins these into a single command line.
 */
using System.IO;

namespace PDFPrinterServer
{
    public class extension
    {
        public string type { get; private set; }
        public string path { get; private set; }
        public string beforeFileName { get; private set; }
        public string beforePrinterName { get; private set; }

        public extension(string _type, string _path, string _paramsBeforeFile, string _paramsBeforePrinter)
        {
            type = _type;
            path = _path;
            beforeFileName = _paramsBeforeFile;
            beforePrinterName = _paramsBeforePrinter;
        }

        public void changeWhole(string _type, string _path, string _paramsBeforeFile, string _paramsBeforePrinter)
        {
            type = _type;
            path = _path;
            beforeFileName = _paramsBeforeFile;
            beforePrinterName = _paramsBeforePrinter;
        }

        /// <summary>
        /// A relative path, such as a bare program name, is checked against the current directory.
        /// </summary>
        public bool Check()
        {
            if (File.Exists(path))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
