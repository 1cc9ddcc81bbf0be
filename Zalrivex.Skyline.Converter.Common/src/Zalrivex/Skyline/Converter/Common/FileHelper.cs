/*
 * Looks up the size in bytes of the PDF named after a job's Guid in a converter node's folder.
 */
using System;
using System.IO;

namespace Zalrivex.Skyline.Converter.Common
{
    public class FileHelper
    {
        public static int GetFileSize(Job job, PdfConverter node)
        {
            try
            {
                FileInfo file = new FileInfo(Path.Combine(node.Path, job.Guid + ".pdf"));
                return Convert.ToInt32(file.Length); // return file size in bytes
            }
            catch (Exception)
            {
                // A missing or unreadable file, or a size above Int32.MaxValue, returns 0.
                return 0;
            }
        }
    }
}
