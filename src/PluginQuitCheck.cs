/*
 * Manages an empty marker file in a chosen directory. SetupFile records the directory and creates
 * the file, UninstallFile deletes it, and the static CheckTheFile tests whether it exists.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace QuataVik
{
    public class PluginQuitCheck
    {
        static private string _fileName = "zero.checkFile";
        string _directoryPath;
        public PluginQuitCheck()
        {
        }
        public void SetupFile( string directoryPath )
        {
            _directoryPath = directoryPath;
            System.IO.Directory.CreateDirectory(_directoryPath);
            // Create returns an open stream, so closing it at once leaves an empty file with no
            // handle held.
            System.IO.File.Create(string.Format("{0}\\{1}", _directoryPath, _fileName)).Close();
        }
        public void UninstallFile()
        {
            // Relies on the directory stored by SetupFile, so SetupFile must run first on this
            // instance.
            System.IO.File.Delete(string.Format("{0}\\{1}", _directoryPath, _fileName));
        }
        public static bool CheckTheFile(string directoryPath)
        {
            return System.IO.File.Exists(string.Format("{0}\\{1}", directoryPath, _fileName));
        }
    }
}
