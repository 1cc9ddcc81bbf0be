// Stand-in for the native half of the Debenu PDF Library 11.15 wrapper (DebenuPDFLibraryDLL1115.dll),
// which can't be had: it keeps each library instance's settings in memory.
using System;
using System.Collections.Generic;

namespace DebenuPDFLibraryDLL1115
{
    public partial class PDFLibrary
    {
        private readonly DLL dll = new DLL();
        private readonly int instanceID;

        public PDFLibrary()
        {
            instanceID = dll.DebenuPDFLibraryCreateLibrary();
        }

        internal class DLL
        {
            private readonly Dictionary<int, int> unsafeContentStreams = new Dictionary<int, int>();

            public int DebenuPDFLibraryCreateLibrary()
            {
                lock (unsafeContentStreams)
                {
                    var id = unsafeContentStreams.Count + 1;
                    unsafeContentStreams[id] = 0;
                    return id;
                }
            }

            public int DebenuPDFLibraryUseUnsafeContentStreams(Int32 instanceID, Int32 safetyLevel)
            {
                lock (unsafeContentStreams)
                {
                    if (!unsafeContentStreams.ContainsKey(instanceID))
                        return 0;
                    // Only stores the level; unlike the real library, nothing in this stub reads
                    // it back or changes how content streams are handled.
                    unsafeContentStreams[instanceID] = safetyLevel;
                    return 1;
                }
            }
        }
    }
}
