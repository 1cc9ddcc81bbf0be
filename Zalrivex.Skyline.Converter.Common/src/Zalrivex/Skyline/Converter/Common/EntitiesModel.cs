/*
 * Maps the SkylineConverter database. EntitiesModel is an OpenAccessContext in which each property
 * returns GetAll<T>() for one entity type. The classes below carry LinqToDB Table, PrimaryKey and
 * Column attributes that name their tables and columns. Callers build LINQ filters and counts on
 * these IQueryable properties, for example the per-converter counts of ConversionHistory and Error
 * rows in the form's refresh.
 */
using System;
using System.Configuration;
using System.Linq;
using LinqToDB.Mapping;
using Telerik.OpenAccess;

namespace Zalrivex.Skyline.Converter.Common
{
    /// <summary>
    /// The SkylineConverter database model. The default constructor takes the connection string
    /// named SkylineConverterConnection from the application's configuration file.
    /// </summary>
    public partial class EntitiesModel : OpenAccessContext
    {
        private static readonly string connectionStringName = "SkylineConverterConnection";

        /// <summary>
        /// If the configuration has no entry by that name, null is passed to the base constructor.
        /// </summary>
        public EntitiesModel()
            : base(ConfigurationManager.ConnectionStrings[connectionStringName] == null ? null : ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString)
        {
        }

        public EntitiesModel(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Each read calls GetAll&lt;T&gt;() again; the context keeps no list in its own fields.
        /// </summary>
        public IQueryable<PdfConverter> PdfConverters { get { return this.GetAll<PdfConverter>(); } }

        public IQueryable<Status> Status { get { return this.GetAll<Status>(); } }

        public IQueryable<Job> Jobs { get { return this.GetAll<Job>(); } }

        public IQueryable<Error> Errors { get { return this.GetAll<Error>(); } }

        public IQueryable<ConversionHistory> ConversionHistories { get { return this.GetAll<ConversionHistory>(); } }

        public IQueryable<SkylineInstance> SkylineInstances { get { return this.GetAll<SkylineInstance>(); } }
    }

    /// <summary>
    /// The form saves rows with Name set to the machine name, and rejects a duplicate Priority
    /// before inserting one.
    /// </summary>
    [Table("PdfConverter")]
    public class PdfConverter
    {
        [PrimaryKey] public Guid PdfConverterId { get; set; }
        [Column] public string Name { get; set; }
        [Column] public int Priority { get; set; }
        [Column] public Guid StatusId { get; set; }
        /// <summary>
        /// While true, a pending close of the form is held back.
        /// </summary>
        [Column] public bool Busy { get; set; }
        [Column] public bool Online { get; set; }
        /// <summary>
        /// Nullable, so a converter may have no start time.
        /// </summary>
        [Column] public DateTime? StartTime { get; set; }
        [Column] public int ServiceStartCount { get; set; }
        [Column] public string Path { get; set; }
    }

    [Table("Status")]
    public class Status
    {
        [PrimaryKey] public Guid StatusId { get; set; }
        [Column] public string Name { get; set; }
    }

    [Table("Job")]
    public class Job
    {
        [PrimaryKey] public Guid JobId { get; set; }
        [Column] public Guid Guid { get; set; }
        /// <summary>
        /// Links to the converter, status and instance only by Guid ids; there are no navigation
        /// properties.
        /// </summary>
        [Column] public Guid PdfConverterId { get; set; }
        [Column] public Guid StatusId { get; set; }
        [Column] public Guid SkylineInstanceId { get; set; }
        [Column] public string Filename { get; set; }
        [Column] public string OriginalFilename { get; set; }
        [Column] public string FileExtn { get; set; }
        [Column] public DateTime SubmittedDate { get; set; }
    }

    [Table("SkylineInstance")]
    public class SkylineInstance
    {
        [PrimaryKey] public Guid SkylineInstanceId { get; set; }
        [Column] public string SkylineName { get; set; }
        [Column] public string SkylineUrl { get; set; }
        [Column] public string UploadFolder { get; set; }
        [Column] public string DocumentsFolder { get; set; }
        [Column] public string ErrorsFolder { get; set; }
        [Column] public string UploadedDriverFolder { get; set; }
        [Column] public bool Online { get; set; }
    }

    [Table("Error")]
    public class Error
    {
        [PrimaryKey] public Guid ErrorId { get; set; }
        [Column] public Guid PdfConverterId { get; set; }
        [Column] public Guid SkylineInstanceId { get; set; }
        [Column] public string Function { get; set; }
        [Column] public string Error1 { get; set; }
        /// <summary>
        /// Compared against the refresh window to count new errors per converter.
        /// </summary>
        [Column] public DateTime Date { get; set; }
    }

    [Table("ConversionHistory")]
    public class ConversionHistory
    {
        [PrimaryKey] public Guid ConversionHistoryId { get; set; }
        [Column] public string DocumentId { get; set; }
        [Column] public string OriginalFilename { get; set; }
        [Column] public Guid SkylineInstanceId { get; set; }
        [Column] public Guid PdfConverterId { get; set; }
        [Column] public Guid StatusId { get; set; }
        [Column] public DateTime StartTime { get; set; }
        /// <summary>
        /// Compared against the refresh window to count new conversions per converter.
        /// </summary>
        [Column] public DateTime EndTime { get; set; }
        [Column] public double TotalTime { get; set; }
    }
}
