/*
 * Reads and updates the converter database: converter nodes, queued jobs, status names, Skyline
 * site rows, conversion history and error rows, plus raw SQL Server work such as checking a
 * server, running scripts and dropping the database. Most methods take an EntitiesModel context,
 * query or change tracked rows and call SaveChanges. Failures are usually caught, written through
 * ErrorLog to a text file, and turned into false, null, an empty Guid or a placeholder object.
 * Status rows are looked up by name ("Ready", "Complete", "Error"), so CheckStatuses must have
 * seeded them first. A converter's Busy, Online, StatusId and StartTime fields are set by the
 * state methods and filtered on by the selection queries, which ties those methods together.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;

namespace Zalrivex.Skyline.Converter.Common
{
    /// <summary>
    /// Static helpers only; every method gets its context or connection from the caller and keeps
    /// no state of its own between calls.
    /// </summary>
    public class DatabaseHelper
    {
        #region Errors Table

        /// <summary>
        /// Plain holder for one error entry's date, detail, converter name, site URL and function
        /// name; the date is nullable, so an entry can have no date.
        /// </summary>
        public class Errors
        {
            public DateTime? ErrorDate;
            public string ErrorDetail;
            public string PdFconverter;
            public string Url;
            public string ErrorFunction;
        }

        #endregion

        /// <summary>
        /// Exact, case-sensitive name match as far as the provider compares strings; returns true
        /// if one or more converter rows carry this name.
        /// </summary>
        public static bool IsPdfConverterConfigured(EntitiesModel dbContext, string name)
        {
            return dbContext.PdfConverters.Any(p => p.Name == name);
        }

        /// <summary>
        /// Lets a caller check whether a priority value is already taken before it assigns one;
        /// GetFreeConverter orders converters by this value.
        /// </summary>
        public static bool DoesPdfConverterPriorityExist(EntitiesModel dbContext, int priority)
        {
            return dbContext.PdfConverters.Where(p => p.Priority == priority).Any();
        }

        /// <summary>
        /// Any exception from counting, for example a missing table, is logged and turned into
        /// false; an existing but empty Status table also gives false.
        /// </summary>
        public static bool StatusTableExist(EntitiesModel dbContext)
        {
            try
            {
                return dbContext.Status.Count() != 0;
            }
            catch (Exception)
            {
                ErrorLog("Status table does not exist", "StatusTableExist");
            }

            return false;
        }

        /// <summary>
        /// Stamps the converter with the local time at which its work began; GetStalledConverter
        /// later measures elapsed time against this value using DateTime.Now as well.
        /// </summary>
        public static bool SetConverterStartTime(EntitiesModel context, Guid pdfConverterId)
        {
            try
            {
                var pdfConverter =
                    context.PdfConverters.Where(c => c.PdfConverterId == pdfConverterId)
                        .FirstOrDefault();

                // An unknown id is logged and reported as false instead of throwing, so the caller
                // can tell a missing converter from a saved one.
                if (pdfConverter == null)
                {
                    ErrorLog("No PDF converter found for PdfConverterId " + pdfConverterId, "SetConverterStartTime");
                    return false;
                }

                pdfConverter.StartTime = DateTime.Now;
                context.SaveChanges();

                return true;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "SetConverterStartTime");
            }

            return false;
        }

        /// <summary>
        /// Returns null both when the converter has no start time and when no converter has this
        /// id.
        /// </summary>
        public static DateTime? GetConverterStartTime(EntitiesModel dbContext, Guid pdfConverterId)
        {
            return dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).Select(p => p.StartTime).
                FirstOrDefault();
        }

        /// <summary>
        /// An unknown id gives default(bool), so a missing converter reads the same as one that is
        /// offline.
        /// </summary>
        public static bool IsConverterOnline(EntitiesModel dbContext, Guid pdfConverterId)
        {
            return dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).Select(p => p.Online).
                FirstOrDefault();
        }

        /// <summary>
        /// Only the passed job's JobId is used; the row is reloaded from this context so the change
        /// is tracked and saved here.
        /// </summary>
        public static bool SetJobToReady(EntitiesModel dbContext, Job job)
        {
            try
            {
                // If there is no "Ready" status row, FirstOrDefault yields the Guid default and
                // that value is what gets written to the job.
                Guid statusId = dbContext.Status.Where(s => s.Name == "Ready").Select(s => s.StatusId).FirstOrDefault();
                Job dbJob = dbContext.Jobs.Where(jobs => jobs.JobId == job.JobId).FirstOrDefault();

                if (dbJob != null)
                {
                    dbJob.StatusId = statusId;
                    dbContext.SaveChanges();
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "SetJobToReady");
            }

            return false;
        }

        /// <summary>
        /// Looks the job up by its Guid column, not JobId, and returns the converter it is assigned
        /// to; Guid.Empty comes back both on error and when no job matches.
        /// </summary>
        public static Guid GetAssignedPdfConverter(EntitiesModel dbContext, Guid jobId)
        {
            try
            {
                return dbContext.Jobs.Where(j => j.Guid == jobId).Select(j => j.PdfConverterId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetAssignedPdfConverter");
            }

            return Guid.Empty;
        }

        /// <summary>
        /// True when a job row with this Guid exists; any query error is logged and also reported
        /// as false.
        /// </summary>
        public static bool IsJobAssigned(EntitiesModel context, Guid jobId)
        {
            try
            {
                Job job = context.Jobs.Where(j => j.Guid == jobId).FirstOrDefault();
                return job != null;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "IsJobAssigned");
                return false;
            }
        }

        /// <summary>
        /// True when a queued job already uses this file name, which lets a caller avoid queueing
        /// the same file twice.
        /// </summary>
        public static bool IsJobFilenameAssigned(EntitiesModel context, string filename)
        {
            try
            {
                if (context.Jobs.Where(j => j.Filename == filename).Any())
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "IsJobFilenameAssigned");
                return false;
            }
        }

        /// <summary>
        /// Returns the first job assigned to the converter, or a new Job whose JobId is Guid.Empty
        /// when none is found or the query fails, so callers test JobId rather than null.
        /// </summary>
        public static Job GetJob(EntitiesModel context, Guid pdfConverterId)
        {
            try
            {
                Job job = context.Jobs.Where(j => j.PdfConverterId == pdfConverterId).FirstOrDefault();

                if (job != null)
                {
                    //assigned so send it
                    return job;
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetJob");
            }

            return new Job {JobId = Guid.Empty};
        }

        /// <summary>
        /// The query is only built here and runs when the caller enumerates it, so database errors
        /// arise at that point and not inside this catch.
        /// </summary>
        public static IQueryable<Job> GetAllJobs(EntitiesModel context, Guid pdfConverterId)
        {
            try
            {
                return context.Jobs.Where(j => j.PdfConverterId == pdfConverterId);
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetAllJobs");
            }

            return null;
        }

        /// <summary>
        /// Finds converters that have finished a job, with status Complete or Error, and are idle,
        /// online and have no start time; SetConverterToComplete and SetConverterToError leave a
        /// converter in exactly this state.
        /// </summary>
        public static IQueryable<PdfConverter> GetCompletedConverters(EntitiesModel dbContext)
        {
            try
            {
                // A subquery of status ids; Contains turns it into an IN test inside the converter
                // query instead of loading the ids first.
                var status =
                    dbContext.Status.Where(s => s.Name == "Complete" || s.Name == "Error").Select(s => s.StatusId);
                return dbContext.PdfConverters.Where(
                    p => status.Contains(p.StatusId) && p.Busy == false && p.Online == true &&
                         p.StartTime == null);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns jobs submitted more than the given number of seconds ago, or null, not an empty
        /// list, when none are that old.
        /// </summary>
        public static List<Job> GetStalledJobs(EntitiesModel context, int seconds)
        {
            IQueryable<Job> jobs;
            try
            {
                // With seconds = 300 and a local time of 12:00:00, timeout is 11:55:00, so a job
                // submitted at 11:54:59 is returned and one at 11:55:00 is not.
                DateTime timeout = DateTime.Now.AddSeconds(-seconds);
                jobs = context.Jobs.Where(job => job.SubmittedDate < timeout);
                
                if (jobs.Any())
                {
                    return jobs.ToList();
                }

                return null;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetStalledJobs");

                return null;
            }
        }

        /// <summary>
        /// Returns the first online, busy converter whose StartTime is older than the timeout, or
        /// null; a busy converter with no StartTime is never treated as stalled.
        /// </summary>
        public static PdfConverter GetStalledConverter(EntitiesModel dbContext, int seconds)
        {
            IQueryable<PdfConverter> pdfConverters;
            try
            {
                pdfConverters = dbContext.PdfConverters.Where(p => p.Online && p.Busy);

                if (pdfConverters.Any())
                {
                    foreach (var pdfConverter in pdfConverters)
                    {
                        // The cutoff is recomputed for each converter, so it moves forward
                        // slightly as the loop runs; with seconds = 600 and a 10:00 start, a
                        // converter is returned once the clock passes 10:10.
                        DateTime timeout = DateTime.Now.AddSeconds(-seconds);
                        if (pdfConverter.StartTime != null)
                        {
                            DateTime startTime = (DateTime) pdfConverter.StartTime;

                            if (timeout > startTime)
                            {
                                return pdfConverter;
                            }
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetStalledConverter");

                return null;
            }
        }

        /// <summary>
        /// Builds a summary of converter availability; this method has no try block, so database
        /// exceptions reach the caller.
        /// </summary>
        public static AvailablePdfConverters IsAnyPdfConverterAvailable(EntitiesModel dbContext)
        {
            var avail = new AvailablePdfConverters();
            IQueryable<PdfConverter> converters = dbContext.PdfConverters;

            // With no converter rows only Count and the message are set, and AllOffline keeps its
            // default.
            if (!converters.Any())
            {
                avail.Count = 0;
                avail.ErrorMessage = "There are no installed PDF Converters";
                return avail;
            }

            int configured = converters.Count();
            string errmsg = "Number of configured PDF Converters: " + configured + Environment.NewLine;

            converters = dbContext.PdfConverters.Where(p => p.Online);

            // At least one converter is online: Count is the total configured and Online the
            // number online, for example 3 configured and 1 online gives Count 3, Online 1,
            // AllOffline false.
            if (converters.Count() > 0)
            {
                avail.AllOffline = false;
                avail.Count = configured;
                avail.Online = converters.Count();
                avail.ErrorMessage = errmsg;

                return avail;
            }

            // Every converter is offline here, so each one gets a line with its busy flag, status
            // name and start time, and a status query runs per converter.
            foreach (PdfConverter pdfConverter in dbContext.PdfConverters)
            {
                string status = dbContext.Status.Where(s => s.StatusId == pdfConverter.StatusId).Select(s => s.Name).
                    FirstOrDefault();

                errmsg += "PDF Converter on PC " + pdfConverter.Name + " is offline, ";
                errmsg += pdfConverter.Busy ? "busy" : "not busy";
                errmsg += ", it's status is " + status + " and it has been running since " + pdfConverter.StartTime;
                errmsg += Environment.NewLine + Environment.NewLine;
            }

            avail.ErrorMessage = errmsg;
            avail.Count = configured;
            avail.AllOffline = true;
            return avail;
        }

        /// <summary>
        /// Loads every queued job, returning null instead of an empty list when the table has no
        /// rows.
        /// </summary>
        public static List<Job> GetJobs(EntitiesModel context)
        {
            IQueryable<Job> jobs;
            try
            {
                jobs = context.Jobs;

                if (jobs.Any())
                {
                    return jobs.ToList();
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetJobs");

                return null;
            }
        }

        /// <summary>
        /// Conversion history of the converter with this name from fromDate onward, newest first;
        /// the join drops history rows whose converter no longer exists.
        /// </summary>
        public static IQueryable<ConversionHistory> GetHistory(EntitiesModel dbContext, DateTime fromDate,
            string converterName)
        {
            try
            {
                return from ch in dbContext.ConversionHistories
                    join p in dbContext.PdfConverters on ch.PdfConverterId equals p.PdfConverterId
                    where (ch.StartTime >= fromDate && p.Name == converterName)
                    orderby ch.StartTime descending
                    select ch;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetHistory");
                return null;
            }
        }

        public static IQueryable<object> GetErrors(EntitiesModel dbContext, DateTime fromDate)
        {
            return GetErrors(dbContext, fromDate, null);
        }

        /// <summary>
        /// Errors dated on or after fromDate, newest first, of one converter (all when
        /// converterName is null). An error with no web site row is listed with an empty URL.
        /// </summary>
        public static IQueryable<object> GetErrors(EntitiesModel dbContext, DateTime fromDate, string converterName)
        {
            try
            {
                // The two joins with DefaultIfEmpty are left joins, so an error with no matching
                // converter or site still appears; the converter name filter is applied only when
                // converterName is not null.
                return from e in dbContext.Errors
                    join p in dbContext.PdfConverters on e.PdfConverterId equals p.PdfConverterId into converters
                    from p in converters.DefaultIfEmpty()
                    join s in dbContext.SkylineInstances on e.SkylineInstanceId equals s.SkylineInstanceId into instances
                    from s in instances.DefaultIfEmpty()
                    where e.Date >= fromDate && (converterName == null || p.Name == converterName)
                    orderby e.Date descending
                    select new
                    {
                        Error_Date = e.Date,
                        Error_Detail = e.Error1,
                        PDF_Converter = p.Name,
                        URL = s.SkylineUrl ?? string.Empty,
                        Error_Function = e.Function
                    };
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetErrors");
                return null;
            }
        }

        /// <summary>
        /// Deletes error rows dated on or before the given date, so the date is an inclusive upper
        /// bound despite its name.
        /// </summary>
        public static bool ClearErrorTable(EntitiesModel dbContext, DateTime fromDate)
        {
            try
            {
                var errorTable = dbContext.Errors.Where(e => e.Date <= fromDate);
                dbContext.Delete(errorTable);
                dbContext.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "ClearErrorTable");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes every job for all converters; the Any check skips the delete and save when the
        /// table is already empty, and the out message is empty on success.
        /// </summary>
        public static bool ClearJobsTable(EntitiesModel dbContext, out string errorMessage)
        {
            IQueryable<Job> jobTable;

            try
            {
                jobTable = dbContext.Jobs;

                if (jobTable.Any())
                {
                    dbContext.Delete(jobTable);
                    dbContext.SaveChanges();
                }

                errorMessage = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Clears StartTime on every converter in one save, which makes each converter eligible
        /// again for GetFreeConverter and GetCompletedConverters as far as that field goes.
        /// </summary>
        public static bool ClearPdfConvertersStartTime(EntitiesModel dbContext, out string errorMessage)
        {
            IQueryable<PdfConverter> pdfConverters;

            try
            {
                pdfConverters = dbContext.PdfConverters;

                if (pdfConverters.Any())
                {
                    foreach (PdfConverter pdfConverter in pdfConverters)
                    {
                        pdfConverter.StartTime = null;
                    }

                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }

        /// <summary>
        /// Inner join on StatusId, so a converter whose StatusId matches no status row is left out
        /// of the result.
        /// </summary>
        public static IQueryable<object> GetPdfConverters(EntitiesModel dbContext)
        {
            try
            {
                return dbContext.PdfConverters
                    .Join(dbContext.Status, p => p.StatusId, s => s.StatusId, (p, s) => new
                    {
                        p.Name,
                        p.Priority,
                        p.Busy,
                        p.Online,
                        Status = s.Name
                    });
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetPdfConverters");
                return null;
            }
        }

        /// <summary>
        /// Converter names in ascending order, as a materialised list rather than a deferred query.
        /// </summary>
        public static List<string> GetPdfConverterNames(EntitiesModel dbContext)
        {
            try
            {
                return dbContext.PdfConverters.OrderBy(n => n.Name)
                    .Select(n => n.Name)
                    .ToList();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetPdfConverterNames");

                return null;
            }
        }

        /// <summary>
        /// Maps each site row into a SkylineWebsite view object; ToList runs the query inside the
        /// try so any failure is logged here and gives null.
        /// </summary>
        public static List<SkylineWebsite> GetSkylineInstances(EntitiesModel dbContext)
        {
            IQueryable<SkylineWebsite> skylineInstances;
            try
            {
                skylineInstances = from s in dbContext.SkylineInstances
                    select new SkylineWebsite()
                    {
                        SkylineInstanceId = s.SkylineInstanceId,
                        Name = s.SkylineName,
                        URL = s.SkylineUrl,
                        UploadFolder = s.UploadFolder,
                        DocumentsFolder = s.DocumentsFolder,
                        ErrorsFolder = s.ErrorsFolder,
                        DriverFolder = s.UploadedDriverFolder,
                        Online = s.Online
                    };

                return skylineInstances.ToList();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetSkylineInstances");

                return null;
            }
        }

        /// <summary>
        /// Resets a converter to a clean ready state: idle, online, Ready status, no start time and
        /// a zero service start count.
        /// </summary>
        public static bool InitialiseConverter(EntitiesModel dbContext, Guid pdfConverterId)
        {
            try
            {
                Guid readyStatusId = dbContext.Status.Where(s => s.Name == "Ready").Select(s => s.StatusId).FirstOrDefault();
                var pdfConverter =
                    dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId)
                        .FirstOrDefault();

                if (pdfConverter != null)
                {
                    pdfConverter.Busy = false;
                    pdfConverter.Online = true;
                    pdfConverter.StatusId = readyStatusId;
                    pdfConverter.StartTime = null;
                    pdfConverter.ServiceStartCount = 0;
                    dbContext.SaveChanges();

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "InitialiseConverter");
            }

            return false;
        }

        /// <summary>
        /// Only the Online flag changes; Busy, status and start time keep their values, and false
        /// is returned for an unknown id or a failure.
        /// </summary>
        public static bool SetConverterOffline(EntitiesModel context, Guid pdfConverterId)
        {
            try
            {
                var pdfConverter = context.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).FirstOrDefault();

                if (pdfConverter != null)
                {
                    pdfConverter.Online = false;
                    context.SaveChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "SetConverterOffline");
            }
            return false;
        }

        /// <summary>
        /// No try block, so errors reach the caller; SaveChanges runs even when no site has this
        /// name, in which case nothing changes.
        /// </summary>
        public static void SetInstanceOffline(EntitiesModel dbContext, string name)
        {
            SkylineInstance skylineInstance = dbContext.SkylineInstances.Where(si => si.SkylineName == name).FirstOrDefault();

            if (skylineInstance != null)
            {
                skylineInstance.Online = false;
            }
            dbContext.SaveChanges();
        }

        /// <summary>
        /// First throws when no converter matches the node's id; that exception is caught and
        /// logged, so the caller gets no signal of failure.
        /// </summary>
        public static void SetNodeToBusy(EntitiesModel context, PdfConverter node)
        {
            try
            {
                var pdfConverters =
                    context.PdfConverters.Where(
                        p => p.PdfConverterId == node.PdfConverterId);

                var pdfConverter = pdfConverters.First();
                pdfConverter.Busy = true;
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "SetNodeToBusy");
            }
        }

        /// <summary>
        /// Marks the converter as finished: Complete status, idle, online and no start time, which
        /// is the state GetCompletedConverters selects.
        /// </summary>
        public static bool SetConverterToComplete(Guid pdfConverterId, EntitiesModel dbContext)
        {
            Guid completeStatusId;
            PdfConverter pdfConverter;
            try
            {
                //get complete status id
                completeStatusId = dbContext.Status.Where(s => s.Name == "Complete").Select(s => s.StatusId).FirstOrDefault();

                //get pdfConverter
                pdfConverter = dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).FirstOrDefault();
                if (pdfConverter != null)
                {
                    pdfConverter.StartTime = null;
                    pdfConverter.StatusId = completeStatusId;
                    pdfConverter.Busy = false;
                    pdfConverter.Online = true;
                    dbContext.SaveChanges();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Same reset as SetConverterToComplete but with the Error status, so a failed converter is
        /// also picked up by GetCompletedConverters.
        /// </summary>
        public static bool SetConverterToError(Guid pdfConverterId, EntitiesModel dbContext)
        {
            Guid errorStatusId;
            PdfConverter pdfConverter;
            try
            {
                //get error status id 
                errorStatusId = dbContext.Status.Where(s => s.Name == "Error").Select(s => s.StatusId).FirstOrDefault();

                //get pdfConverter
                pdfConverter = dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).FirstOrDefault();
                if (pdfConverter != null)
                {
                    pdfConverter.StartTime = null;
                    pdfConverter.StatusId = errorStatusId;
                    pdfConverter.Busy = false;
                    pdfConverter.Online = true;
                    dbContext.SaveChanges();

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// True while any job is still assigned to this converter.
        /// </summary>
        public static bool ConverterHasJob(Guid pdfConverterId, EntitiesModel dbContext)
        {
            return dbContext.Jobs.Where(j => j.PdfConverterId == pdfConverterId).Any();
        }

        /// <summary>
        /// A converter with no jobs is switched to Ready and true is returned; if jobs remain or
        /// the converter is missing, the method instead reports whether its stored status already
        /// equals the Ready id.
        /// </summary>
        public static bool ConverterSetToReady(Guid pdfConverterId, EntitiesModel dbContext)
        {
            Guid readyStatusId = dbContext.Status.Where(s => s.Name == "Ready").Select(s => s.StatusId).FirstOrDefault();
            var jobs = dbContext.Jobs.Where(j => j.PdfConverterId == pdfConverterId);

            if (!jobs.Any())
            {
                var pdfConverter =dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).FirstOrDefault();

                if (pdfConverter != null)
                {
                    pdfConverter.StatusId = readyStatusId;
                    dbContext.SaveChanges();
                    return true;
                }

            }
            var statusResponse = dbContext.PdfConverters.Where(p => p.PdfConverterId == pdfConverterId).Select(p => p.StatusId).FirstOrDefault();

            return statusResponse == readyStatusId;
        }

        /// <summary>
        /// Removes every job assigned to one converter in a single save; an empty set still counts
        /// as success.
        /// </summary>
        public static bool DeleteAllJobs(EntitiesModel context, Guid pdfConverterId)
        {
            try
            {
                var jobs = context.Jobs.Where(j => j.PdfConverterId == pdfConverterId);
                context.Delete(jobs);
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "DeleteAllJobs");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes by JobId; a missing job is not an error, so true is returned whether or not a
        /// row was removed.
        /// </summary>
        public static bool DeleteJob(EntitiesModel dbContext, Guid jobId)
        {
            try
            {
                Job job = dbContext.Jobs.Where(j => j.JobId == jobId).FirstOrDefault();

                if (job != null)
                {
                    //Delete a job
                    dbContext.Delete(job);
                    dbContext.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "DeleteJob");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polls once a second until no job with this Guid remains, returning true as soon as none
        /// is found, including at once if none existed.
        /// </summary>
        public static bool IsJobDeleted(EntitiesModel context, Guid jobId)
        {
            IQueryable<Job> job;

            try
            {
                job = context.Jobs.Where(j => j.Guid == jobId);
                int count = 0;
                while (job.Any())
                {
                    count++;
                    Thread.Sleep(1000);
                    // count rises after each one-second sleep, so false is returned on the
                    // eleventh pass, roughly eleven seconds after the first check.
                    if (count > 10)
                    {
                        ErrorLog(
                            "The deleted job ID " + jobId + " was still in the database after 10 seconds",
                            "IsJobDeleted");
                        return false;
                    }
                    // The query is rebuilt for each pass; Any sends a fresh query to the database
                    // each time.
                    job = context.Jobs.Where(j => j.Guid == jobId);
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "IsJobDeleted");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the node's status, online, busy, start time and service start count onto the
        /// stored converter, then gives the converter's first job the same status id.
        /// </summary>
        public static bool UpdatePdfConverterStatus(EntitiesModel context, PdfConverter node)
        {
            PdfConverter pdfConverter;
            try
            {
                pdfConverter =
                    context.PdfConverters.Where(
                        p => p.PdfConverterId == node.PdfConverterId).FirstOrDefault();

                if (pdfConverter != null)
                {
                    pdfConverter.StatusId = node.StatusId;
                    pdfConverter.Online = node.Online;
                    pdfConverter.Busy = node.Busy;
                    pdfConverter.StartTime = node.StartTime;
                    pdfConverter.ServiceStartCount = node.ServiceStartCount;

                    context.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "UpdatePdfConverterStatus");
                return false;
            }

            // Runs even when no converter row matched above; if this second save fails, the
            // converter changes already saved stay in place and false is returned.
            try
            {
                Job job = context.Jobs.Where(j => j.PdfConverterId == node.PdfConverterId).FirstOrDefault();
                if (job != null)
                {
                    job.StatusId = node.StatusId;
                }

                context.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error 2: " + ex.Message, "UpdatePdfConverterStatus");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inserts and saves one error row; a failure is only logged, and the caller gets no
        /// result.
        /// </summary>
        public static void AddError(EntitiesModel dbContext, Error error)
        {
            try
            {
                dbContext.Add(error);
                dbContext.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "AddError");
            }
        }

        /// <summary>
        /// The placeholder instance is returned only when the query throws; when no site matches
        /// the job, FirstOrDefault makes the result null.
        /// </summary>
        public static SkylineInstance GetSkylinInstanceFromJob(EntitiesModel context, Job job)
        {
            SkylineInstance skylineInstanceResult = new SkylineInstance();
            try
            {
                skylineInstanceResult =
                    context.SkylineInstances.Where(skylineInstance => skylineInstance.SkylineInstanceId == job.SkylineInstanceId).
                        FirstOrDefault();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetSkylinInstanceFromJob");
            }
            return skylineInstanceResult;
        }

        /// <summary>
        /// Returns whichever site row the query yields first, since there is no ordering; null when
        /// the table is empty, a placeholder instance on error.
        /// </summary>
        public static SkylineInstance GetFirstSkylinInstance(EntitiesModel context)
        {
            var skylineInstanceResult = new SkylineInstance();
            try
            {
                skylineInstanceResult = context.SkylineInstances.FirstOrDefault();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetFirstSkylinInstance");
            }
            return skylineInstanceResult;
        }

        /// <summary>
        /// First throws when no site has this name; the exception is logged and null is returned.
        /// </summary>
        public static SkylineInstance GetSkylineDetailFromNodeName(EntitiesModel context, string name)
        {
            try
            {
                return context.SkylineInstances.Where(s => s.SkylineName == name).First();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetSkylineDetailFromNodeName");
            }

            return null;
        }

        /// <summary>
        /// Compares names after lowering both sides, so "NODE1" finds "node1"; null when none
        /// match, a placeholder converter if the query throws.
        /// </summary>
        public static PdfConverter GetNodeDetails(EntitiesModel context, string name)
        {
            PdfConverter pdfConverterResult = new PdfConverter();
            try
            {
                pdfConverterResult =
                    context.PdfConverters.Where(pdfConverter => pdfConverter.Name.ToLower()==name.ToLower()).
                        FirstOrDefault();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetNodeDetails");
            }

            return pdfConverterResult;
        }

        /// <summary>
        /// Adds any entity to the context and saves it; failures are only logged.
        /// </summary>
        public static void SaveObjectToDb(EntitiesModel context, object obj)
        {
            try
            {
                context.Add(obj);
                context.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "SaveObjectToDb");
            }
        }

        /// <summary>
        /// Returns true only when the delete and save both succeed; any exception, including one
        /// raised when no job has this id, is logged and gives false.
        /// </summary>
        public static bool RemoveJob(EntitiesModel dbContext, Guid jobId)
        {
            try
            {
                var currentJob = dbContext.Jobs.Where(j => j.JobId == jobId).FirstOrDefault();
                dbContext.Delete(currentJob);
                dbContext.SaveChanges();
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "RemoveJob");
            }

            return false;
        }

        public static List<SkylineInstance> GetSkylineInstanceDetails(EntitiesModel context)
        {
            try
            {
                return context.SkylineInstances.ToList();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetSkylineInstanceDetails");
            }

            return null;
        }

        /// <summary>
        /// Picks the idle, online converter with Ready status and no start time that has the
        /// highest Priority; with priorities 1, 5 and 3 the one with 5 is chosen, and null comes
        /// back when none qualifies.
        /// </summary>
        public static PdfConverter GetFreeConverter(EntitiesModel dbContext)
        {
            try
            {
                Guid readyStatusId = dbContext.Status.Where(s => s.Name == "Ready").Select(s => s.StatusId).FirstOrDefault();

                var response = dbContext.PdfConverters.Where(p => p.Busy == false && p.Online && p.StatusId == readyStatusId && p.StartTime == null);
                return response.OrderByDescending(p => p.Priority).FirstOrDefault();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetFreeConverter");
            }

            return null;
        }

        /// <summary>
        /// Opens and at once disposes a connection to test reachability; only SqlException is
        /// caught, so other exceptions, such as from a malformed connection string, reach the
        /// caller.
        /// </summary>
        public static bool IsServerConnected(string connectionString, out string error)
        {
            using (SqlConnection tmpConn = new SqlConnection(connectionString))
            {
                try
                {
                    tmpConn.Open();
                    error = string.Empty;
                    return true;
                }
                catch (SqlException ex)
                {
                    error = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Ensures each listed status name has a row, adding missing ones and saving them together,
        /// so existing rows are never duplicated and running it twice adds nothing.
        /// </summary>
        public static bool CheckStatuses(EntitiesModel dbContext, out string errorMessage)
        {
            List<string> statuses = new List<string>
            {
                "Ready",
                "Moving File to node",
                "Creating Pdf",
                "Creating Thumbnails",
                "Resizing Thumbnails",
                "Moving files to Skyline",
                "Complete",
                "Error"
            };
            Status status;

            try
            {
                foreach (string statusName in statuses)
                {
                    status = dbContext.Status.Where(s => s.Name == statusName).FirstOrDefault();
                    if (status == null)
                    {
                        Status newStatus = new Status();
                        newStatus.Name = statusName;
                        dbContext.Add(newStatus);
                    }
                }

                dbContext.SaveChanges();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "CheckStatuses");
                errorMessage = ex.Message;
                return false;
            }
            errorMessage = String.Empty;
            return true;
        }


        /// <summary>
        /// Looks up a status id by exact name, giving Guid.Empty when the lookup fails.
        /// </summary>
        public static Guid GetStatusId(string statusName, EntitiesModel dbContext)
        {
            try
            {
                return dbContext.Status.Where(s => s.Name == statusName).Select(s => s.StatusId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error: " + ex.Message, "GetStatusId");
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Returns true if the query on the User table runs and its rows can be read; only
        /// SqlException gives false, and other exceptions reach the caller.
        /// </summary>
        private static bool CanLogin(string sqlConnection)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(sqlConnection))
                {
                    SqlCommand sqlCommand = conn.CreateCommand();
                    sqlCommand.CommandText = "SELECT UserName FROM [User]";
                    sqlCommand.CommandTimeout = 999;
                    conn.Open();
                    using (SqlDataReader reader = sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string name = reader.GetString(0);
                        }
                    }

                    conn.Close();
                }
            }
            catch (SqlException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs one SQL statement on a new connection with a long timeout; every failure, whatever
        /// its cause, is reported as PermissionIssue.
        /// </summary>
        public static DbOperation NonQuery(string connection, string sql)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connection))
                {
                    SqlCommand cmd = conn.CreateCommand();
                    cmd.CommandText = sql;
                    cmd.CommandTimeout = 999;
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    return DbOperation.Success;
                }
            }
            catch (Exception)
            {
                return DbOperation.PermissionIssue;
            }
        }

        /// <summary>
        /// The passed connection is disposed here, so a caller must not use it again afterwards.
        /// </summary>
        public static DbOperation CheckDatabaseExists(SqlConnection tmpConn, string databaseName)
        {
            try
            {
                string sqlCreateDBQuery = "SELECT database_id FROM sys.databases WHERE Name = @databaseName";

                using (tmpConn)
                using (SqlCommand sqlCmd = new SqlCommand(sqlCreateDBQuery, tmpConn))
                {
                    sqlCmd.Parameters.AddWithValue("@databaseName", (object)databaseName ?? DBNull.Value);

                    tmpConn.Open();

                    // ExecuteScalar gives null when no database has this name, leaving databaseId
                    // at 0 and the result DatabaseNotExists; a parse failure likewise leaves 0.
                    object resultObj = sqlCmd.ExecuteScalar();

                    int databaseId = 0;

                    if (resultObj != null)
                    {
                        int.TryParse(resultObj.ToString(), out databaseId);
                    }

                    tmpConn.Close();

                    return databaseId > 0 ? DbOperation.Success : DbOperation.DatabaseNotExists;
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected error looking for database " + databaseName + " : " + ex.Message, "CheckDatabaseExists");
                return DbOperation.DatabaseNotExists;
            }
        }

        /// <summary>
        /// Splits a script on lines holding only GO, case-insensitively, and runs each batch in
        /// turn on one open connection; batches already run stay applied if a later one fails.
        /// </summary>
        public static DbOperation ExecuteBatchNonQuery(string sql, SqlConnection conn, out string errorMessage)
        {
            string sqlBatch = string.Empty;

            SqlCommand cmd = null;

            try
            {
                // The command starts with empty text and is reused, with its text replaced for
                // each batch; a failure to open the connection is reported as LoginFailed.
                cmd = new SqlCommand(sqlBatch, conn);
                conn.Open();
            }
            catch (SqlException sqlException)
            {
                errorMessage = sqlException.Message;
                return DbOperation.LoginFailed;
            }

            // A final GO flushes the last batch even when the script does not end with one; for
            // "A\nGO\nB" the batches "A\n" and "B\n" both run.
            sql += "\nGO";
            try
            {
                // Splitting on both \n and \r with RemoveEmptyEntries drops blank lines and CRLF
                // gaps, so lines are rejoined with \n only.
                foreach (string line in sql.Split(new string[2] {"\n", "\r"}, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.ToUpperInvariant().Trim() == "GO")
                    {
                        // Consecutive GO lines produce an empty batch, which is skipped rather
                        // than sent to the server.
                        if (!string.IsNullOrEmpty(sqlBatch))
                        {
                            cmd.CommandText = sqlBatch;

                            cmd.ExecuteNonQuery();
                        }

                        sqlBatch = string.Empty;
                    }
                    else
                    {
                        sqlBatch += line + "\n";
                    }
                }
            }
            catch (SqlException sqlException)
            {
                errorMessage = sqlException.Message;
                return DbOperation.PermissionIssue;
            }
            finally
            {
                conn.Close();
            }
            errorMessage = string.Empty;
            return DbOperation.Success;
        }

        /// <summary>
        /// Opening happens outside the try, so a connection failure reaches the caller instead of
        /// the out message.
        /// </summary>
        public static bool DeleteSkylineConverterDatabase(string connectionString, out string errorMassage)
        {
            SqlConnection connection = new SqlConnection(connectionString);
            connection.Open();

            try
            {
                SqlCommand cmd = new SqlCommand("USE master", connection);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();

                // Single-user mode with immediate rollback disconnects other sessions, since DROP
                // DATABASE fails while the database is in use.
                cmd = new SqlCommand("ALTER DATABASE [SkylineConverter] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;", connection);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();

                cmd = new SqlCommand("DROP DATABASE [SkylineConverter]", connection);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();
                connection.Close();
            }
            catch (Exception ex)
            {
                errorMassage = ex.Message;
                connection.Close();
                return false;
            }

            errorMassage = string.Empty;
            return true;
        }

        /// <summary>
        /// Appends a line with local time, a tab, the method name and the message to
        /// DatabaseHelper.txt through DebugHelper.
        /// </summary>
        private static void ErrorLog(string errorMessage, string function)
        {
            DebugHelper.LogMessage(DateTime.Now + "\t" + function + ": " + errorMessage, "DatabaseHelper.txt");
        }
    }
}
