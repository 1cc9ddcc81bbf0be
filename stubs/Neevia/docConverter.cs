// Stand-in for the Neevia Document Converter, a host program that can't be had here: its COM
// interop type with the members the service calls (nothing here creates one; Mono has no COM),
// and, run as a program, what its installer leaves behind: the registry value PATH under
// HKLM\SOFTWARE\Neevia.Com\docConverterPro and the folders DEF_FOLDERS\IN and DEF_FOLDERS\ERROR.
// Usage: Neevia.exe INSTALL_FOLDER
using System;
using System.IO;
using Microsoft.Win32;

namespace Neevia
{
    public interface docConverter
    {
        int timeOut { get; set; }
        void setParameter(string name, string value);
        void setParserParameter(string parser, string name, string value);
        int submitFileEx(string inputFile, string outputFolder, string errorFolder, string backupFolder);
        int checkStatusEx(string inputFile, string outputFolder, string errorFolder);
        void doSleep(int milliseconds);
        int extractPDFpages(string inputFile, string outputFile, int firstPage, int lastPage);
    }

    internal static class Installer
    {
        private static void Main(string[] args)
        {
            var path = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(Path.Combine(path, "DEF_FOLDERS", "IN"));
            Directory.CreateDirectory(Path.Combine(path, "DEF_FOLDERS", "ERROR"));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Neevia.Com\docConverterPro"))
                key.SetValue("PATH", path);
            Console.WriteLine("Neevia Document Converter folders at " + path);
        }
    }
}
