/*
 * Resizes page images on disk and reports the size of a job's PDF output. GetFileSize looks for
 * one PDF named after the job's Guid inside a folder of the same name under the instance's
 * documents folder. Both ResizeImages overloads read each listed image, or every .jpg in node.Path
 * when no list is given, and scale it. They save each result into node.Path under a zero-padded
 * number that GenerateFileNumber builds from the number GetFileNumber reads out of the source
 * filename.
 */
using System;
using System.IO;
using System.ServiceProcess;
using System.Text;
using Zalrivex.Skyline.Converter;
using Zalrivex.Skyline.Converter.Common;
using System.Drawing;
using System.Drawing.Imaging;

namespace Zalrivex.Skyline.Converter.Common
{
    public class ImageHelper
    {
        public static int GetFileSize(Job job, SkylineInstance skylineInstance)
        {
            try
            {
                // Only the folder DocumentsFolder/<Guid> is searched, for the exact name
                // "<Guid>.pdf", so a missing folder throws and is reported as 0.
                var fileArray =
                Directory.GetFiles(Path.Combine(skylineInstance.DocumentsFolder, job.Guid.ToString()), job.Guid + ".pdf");
                // Zero matches fall through to return 0; the length is cast to int.
                if (fileArray.Length == 1)
                {
                    var file = new FileInfo(fileArray[0]);
                    return (int) file.Length;
                }
            }
            catch (Exception )
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Resizes the images with the HEIGH and WIDTH
        /// </summary>
        /// <returns>False when an image could not be loaded, resized or saved</returns>
        public static bool ResizeImages(int width, int height, System.Drawing.Imaging.ImageFormat format, string [] imageList, PdfConverter node, string exten)
        {
            try
            {
                // A null list means every .jpg in node.Path is processed.
                if (imageList == null)
                {
                    imageList = Directory.GetFiles(node.Path, @"*.jpg");
                }

                foreach (var fi in imageList)
                {
                    using (var img = Image.FromFile(fi))
                    {
                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);

                        int targetWidth = width;

                        //Height * width/Width
                        int targetHeight = img.Height * targetWidth / img.Width;

                        // Scales to the requested width first, then clamps to the height if
                        // needed. For example, a 1000×500 image with width 200 and height 300
                        // gives 200×100, while a 500×1000 image gives a height of 400, which is
                        // over 300, so it becomes 150×300.
                        if (targetHeight > height)
                        {
                            targetWidth = img.Width * height / img.Height;
                            targetHeight = height;
                        }

                        using (Image t = img.GetThumbnailImage(targetWidth, targetHeight, null, new IntPtr()))
                        {
                            img.Dispose();

                            // save the resized file
                            string filename = Path.GetFileName(fi);
                            // The output overwrites any file with the same number and extension in
                            // node.Path.
                            string filenumber = GenerateFileNumber(1000, GetFileNumber(filename));

                            string fileLocation = Path.Combine(node.Path, filenumber + "." + exten);
                            t.Save(fileLocation, format);
                            t.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure stops the loop, and files already saved for earlier images stay on
                // disk.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shrinks only images wider than maxWidth, keeping their aspect ratio. Narrower images are
        /// written at their own size.
        /// </summary>
        public static bool ResizeImages(System.Drawing.Imaging.ImageFormat format, string [] imageList, PdfConverter node, int maxWidth, string extn)
        {
            try
            {
                if (imageList == null)
                {
                    imageList = Directory.GetFiles(node.Path, @"*.jpg");
                }

                foreach (var fi in imageList)
                {
                    int width = 80, height =100;
                    using (var img = Image.FromFile(fi))
                    {
                        var aspectRatio = (float) img.Height/img.Width;

                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        img.RotateFlip(RotateFlipType.Rotate180FlipNone);

                        // For example, a 1600×1200 image with maxWidth 800 has ratio 0.75 and
                        // becomes 800×600. The starting values 80 and 100 are always replaced by
                        // one of the two branches.
                        if (img.Width > maxWidth)
                        {
                            width = maxWidth;
                            height = (int) (width*aspectRatio);
                        }
                        else
                        {
                            width = img.Width;
                            height = img.Height;
                        }

                        using (Image t = img.GetThumbnailImage(width, height, null, new IntPtr()))
                        {
                            img.Dispose();

                            // save the resized file
                            string filename = Path.GetFileName(fi);
                            string filenumber = GenerateFileNumber(1000, GetFileNumber(filename));

                            string fileLocation = Path.Combine(node.Path, filenumber + "." + extn);
                            t.Save(fileLocation, format);
                            t.Dispose();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        protected static bool Abort()
        {
            return true;
        }

        /// <summary>
        /// Writes one more zero than the digit-count difference. With maxpagecount 1000 (4 digits)
        /// and page 7 (1 digit), leadcount is 3, the loop runs four times, and the result is
        /// "00007".
        /// </summary>
        private static string GenerateFileNumber(int maxpagecount, int pagenumber)
        {
            var sb = new StringBuilder();
            int length = maxpagecount.ToString().Length;
            int leadcount = length - pagenumber.ToString().Length;
            for (int i = 0; i <= leadcount; i++)
                sb.Append("0");

            sb.Append(pagenumber.ToString());
            return sb.ToString();
        }

        /// <summary>
        /// Names shorter than 36 characters count as page 1.
        /// </summary>
        private static int GetFileNumber(string filename)
        {
            if (filename.Length < 36)
                return 1;
            // Takes the characters from position 36 up to the first dot. A name with no dot, or
            // with non-digits there, throws and makes ResizeImages return false.
            int totallength = filename.IndexOf(".") - 36;
            return int.Parse(filename.Substring(36, totallength));
        }
    
    }
}
