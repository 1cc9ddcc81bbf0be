/*
 * Writes a message to the Windows Application event log under the source Skyline PDF Converter,
 * mapping the converter's own log level to an event entry type.
 */
using System.Diagnostics;

namespace Zalrivex.Skyline.Converter.Common
{
    public class EventLogHelper
    {
        public static void WriteEventLog(string error, string source, ConverterEnums.ErrLogType errorType)
        {
            // Any ErrLogType value without a case below is logged as an error.
            var eventLogEntryType = EventLogEntryType.Error;
            switch (errorType)
            {
                case ConverterEnums.ErrLogType.Error:
                    eventLogEntryType = EventLogEntryType.Error;
                    break;
                case ConverterEnums.ErrLogType.Information:
                    eventLogEntryType = EventLogEntryType.Information;
                    break;
                case ConverterEnums.ErrLogType.Warning:
                    eventLogEntryType = EventLogEntryType.Warning;
                    break;
            }

            using (EventLog eventLog = new EventLog("Application"))
            {
                eventLog.Source = "Skyline PDF Converter";
                // The entry reads "source - error" and always carries event ID 101.
                eventLog.WriteEntry(source + " - " + error, eventLogEntryType, 101);
            }
        }
    }
}
