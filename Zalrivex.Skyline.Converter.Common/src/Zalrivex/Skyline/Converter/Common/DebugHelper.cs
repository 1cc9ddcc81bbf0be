using System;
using System.Text;
using System.IO;

namespace Zalrivex.Skyline.Converter.Common
{
    /// <summary>
    /// Helper class to log to text files.
    /// </summary>
    public class DebugHelper
    {
        /// <summary>
        /// Shared by all logging calls so file creation, rollover and appends from many threads do
        /// not interleave.
        /// </summary>
        private static readonly object syncObject = new object();

        private static string _errorlogPath = string.Empty;
        #region Public Methods
        /// <summary>
        /// Insures that log file is created if doesn't already exist.  
        /// Log file size control, if necessary, to the max size allowed ex: 2 MB.
        /// </summary>
        /// <param name="filename">Name of the file to use to log messages to i.e: Bounceback.txt</param>
        /// <returns>True or false depending on outcome of operation</returns>
        public static bool CreateLogFile(string filename)
        {
            lock (syncObject)
            {
                // The log folder is fixed; every file name is resolved under it.
                var dir = new DirectoryInfo(@"C:\Skyline\Logfiles");
                if (!dir.Exists)
                {
                    try
                    {
                        dir.Create();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                var filePath = dir.FullName + Path.DirectorySeparatorChar + filename;
                var file = new FileInfo(filePath);
                if (!file.Exists)
                {
                    try
                    {
                        // OpenOrCreate with a banner only when the file did not exist; an existing
                        // file is size-checked instead.
                        using (var fs = new FileStream(file.FullName, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            using (var sw = new StreamWriter(fs, Encoding.UTF8))
                            {
                                sw.WriteLine(DateTime.Now + "\t**************************");
                                sw.WriteLine(DateTime.Now + "\tSkyline Debug file created");
                                sw.WriteLine(DateTime.Now + "\t**************************");
                                sw.Flush();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
                else
                {
                    // C# locks are re-entrant, so calling here while holding syncObject does not
                    // deadlock.
                    CheckLogfileSize(filename);
                }
                return true;
            }
        }

        private static void CheckLogfileSize(string filename)
        {

            // Figure out the filename and path
            var filePath = Path.Combine(@"C:\Skyline\Logfiles", filename);
            // The rolled file keeps the base name with .old. Example: NeeviaHelper.txt rolls to
            // NeeviaHelper.old.
            var oldFileName = Path.GetFileNameWithoutExtension(filePath) + ".old";
            var oldFilePath = Path.Combine(@"C:\Skyline\Logfiles", oldFileName);

            if (!File.Exists(filePath))
            {
                // Re-enters CreateLogFile, which only calls back here when the file exists, so
                // this recursion ends after one step. A file that cannot be created has no size
                // to check.
                if (CreateLogFile(filename) == false)
                    return;
            }
            var file = new FileInfo(filePath);
            var fileOld = new FileInfo(oldFilePath);
                
            // Check the size of the file currently in use to determine if it must be rolled over to an ".old" filename.
            if (file.Length > 2097152) // 2 MB
            {
                try
                {
                    if (fileOld.Exists) // delete old
                    {
                        fileOld.Delete();
                    }
                    // move
                    File.Copy(filePath, oldFilePath);
                    file.Delete();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the message parameter to the filename provided at the default log folder.
        /// </summary>
        /// <param name="message">Message to write to the log file</param>
        /// <param name="filename">Name of the file to log to i.e. TaskScheduler.txt</param>
        public static void LogMessage(string message, string filename)
        {
            lock (syncObject)
            {
                var filePath = Path.Combine(@"C:\Skyline\Logfiles", filename);
                // Checked before each write, so a rolled-over file is recreated by the Append open
                // below without a banner.
                CheckLogfileSize(filename);
               
                try
                {
                    using (var fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                    {
                        using (var sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            try
                            {
                                sw.WriteLine(DateTime.Now + "\t" + message);
                            }
                            catch (Exception ex)
                            {
                                // Any failures are logged to EventLog.
                                EventLogHelper.WriteEventLog("Unexpected error " + ex.Message, "LogMessage", ConverterEnums.ErrLogType.Error);
                                // The message that could not be written goes to the event log so
                                // it is not lost.
                                EventLogHelper.WriteEventLog(message, "LogMessage", ConverterEnums.ErrLogType.Information);
                            }
                            
                            sw.Flush();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Covers failures opening the file, such as a missing folder or a lock from
                    // another process.
                    EventLogHelper.WriteEventLog("Unexpected error " + ex.Message, "LogMessage", ConverterEnums.ErrLogType.Error);
                }
            }
        }

        /// <summary>
        /// Writes the message parameter to the filename provided at the default log folder.
        /// </summary>
        /// <param name="message">Message to write to the log file</param>
        /// <param name="filename">Name of the file to log to i.e. TaskScheduler.txt</param>
        /// <param name="source">Name of the source for any event log error messages</param>
        public static void LogMessage(string message, string filename, string source)
        {
            lock (syncObject)
            {
                var filePath = Path.Combine(@"C:\Skyline\Logfiles", filename);
                // Same rollover as the two-argument overload; source only changes the event log
                // entry name for the error.
                CheckLogfileSize(filename);
                try
                {
                    using (var fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                    {
                        using (var sw = new StreamWriter(fs, Encoding.UTF8))
                        {
                            try
                            {
                                sw.WriteLine(DateTime.Now + "\t" + message);
                            }
                            catch (Exception ex)
                            {
                                // Any failures are logged to EventLog.
                                EventLogHelper.WriteEventLog("Unexpected error " + ex.Message, source, ConverterEnums.ErrLogType.Error);
                                EventLogHelper.WriteEventLog(message, "LogMessage", ConverterEnums.ErrLogType.Information);
                            }

                            sw.Flush();
                        }
                    }
                }
                catch (Exception ex)
                {
                    EventLogHelper.WriteEventLog("Unexpected error " + ex.Message, source, ConverterEnums.ErrLogType.Error);
                }
            }
        }
        #endregion
    }
}
