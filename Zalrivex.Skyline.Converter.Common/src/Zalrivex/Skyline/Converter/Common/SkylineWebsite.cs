using System;

namespace Zalrivex.Skyline.Converter.Common
{
    /// <summary>
    /// A Skyline web site as the admin app lists it.
    /// </summary>
    public class SkylineWebsite
    {
        public Guid SkylineInstanceId { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public string UploadFolder { get; set; }
        public string DocumentsFolder { get; set; }
        public string ErrorsFolder { get; set; }
        public string DriverFolder { get; set; }
        public bool Online { get; set; }
    }

    /// <summary>
    /// The answer of DatabaseHelper.IsAnyPdfConverterAvailable.
    /// </summary>
    public class AvailablePdfConverters
    {
        public int Count { get; set; }
        public int Online { get; set; }
        public string ErrorMessage { get; set; }
        public bool AllOffline { get; set; }
    }
}
