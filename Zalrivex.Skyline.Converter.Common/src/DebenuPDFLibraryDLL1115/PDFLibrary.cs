using System;

namespace DebenuPDFLibraryDLL1115
{
    public partial class PDFLibrary
    {
        #region Methods

        /// <summary>
        /// Instructs the library to attempt to preserve unsafe content streams.
        /// </summary>
        public int UseUnsafeContentStreams(Int32 SafetyLevel)
        {
            // With no native library loaded, 0 is returned and nothing is set.
            if (dll == null)
            {
                // Not necessary to set dll.LastError since
                // this should not happen
                return 0;
            }
            // The native result passes through unchanged, and instanceID ties the setting to this
            // wrapper's own library instance.
            return dll.DebenuPDFLibraryUseUnsafeContentStreams(instanceID, SafetyLevel);
        }
        #endregion
    }
}
