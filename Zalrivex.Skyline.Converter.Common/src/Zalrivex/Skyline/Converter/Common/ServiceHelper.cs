using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;
using System.Management;

namespace Zalrivex.Skyline.Converter.Common
{
    /// <summary>
    /// Summary description for ServiceHelper.
    /// </summary>
    public class ServiceHelper
    {
        /// <summary>
        /// Start the controlled service.
        /// </summary>
        /// <param name="serviceName"> The service name.</param>
        /// <param name="timeoutMilliseconds"></param>
        /// <returns>False when the service could not be started or did not reach Running in time</returns>
        public static bool StartService(string serviceName, int timeoutMilliseconds)
        {
            var controller = new ServiceController(serviceName);
            try
            {
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                // Start throws if the service is already running or cannot be found; the catch
                // below turns that into false.
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stop the controlled service.
        /// </summary>
        /// <param name="serviceName"> The service name.</param>
        /// <param name="timeoutMilliseconds"></param>
        /// <returns>False when the service could not be stopped or did not reach Stopped in time</returns>
        public static bool StopService(string serviceName, int timeoutMilliseconds)
        {
            var controller = new ServiceController(serviceName);
            try
            {
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);
                controller.Stop();
                // WaitForStatus throws System.ServiceProcess.TimeoutException if Stopped is not
                // reached in time; the catch turns that into false too.
                controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Restart the controlled service.
        /// </summary>
        /// <param name="serviceName"> The service name.</param>
        /// <param name="timeoutMilliseconds"></param>
        public static void RestartService(string serviceName, int timeoutMilliseconds)
        {
            var controller = new ServiceController(serviceName);
            try
            {
                var millisec1 = Environment.TickCount;
                var timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                // Only stops when needed, so a stopped service is simply started.
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }

                // count the rest of the timeout
                var millisec2 = Environment.TickCount;
                // Subtracts the time the stop took from the budget. Example: 30000 ms allowed,
                // stop took 12000 ms, so start gets 18000 ms. If stopping used more than the whole
                // budget the value goes negative, and the exception that follows is swallowed.
                timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds - (millisec2 - millisec1));

                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Check if service is currently running
        /// </summary>
        /// <param name="machineName">Machine name where the service is runnuing</param>
        /// <param name="serviceName">The service name</param>
        /// <returns>True if service is running, false if it is not.</returns>
        public static bool IsServiceRunning(string machineName, string serviceName)
        {
            var ret = false;

            // The only argument check here; an empty machine name is allowed and means the local
            // computer.
            if (string.IsNullOrEmpty(serviceName)) { throw new ArgumentException("Param cannot be null or empty!", "serviceName"); }

            var computer = string.IsNullOrEmpty(machineName) ? Environment.MachineName : machineName;

            var serviceControllers = ServiceController.GetServices(computer);

            // Service names are compared with ordinal, case-sensitive equality, so a name
            // differing only in case counts as not found.
            var searchServices = serviceControllers.Where(controller => controller.ServiceName == serviceName).ToList();

            // A missing service reports false rather than throwing, the same answer as a stopped
            // one.
            if (searchServices.Count == 0)
            {
                return false;
            }

            var foundService = searchServices[0];

            // Only Running counts; StartPending, Paused and the other states all return false.
            if (foundService.Status == ServiceControllerStatus.Running)
            {
                ret = true;
            }

            return ret;
        }
    }

    /// <summary>
    /// Class to control a process ex: iWebConvert32
    /// </summary>
    public static class ProcessHelper
    {
        // Local variables
        private static int processTimeout;

        /// <summary>
        /// Get the owner of a process to determine if it's impersonated (portal) or not (app).
        /// </summary>
        public static string GetProcessOwner(int processId)
        {
            // The id is an int, so the concatenated WQL query always holds a plain number.
            var query =
                "Select * From Win32_Process Where ProcessID = " + processId;
            var searcher =
                new ManagementObjectSearcher(query);
            var processList = searcher.Get();
            foreach (ManagementObject obj in processList)
            {
                // GetOwner fills the out parameters in place: index 0 receives the user and index
                // 1 the domain, which is why they are joined in reverse order below.
                var argList = new[] { string.Empty, string.Empty };
                var returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));
                // A non-zero return from GetOwner means the owner could not be read, so the loop
                // moves on and may end at the NO OWNER result.
                if (returnVal == 0)
                {
                    // return DOMAIN\user
                    return argList[1] + "\\" + argList[0];
                }
            }

            return "NO OWNER";
        }

        /// <summary>
        /// Attempt to kill the process specified by name and the number of minutes to wait.
        /// If a process exists by the same name that has been running longer than minutesRunning kill the process.
        /// </summary>
        /// <param name="processName">name of the process to attempt to kill</param>
        /// <param name="minutesRunning">If a process is running for these many minutes or more we kill it.  If 0 we kill now.</param>
        /// <returns>true if success false otherwise</returns>
        public static bool KillProcessByName(string processName, int minutesRunning)
        {
            processTimeout = minutesRunning;
            var processes = System.Diagnostics.Process.GetProcessesByName(processName);

            var killedAll = true;
            foreach (var proc in processes)
            {
                // Try to kill the process.
                try
                {
                    // Compares local times. Example: started 10:00 with minutesRunning 30, killed only
                    // after 10:30. With 0, any process already started is killed.
                    var timed = proc.StartTime.AddMinutes(minutesRunning) < DateTime.Now; // has it been running for the allotted time or more.

                    if (timed)
                    {
                        proc.Kill();
                    }
                }
                catch (Exception)
                {
                    // A process that exits or is inaccessible fails here; the later matching
                    // processes are still tried and false is returned.
                    killedAll = false;
                }
            }
            return killedAll;
        }

        /// <summary>
        /// Kill the process specified by name. Return true or false if we killed or don't find the process.
        /// </summary>
        /// <param name="processName">name of the process to attempt to kill</param>
        /// <returns>true if success false otherwise</returns>
        public static bool KillProcessByNameNow(string processName)
        {
            var processes = System.Diagnostics.Process.GetProcessesByName(processName);
            var foundIt = false;
            foreach (var proc in processes)
            {
                // We found an active process with this name. Kill it now. One that has already
                // exited or cannot be killed is left to the recount below.
                try
                {
                    proc.Kill();
                }
                catch (Exception)
                {
                }
                foundIt = true;
            }
            if (foundIt)
            {
                // Kill only requests termination; the pause gives the processes time to exit
                // before the recount below.
                System.Threading.Thread.Sleep(5000);
            }
            var procsAfter = System.Diagnostics.Process.GetProcessesByName(processName);
            // True also when no process by that name existed to begin with.
            if (procsAfter.Length == 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Class to interact with Neevia iServer32 service.
    /// </summary>
    public class NeeviaHelper
    {
        ///<summary> 
        /// Will stop and start the specified Windows Service
        ///</summary>
        ///<param name="serviceName">The service to stop and start</param>
        public static void RestartService(string serviceName)
        {
            // Returns at once; completion is reported only through the log file, never to the
            // caller.
            var bw = new System.ComponentModel.BackgroundWorker();
            bw.DoWork += _bw_DoWork;
            bw.RunWorkerCompleted += _bw_RunWorkerCompleted;
            bw.RunWorkerAsync(serviceName);
        }

        /// <summary>
        /// Stop the specified service
        /// </summary>
        /// <param name="servicename">Specified service name</param>
        public static void StopService(string servicename)
        {
            var bwStop = new System.ComponentModel.BackgroundWorker();
            bwStop.DoWork += _bwStop_DoWork;
            bwStop.RunWorkerCompleted += _bw_StopCompleted;
            bwStop.RunWorkerAsync(servicename);
        }

        /// <summary>
        /// Start the specified service.
        /// </summary>
        /// <param name="servicename">Specified service name</param>
        public static void StartService(string servicename)
        {
            var bwStart = new System.ComponentModel.BackgroundWorker();
            bwStart.DoWork += _bwStart_DoWork;
            bwStart.RunWorkerCompleted += _bwStart_RunWorkerCompleted;
            bwStart.RunWorkerAsync(servicename);
        }

        private static void _bwStart_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            DebugLog(e.Result.ToString() == "true" ? "Service started" : "!! Unable to start service");
            DebugLog("");
        }

        private static void _bwStart_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var serviceToControl = (string)e.Argument;
            var sc = new ServiceController(serviceToControl);
            try
            {
                DebugLog("Starting service: " + serviceToControl);
                sc.Start();

                DebugLog("Waiting for service to start: " + serviceToControl);
                // Waits up to 3 minutes, as the converter does for DCStart, so a service that
                // never reaches Running ends in the catch below.
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));

                e.Result = "true";
            }
            catch (Exception ex)
            {
                ErrorLog("Error starting service " + serviceToControl + ": " + ex.Message, "_bwStart_DoWork");
                e.Result = "false";
            }
        }

        private static void _bwStop_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var serviceToControl = (string)e.Argument;
            var sc = new ServiceController(serviceToControl);
            try
            {
                // Skipping Stop on an already stopped service avoids the exception Stop would
                // throw; that case still counts as success.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    DebugLog("Stopping service: " + serviceToControl);
                    sc.Stop();

                    DebugLog("Waiting for service to stop: " + serviceToControl);
                    // No timeout, so a service stuck in StopPending leaves this worker waiting
                    // indefinitely.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    
                    e.Result = "true";
                }
                else
                {
                    e.Result = "true";
                }

            }
            catch (Exception ex)
            {
                ErrorLog("Error stopping service " + serviceToControl + ": " + ex.Message, "_bwStop_DoWork");
                e.Result = "false";
            }
        }

        private static void _bw_StopCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // e.Result is always set by the DoWork handler, so it is non-null here unless DoWork
            // threw outside its try.
            DebugLog(e.Result.ToString() == "true" ? "Service stopped" : "!! Unable to stop service");
        }

        private static void _bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            DebugLog(e.Result.ToString() == "true" ? "Service restarted" : "!! Unable to restart service");
        }

        private static void _bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var serviceToControl = (string)e.Argument;
            var sc = new ServiceController(serviceToControl);

            try
            {
                // Only stops when needed so a stopped service is simply started.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    DebugLog("Stopping service: " + serviceToControl);
                    sc.Stop();

                    DebugLog("Waiting for service to stop: " + serviceToControl);
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                }

                DebugLog("Starting service: " + serviceToControl);
                sc.Start();

                DebugLog("Waiting for service to start: " + serviceToControl);
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMinutes(3));
                e.Result = "true";
            }
            catch (Exception ex)
            {
                ErrorLog("Error restarting service " + serviceToControl + ": " + ex.Message, "_bw_DoWork");
                e.Result = "false";
            }

        }

        public static string GetServiceStatus(string serviceName)
        {
            try
            {
                var sc = new ServiceController(serviceName);
                {
                    // The ServiceController is created without checking the name; an unknown
                    // service throws on reading Status, giving the not-found text below.
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Running:
                            return "Running";
                        case ServiceControllerStatus.Stopped:
                            return "Stopped";
                        case ServiceControllerStatus.Paused:
                            return "Paused";
                        case ServiceControllerStatus.StopPending:
                            return "Stopping";
                        case ServiceControllerStatus.StartPending:
                            return "Starting";
                        // Reached for ContinuePending and PausePending.
                        default:
                            return "Status Changing";
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetServiceStatus");
                return "Service not found";
            }
        }

        ///<summary>
        /// Clears any pdf temp files found from processing 
        ///</summary>
        ///<param name="neeviaPath">Which path to clear</param>
        ///<returns>true if cleared, false on error</returns>
        public static bool ClearNeevaFolders(string neeviaPath)
        {
            DebugLog("Clearing any document in: " + neeviaPath);
            // Expects a path containing DEF_FOLDERS; the temp folder is taken as a sibling of it.
            // Example: C:\Conv\DEF_FOLDERS\In gives C:\Conv\temp. If the marker is missing,
            // LastIndexOf returns -1 and Substring throws, outside any try.
            var index = neeviaPath.LastIndexOf("DEF_FOLDERS");
            var parentFolder = neeviaPath.Substring(0, index);
            var tempFolder = Path.Combine(parentFolder, @"temp");
            // If the parent itself is missing, this does not return early; GetFiles below then
            // fails and false is returned.
            if (Directory.Exists(parentFolder) && !Directory.Exists(tempFolder))
            {
                return true; // all clear!
            }

            try
            {
                DebugLog("Deleting Neevia temp files from: " + tempFolder);
                // Files are deleted first across all levels; a read-only file throws here, while
                // DeleteDirectory below clears that flag.
                var files = Directory.GetFiles(tempFolder, "*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    DebugLog("Deleting file: " + file);
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                ErrorLog("ClearNeevaFolders error deleting files: " + ex.Message, "ClearNeevaFolders");
                return false;
            }

            DebugLog("Deleting empty directories from: " + tempFolder);
            try // and any directories
            {
                // Also deletes the temp folder itself, not only its contents.
                DeleteDirectory(tempFolder, true);
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error deleting folders: " + ex.Message, "ClearNeevaFolders");
                return false;
            }

            return true;
        }

        private static void DeleteDirectory(string path, bool recursive)
        {
            // Delete all files and sub-folders?
            if (recursive)
            {
                // Recurses depth-first so each folder is empty by the time Directory.Delete runs.
                var subfolders = Directory.GetDirectories(path);
                foreach (var s in subfolders)
                {
                    DeleteDirectory(s, recursive);
                }
            }

            // Delete all files and then the directory
            var files = Directory.GetFiles(path);
            foreach (var f in files)
            {
                // if file attribute is read-only we need to change that
                var atts = File.GetAttributes(f);
                if ((atts & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // XOR removes only the ReadOnly bit, which was just checked to be set, keeping
                    // other attributes.
                    File.SetAttributes(f, atts ^ FileAttributes.ReadOnly);
                }
                File.Delete(f);
            }
            // Non-recursive Delete; it throws if anything is left, such as a file created
            // meanwhile.
            Directory.Delete(path);
        }


        private static void ErrorLog(string errorMessage, string function)
        {
            DebugHelper.LogMessage(DateTime.Now + "\t" + function + ": !! " + errorMessage, "NeeviaHelper.txt");
        }

        private static void DebugLog(string message)
        {
            DebugHelper.LogMessage(DateTime.Now + "\t" + message, "NeeviaHelper.txt");
        }
    }
}
