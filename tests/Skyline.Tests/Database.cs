/*
 * Gives every database test the same starting point: the DatabaseTest constructor empties the job,
 * error, history, converter and instance tables and re-seeds the statuses before any test body
 * runs. Helpers insert converters, instances and jobs through DatabaseHelper.SaveObjectToDb on the
 * one context Db. Field reads columns from anonymous rows by reflection. Dispose releases Db when
 * xUnit finishes each test.
 */
using System;
using System.Linq;
using Xunit;
using Zalrivex.Skyline.Converter.Common;

namespace Skyline.Tests
{
    /// <summary>Tests that share the SkylineConverter database on MariaDB run one at a time.</summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>Empties the tables, adds the statuses and gives each test its own context.</summary>
    public abstract class DatabaseTest : IDisposable
    {
        /// <summary>
        /// Tests open extra contexts with this string to read what reached the database, rather
        /// than the objects Db has cached.
        /// </summary>
        public const string ConnectionString = "data source=127.0.0.1;initial catalog=SkylineConverter;persist security info=True;user id=skyline;password=skyline";

        protected readonly EntitiesModel Db = new EntitiesModel(ConnectionString);

        protected DatabaseTest()
        {
            ClearTables(Db);
        }

        public static void ClearTables(EntitiesModel db)
        {
            // Deletes are only queued until the single SaveChanges below; the Status table is
            // never cleared.
            db.Delete(db.Jobs);
            db.Delete(db.Errors);
            db.Delete(db.ConversionHistories);
            db.Delete(db.PdfConverters);
            db.Delete(db.SkylineInstances);
            db.SaveChanges();
            string error;
            // The result and error are ignored here; the tests expect exactly eight statuses to
            // exist afterwards.
            DatabaseHelper.CheckStatuses(db, out error);
        }

        protected Guid StatusId(string name)
        {
            return DatabaseHelper.GetStatusId(name, Db);
        }

        protected PdfConverter AddConverter(string name, int priority, string status = "Ready", bool online = true, bool busy = false, DateTime? startTime = null)
        {
            // A status name missing from the table makes StatusId return Guid.Empty rather than
            // throw.
            var converter = new PdfConverter { Name = name, Priority = priority, StatusId = StatusId(status), Online = online, Busy = busy, StartTime = startTime, Path = "C:\\Skyline\\ConverterIN" };
            DatabaseHelper.SaveObjectToDb(Db, converter);
            return converter;
        }

        protected SkylineInstance AddInstance(string name)
        {
            var instance = new SkylineInstance { SkylineName = name, SkylineUrl = name + ".example", UploadFolder = "up", DocumentsFolder = "docs", ErrorsFolder = "err", UploadedDriverFolder = "drv", Online = true };
            DatabaseHelper.SaveObjectToDb(Db, instance);
            return instance;
        }

        protected Job AddJob(Guid converterId, Guid instanceId, DateTime? submitted = null)
        {
            var guid = Guid.NewGuid();
            // Deriving Filename from the new Guid keeps every job's file name unique. A null
            // submitted date means now, which keeps the second job in the stalled-job test fresh.
            var job = new Job { Guid = guid, PdfConverterId = converterId, SkylineInstanceId = instanceId, StatusId = StatusId("Ready"), Filename = guid + ".pdf", OriginalFilename = "a.pdf", FileExtn = ".pdf", SubmittedDate = submitted ?? DateTime.Now };
            DatabaseHelper.SaveObjectToDb(Db, job);
            return job;
        }

        /// <summary>A column of a row that DatabaseHelper projects into an anonymous type.</summary>
        protected static object Field(object row, string name)
        {
            // A wrong property name gives a null PropertyInfo, so this throws
            // NullReferenceException and fails the test.
            return row.GetType().GetProperty(name).GetValue(row);
        }

        public virtual void Dispose()
        {
            Db.Dispose();
        }
    }
}
