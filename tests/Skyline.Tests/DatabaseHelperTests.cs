/*
 * Exercises DatabaseHelper against the live database, one test per area: statuses, a converter's
 * life cycle, the scheduler's queries, jobs, errors and history, the admin app's lookups, and how
 * the shared context tracks rows. Each test builds rows through the base helpers on Db and calls
 * the helper. It then often opens a second EntitiesModel, so the check covers what was saved and
 * not only what Db holds in memory. The base constructor wipes the same tables for every test, so
 * all these tests share one collection.
 */
using System;
using System.Linq;
using Xunit;
using Zalrivex.Skyline.Converter.Common;

namespace Skyline.Tests
{
    /// <summary>DatabaseHelper against MariaDB, as the service and the app call it.</summary>
    [Collection("Database")]
    public class DatabaseHelperTests : DatabaseTest
    {
        [Fact]
        public void StatusesAreAddedOnce()
        {
            string error;
            // The base constructor already seeded the statuses, so this second call must find them
            // all and report an empty error instead of adding more.
            Assert.True(DatabaseHelper.CheckStatuses(Db, out error));
            Assert.Equal(string.Empty, error);
            using (var other = new EntitiesModel(ConnectionString))
            {
                // Eight is the full status set, so any duplicate insert would show up here as a
                // higher count.
                Assert.Equal(8, other.Status.Count());
                Assert.True(DatabaseHelper.StatusTableExist(other));
                Assert.Equal(other.Status.Where(s => s.Name == "Complete").Select(s => s.StatusId).Single(), DatabaseHelper.GetStatusId("Complete", other));
                // An unknown status name yields Guid.Empty instead of throwing.
                Assert.Equal(Guid.Empty, DatabaseHelper.GetStatusId("No such status", other));
            }
        }

        [Fact]
        public void ConverterLifeCycle()
        {
            var instance = AddInstance("site");
            // Every field starts opposite to what InitialiseConverter should set: Error status,
            // offline, busy, a start time, and a start count of 3.
            var converter = AddConverter("PC1", 1, "Error", online: false, busy: true, startTime: DateTime.Now);
            converter.ServiceStartCount = 3;
            Db.SaveChanges();

            Assert.True(DatabaseHelper.InitialiseConverter(Db, converter.PdfConverterId));
            using (var other = new EntitiesModel(ConnectionString))
            {
                var row = other.PdfConverters.Single();
                // After initialising, the row must be idle, online and Ready, with no start time
                // and a start count of zero.
                Assert.Equal(new object[] { false, true, StatusId("Ready"), null, 0 }, new object[] { row.Busy, row.Online, row.StatusId, row.StartTime, row.ServiceStartCount });
            }

            Assert.True(DatabaseHelper.SetConverterStartTime(Db, converter.PdfConverterId));
            // The saved start time must be near now; one minute either way leaves room for a slow
            // run.
            Assert.InRange(DatabaseHelper.GetConverterStartTime(Db, converter.PdfConverterId).Value, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // An id with no row returns false instead of throwing.
            Assert.False(DatabaseHelper.SetConverterStartTime(Db, Guid.NewGuid()));

            DatabaseHelper.SetNodeToBusy(Db, converter);
            // These asserts read converter itself, so the helper must change the same object Db
            // tracks. Completing sets Complete, clears Busy and clears the start time.
            Assert.True(DatabaseHelper.SetConverterToComplete(converter.PdfConverterId, Db));
            Assert.Equal(StatusId("Complete"), converter.StatusId);
            Assert.Null(DatabaseHelper.GetConverterStartTime(Db, converter.PdfConverterId));
            Assert.False(converter.Busy);
            Assert.True(DatabaseHelper.SetConverterToError(converter.PdfConverterId, Db));
            Assert.Equal(StatusId("Error"), converter.StatusId);

            var job = AddJob(converter.PdfConverterId, instance.SkylineInstanceId);
            // Ready is refused while a job is still assigned; once that job is deleted, the same
            // call succeeds.
            Assert.False(DatabaseHelper.ConverterSetToReady(converter.PdfConverterId, Db));
            Assert.True(DatabaseHelper.ConverterHasJob(converter.PdfConverterId, Db));
            Assert.True(DatabaseHelper.DeleteJob(Db, job.JobId));
            Assert.True(DatabaseHelper.ConverterSetToReady(converter.PdfConverterId, Db));

            Assert.True(DatabaseHelper.SetConverterOffline(Db, converter.PdfConverterId));
            Assert.False(DatabaseHelper.IsConverterOnline(Db, converter.PdfConverterId));

            job = AddJob(converter.PdfConverterId, instance.SkylineInstanceId);
            // node is a new object carrying only the wanted values. The test expects them copied
            // onto the stored row, and the converter's job status to follow the converter's new
            // status.
            var node = new PdfConverter { PdfConverterId = converter.PdfConverterId, StatusId = StatusId("Creating Pdf"), Online = true, Busy = true, StartTime = DateTime.Now, ServiceStartCount = 5 };
            Assert.True(DatabaseHelper.UpdatePdfConverterStatus(Db, node));
            using (var other = new EntitiesModel(ConnectionString))
            {
                Assert.Equal(StatusId("Creating Pdf"), other.Jobs.Single().StatusId);
                Assert.Equal(5, other.PdfConverters.Single().ServiceStartCount);
                Assert.True(DatabaseHelper.IsConverterOnline(other, converter.PdfConverterId));
            }

            string error;
            Assert.True(DatabaseHelper.ClearPdfConvertersStartTime(Db, out error));
            // A fresh context proves the cleared start time was saved, not only changed in Db.
            Assert.Null(DatabaseHelper.GetConverterStartTime(new EntitiesModel(ConnectionString), converter.PdfConverterId));
        }

        [Fact]
        public void SchedulerQueries()
        {
            // With no converter rows, the availability check reports this message.
            Assert.Equal("There are no installed PDF Converters", DatabaseHelper.IsAnyPdfConverterAvailable(Db).ErrorMessage);
            var low = AddConverter("Low", 1);
            var high = AddConverter("High", 5);
            AddConverter("Busy", 9, busy: true);
            AddConverter("Started", 8, startTime: DateTime.Now);
            AddConverter("Offline", 7, online: false);
            AddConverter("Error", 6, "Error");
            var completed = AddConverter("Completed", 2, "Complete");
            // Each converter fails a different condition. Busy (9), Started (8), Offline (7) and
            // Error (6) all outrank High (5) but are excluded, so a higher priority number wins
            // only among idle, unstarted, online, non-error converters.
            var stalled = AddConverter("Stalled", 3, "Creating Pdf", busy: true, startTime: DateTime.Now.AddMinutes(-10));

            Assert.Equal(high.PdfConverterId, DatabaseHelper.GetFreeConverter(Db).PdfConverterId);
            // Converters in Complete or Error status are returned whatever their other flags;
            // sorting by name removes any dependence on query order.
            Assert.Equal(new[] { "Completed", "Error" }, DatabaseHelper.GetCompletedConverters(Db).Select(p => p.Name).OrderBy(n => n).ToArray());
            // Stalled started ten minutes ago, which is 600 s. That passes a 300 s limit but not a
            // 3600 s one; Started has no such status or busy flag.
            Assert.Equal(stalled.PdfConverterId, DatabaseHelper.GetStalledConverter(Db, 300).PdfConverterId);
            Assert.Null(DatabaseHelper.GetStalledConverter(Db, 3600));

            // No jobs gives null rather than an empty list.
            Assert.Null(DatabaseHelper.GetStalledJobs(Db, 60));
            // Only the job submitted five minutes ago exceeds 60 s; the one submitted now does
            // not.
            var old = AddJob(low.PdfConverterId, Guid.Empty, DateTime.Now.AddMinutes(-5));
            AddJob(low.PdfConverterId, Guid.Empty);
            Assert.Equal(old.JobId, DatabaseHelper.GetStalledJobs(Db, 60).Single().JobId);

            var available = DatabaseHelper.IsAnyPdfConverterAvailable(Db);
            // Count covers all eight rows, and Online counts the seven that are online, whatever
            // their status or busy flag.
            Assert.Equal(new object[] { 8, 7, false }, new object[] { available.Count, available.Online, available.AllOffline });

            // With every converter offline, AllOffline becomes true and the message describes each
            // converter's state. No free converter remains even though some are Ready.
            foreach (var converter in Db.PdfConverters)
                converter.Online = false;
            Db.SaveChanges();
            available = DatabaseHelper.IsAnyPdfConverterAvailable(Db);
            Assert.True(available.AllOffline);
            Assert.Equal(8, available.Count);
            Assert.Contains("PDF Converter on PC Stalled is offline, busy, it's status is Creating Pdf", available.ErrorMessage);
            Assert.Null(DatabaseHelper.GetFreeConverter(Db));
        }

        [Fact]
        public void Jobs()
        {
            var converter = AddConverter("PC1", 1);
            var instance = AddInstance("site");
            // With no job, GetJob returns an object whose JobId is Guid.Empty, while GetJobs
            // returns null.
            Assert.Equal(Guid.Empty, DatabaseHelper.GetJob(Db, converter.PdfConverterId).JobId);
            Assert.Null(DatabaseHelper.GetJobs(Db));

            var first = AddJob(converter.PdfConverterId, instance.SkylineInstanceId);
            var second = AddJob(converter.PdfConverterId, instance.SkylineInstanceId);
            // A Guid.Empty converter id marks an unassigned job; it counts in GetJobs but not
            // among the converter's own jobs.
            var unassigned = AddJob(Guid.Empty, instance.SkylineInstanceId);
            // Either assigned job may come back, since no order is asserted.
            Assert.Contains(DatabaseHelper.GetJob(Db, converter.PdfConverterId).JobId, new[] { first.JobId, second.JobId });
            Assert.Equal(2, DatabaseHelper.GetAllJobs(Db, converter.PdfConverterId).Count());
            Assert.Equal(3, DatabaseHelper.GetJobs(Db).Count);
            Assert.True(DatabaseHelper.IsJobAssigned(Db, first.Guid));
            Assert.False(DatabaseHelper.IsJobAssigned(Db, Guid.NewGuid()));
            Assert.True(DatabaseHelper.IsJobFilenameAssigned(Db, first.Filename));
            Assert.False(DatabaseHelper.IsJobFilenameAssigned(Db, "other.pdf"));
            Assert.Equal(converter.PdfConverterId, DatabaseHelper.GetAssignedPdfConverter(Db, first.Guid));
            Assert.Equal(Guid.Empty, DatabaseHelper.GetAssignedPdfConverter(Db, Guid.NewGuid()));

            first.StatusId = StatusId("Error");
            Db.SaveChanges();
            // The Error status is saved first, so SetJobToReady has to change it and save; a fresh
            // context checks the stored value.
            Assert.True(DatabaseHelper.SetJobToReady(Db, first));
            Assert.Equal(StatusId("Ready"), new EntitiesModel(ConnectionString).Jobs.Single(j => j.JobId == first.JobId).StatusId);

            Assert.True(DatabaseHelper.RemoveJob(Db, first.JobId));
            // Removing the same job again returns false, and IsJobDeleted is then true for its
            // Guid.
            Assert.False(DatabaseHelper.RemoveJob(Db, first.JobId));
            Assert.True(DatabaseHelper.IsJobDeleted(Db, first.Guid));
            Assert.True(DatabaseHelper.DeleteAllJobs(Db, converter.PdfConverterId));
            // DeleteAllJobs removes only this converter's jobs, leaving the unassigned one.
            Assert.Equal(unassigned.JobId, DatabaseHelper.GetJobs(Db).Single().JobId);

            string error;
            Assert.True(DatabaseHelper.ClearJobsTable(Db, out error));
            Assert.Null(DatabaseHelper.GetJobs(new EntitiesModel(ConnectionString)));
        }

        [Fact]
        public void ErrorsAndHistory()
        {
            var pc1 = AddConverter("PC1", 1);
            var pc2 = AddConverter("PC2", 2);
            var instance = AddInstance("site");
            var today = DateTime.Today;
            // Three errors fall at hours 1 to 3 of today and one an hour before today, which a
            // query for today must skip.
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc1.PdfConverterId, SkylineInstanceId = instance.SkylineInstanceId, Function = "F1", Error1 = "older", Date = today.AddHours(1) });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc1.PdfConverterId, SkylineInstanceId = Guid.Empty, Function = "F2", Error1 = "no site", Date = today.AddHours(2) });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc2.PdfConverterId, SkylineInstanceId = instance.SkylineInstanceId, Function = "F3", Error1 = "other pc", Date = today.AddHours(3) });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc1.PdfConverterId, SkylineInstanceId = instance.SkylineInstanceId, Function = "F4", Error1 = "yesterday", Date = today.AddHours(-1) });

            var all = DatabaseHelper.GetErrors(Db, today).ToArray();
            // Rows come newest first, giving hours 3, 2, 1; columns are read by name because
            // GetErrors returns anonymous rows.
            Assert.Equal(new[] { "other pc", "no site", "older" }, all.Select(e => (string)Field(e, "Error_Detail")).ToArray());
            Assert.Equal("PC2", (string)Field(all[0], "PDF_Converter"));
            Assert.Equal("site.example", (string)Field(all[0], "URL"));
            // An error with no site gets an empty URL, not null.
            Assert.Equal(string.Empty, (string)Field(all[1], "URL"));
            Assert.Equal("F2", (string)Field(all[1], "Error_Function"));
            Assert.Equal(today.AddHours(2), (DateTime)Field(all[1], "Error_Date"));
            // Filtering by converter name keeps only PC1's two errors from today.
            var pc1Errors = DatabaseHelper.GetErrors(Db, today, "PC1").ToArray();
            Assert.Equal(new[] { "no site", "older" }, pc1Errors.Select(e => (string)Field(e, "Error_Detail")).ToArray());

            // Clearing at hour 1 removes the hour-1 and the previous-day errors and keeps hours 2
            // and 3, so rows dated up to and including the given time are deleted.
            Assert.True(DatabaseHelper.ClearErrorTable(Db, today.AddHours(1)));
            Assert.Equal(new[] { "no site", "other pc" }, new EntitiesModel(ConnectionString).Errors.Select(e => e.Error1).OrderBy(e => e).ToArray());

            // PC1 gets histories at hours 1, 3 and -2, and PC2 one at hour 2. GetHistory for today
            // and PC1 should return hours 3 then 1, skipping the earlier day and the other
            // converter.
            foreach (var hours in new[] { 1, 3, -2 })
                DatabaseHelper.SaveObjectToDb(Db, new ConversionHistory { DocumentId = "doc" + hours, OriginalFilename = "a.doc", PdfConverterId = pc1.PdfConverterId, SkylineInstanceId = instance.SkylineInstanceId, StatusId = StatusId("Complete"), StartTime = today.AddHours(hours), EndTime = today.AddHours(hours), TotalTime = 1.5 });
            DatabaseHelper.SaveObjectToDb(Db, new ConversionHistory { DocumentId = "docPC2", PdfConverterId = pc2.PdfConverterId, StatusId = StatusId("Error"), StartTime = today.AddHours(2), EndTime = today.AddHours(2) });
            var history = DatabaseHelper.GetHistory(new EntitiesModel(ConnectionString), today, "PC1").ToList();
            Assert.Equal(new[] { "doc3", "doc1" }, history.Select(h => h.DocumentId).ToArray());
            Assert.Equal(1.5, history[0].TotalTime);
        }

        [Fact]
        public void ConvertersAndWebsitesForTheApp()
        {
            var converter = AddConverter("Beta", 4);
            AddConverter("Alpha", 2, "Error");
            // These checks look for an existing converter name or priority among the stored rows.
            Assert.True(DatabaseHelper.IsPdfConverterConfigured(Db, "Beta"));
            Assert.False(DatabaseHelper.IsPdfConverterConfigured(Db, "Gamma"));
            Assert.True(DatabaseHelper.DoesPdfConverterPriorityExist(Db, 2));
            Assert.False(DatabaseHelper.DoesPdfConverterPriorityExist(Db, 3));
            var converters = DatabaseHelper.GetPdfConverters(Db).ToArray();
            // Each row pairs the converter name with its status name; sorting removes any
            // dependence on query order.
            Assert.Equal(new[] { "Alpha:Error", "Beta:Ready" }, converters.Select(c => (string)Field(c, "Name") + ":" + (string)Field(c, "Status")).OrderBy(c => c).ToArray());
            // Alpha was added after Beta, so this order shows the names come back sorted.
            Assert.Equal(new[] { "Alpha", "Beta" }, DatabaseHelper.GetPdfConverterNames(Db).ToArray());
            // The name lookup ignores case and returns the very object Db already tracks.
            Assert.Same(converter, DatabaseHelper.GetNodeDetails(Db, "bETA"));
            Assert.Null(DatabaseHelper.GetNodeDetails(Db, "Gamma"));

            Assert.Null(DatabaseHelper.GetSkylineDetailFromNodeName(Db, "one"));
            var one = AddInstance("one");
            AddInstance("two");
            // Website rows rename columns: SkylineName becomes Name, SkylineUrl becomes URL, and
            // UploadedDriverFolder becomes DriverFolder.
            var websites = DatabaseHelper.GetSkylineInstances(Db).OrderBy(w => w.Name).ToList();
            Assert.Equal(new[] { "one", "two" }, websites.Select(w => w.Name).ToArray());
            Assert.Equal(new object[] { one.SkylineInstanceId, "one.example", "up", "docs", "err", "drv", true },
                new object[] { websites[0].SkylineInstanceId, websites[0].URL, websites[0].UploadFolder, websites[0].DocumentsFolder, websites[0].ErrorsFolder, websites[0].DriverFolder, websites[0].Online });
            Assert.Equal(2, DatabaseHelper.GetSkylineInstanceDetails(Db).Count);
            Assert.Same(one, DatabaseHelper.GetSkylineDetailFromNodeName(Db, "one"));
            Assert.Same(one, DatabaseHelper.GetSkylinInstanceFromJob(Db, new Job { SkylineInstanceId = one.SkylineInstanceId }));
            // A job without an instance id finds no instance.
            Assert.Null(DatabaseHelper.GetSkylinInstanceFromJob(Db, new Job()));
            Assert.NotNull(DatabaseHelper.GetFirstSkylinInstance(Db));

            // The instance is found by name; a fresh context confirms Online was saved as false.
            DatabaseHelper.SetInstanceOffline(Db, "one");
            Assert.False(new EntitiesModel(ConnectionString).SkylineInstances.Single(s => s.SkylineName == "one").Online);
        }

        [Fact]
        public void OneObjectPerRowAndOnlyChangedColumnsAreWritten()
        {
            var converter = AddConverter("PC1", 1);
            // The lookup must return the tracked converter, so changes to node are changes to
            // converter.
            var node = DatabaseHelper.GetNodeDetails(Db, "PC1");
            Assert.Same(converter, node);
            node.ServiceStartCount = 7;
            // SetConverterStartTime saves the context, which also writes node's pending start
            // count of 7.
            Assert.True(DatabaseHelper.SetConverterStartTime(Db, node.PdfConverterId));
            Assert.Equal(7, new EntitiesModel(ConnectionString).PdfConverters.Single().ServiceStartCount);

            // A second context, as the admin app would, changes Online and Priority without Db
            // seeing it.
            using (var app = new EntitiesModel(ConnectionString))
            {
                var row = app.PdfConverters.Single();
                row.Online = false;
                row.Priority = 9;
                app.SaveChanges();
            }

            // Saving only Busy from Db must keep the other context's Online and Priority, so only
            // changed columns are written.
            node.Busy = true;
            Db.SaveChanges();
            using (var other = new EntitiesModel(ConnectionString))
            {
                var row = other.PdfConverters.Single();
                Assert.Equal(new object[] { false, 9, true }, new object[] { row.Online, row.Priority, row.Busy });
            }

            // A new lookup still returns the same object, now holding the values the other context
            // saved.
            Assert.Same(node, DatabaseHelper.GetNodeDetails(Db, "PC1"));
            Assert.Equal(9, node.Priority);
            Assert.False(node.Online);
        }
    }
}
