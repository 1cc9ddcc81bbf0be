using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Zalrivex.Skyline.Converter.NodeService
{
    /// <summary>
    /// Renders PDF pages into JPEG files with MuPDF (mutool).
    /// </summary>
    public class Render
    {
        /// <summary>
        /// Renders pages 1 to pageCount of pdfFile at the resolution given in dpi into outputFolder,
        /// each named after the PDF without its extension followed by the page number, e.g.
        /// {guid}1.jpg. Returns false when a page cannot be rendered.
        /// </summary>
        public bool RenderPdfToImages(string pdfFile, string outputFolder, int pageCount, int dpi)
        {
            var name = Path.GetFileNameWithoutExtension(pdfFile);
            for (var page = 1; page <= pageCount; page++)
            {
                var png = Path.Combine(outputFolder, name + page + ".png");
                var start = new ProcessStartInfo("mutool", "draw -q -r " + dpi + " -o \"" + png + "\" \"" + pdfFile + "\" " + page)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                try
                {
                    using (var mutool = Process.Start(start))
                    {
                        mutool.WaitForExit();
                        if (mutool.ExitCode != 0 || !File.Exists(png))
                            return false;
                    }
                    using (var image = Image.FromFile(png))
                        image.Save(Path.Combine(outputFolder, name + page + ".jpg"), ImageFormat.Jpeg);
                    File.Delete(png);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
