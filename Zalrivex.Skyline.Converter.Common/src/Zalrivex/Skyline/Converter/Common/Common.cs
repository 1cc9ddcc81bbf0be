/*
 * Opens a PDF with PdfPig, returns its page count and disposes the document when done.
 */
using UglyToad.PdfPig;

namespace Zalrivex.Skyline.Converter.Common
{
    public class Common
    {
        public static int GetPdfPageCount(string pdfFile)
        {
            using (var document = PdfDocument.Open(pdfFile))
            {
                return document.NumberOfPages;
            }
        }
    }
}
