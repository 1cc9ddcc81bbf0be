using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using netDumbster.smtp;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Writer;
using Xunit;
using Zalrivex.Skyline.Converter.Common;

namespace Skyline.Tests
{
    /// <summary>The shared library's file-level jobs; none needs the database (the collection keeps port 25 for one test at a time).</summary>
    [Collection("Database")]
    public class CommonLibraryTests
    {
        internal static string NewFolder()
        {
            var path = Path.Combine(Path.GetTempPath(), "skyline-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        internal static void WriteJpeg(string path, int width, int height)
        {
            using (var bitmap = new Bitmap(width, height))
                bitmap.Save(path, ImageFormat.Jpeg);
        }

        internal static void WritePdf(string path, int pages)
        {
            var builder = new PdfDocumentBuilder();
            for (var i = 0; i < pages; i++)
                builder.AddPage(PageSize.A4);
            File.WriteAllBytes(path, builder.Build());
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            ConfigHelper.Save("TestString", "abc");
            ConfigHelper.Save("TestFlag", "true");
            ConfigHelper.Save("TestNumber", "42");
            ConfigHelper.Save("TestNumber", "43");

            Assert.True(File.Exists(Path.Combine("C:\\Skyline", "PDFConverter.XML")));
            Assert.Equal("abc", ConfigHelper.GetString("TestString"));
            Assert.True(ConfigHelper.GetBoolean("TestFlag"));
            Assert.Equal(43, ConfigHelper.GetInt("TestNumber"));
            Assert.Null(ConfigHelper.GetString("NoSuchKey"));
            Assert.Null(ConfigHelper.GetInt("NoSuchKey"));
        }

        [Fact]
        public void LogFileIsWrittenAndRolledOverPastTwoMegabytes()
        {
            var name = "Test" + Guid.NewGuid().ToString("N") + ".txt";
            var path = Path.Combine("C:\\Skyline\\Logfiles", name);
            Assert.True(DebugHelper.CreateLogFile(name));
            DebugHelper.LogMessage("first message", name);
            Assert.Contains("first message", File.ReadAllText(path));

            File.AppendAllText(path, new string('x', 2100000));
            DebugHelper.LogMessage("after rollover", name);

            var old = Path.Combine("C:\\Skyline\\Logfiles", Path.GetFileNameWithoutExtension(name) + ".old");
            Assert.Contains("first message", File.ReadAllText(old));
            Assert.DoesNotContain("first message", File.ReadAllText(path));
            Assert.Contains("after rollover", File.ReadAllText(path));

            // A file where the log folder should be: the folder can't be made, and logging still
            // returns to its caller.
            var current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = NewFolder();
            try
            {
                File.WriteAllText("C:\\Skyline\\Logfiles", "not a folder");
                DebugHelper.LogMessage("no folder", name);
                DebugHelper.LogMessage("no folder", name, "Test");
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void FirstPageImageBecomesThumbnailNoWiderThanLimit()
        {
            var node = new PdfConverter { Path = NewFolder() };
            WriteJpeg(Path.Combine(node.Path, Guid.NewGuid() + "1.jpg"), 200, 300);

            Assert.True(ImageHelper.ResizeImages(ImageFormat.Jpeg, null, node, 80, "jpg"));

            using (var thumbnail = Image.FromFile(Path.Combine(node.Path, "00001.jpg")))
            {
                Assert.Equal(80, thumbnail.Width);
                Assert.Equal(120, thumbnail.Height);
            }
        }

        [Fact]
        public void ResizeToWidthAndHeightKeepsAspectRatioUnderBothLimits()
        {
            var node = new PdfConverter { Path = NewFolder() };
            WriteJpeg(Path.Combine(node.Path, Guid.NewGuid() + "2.jpg"), 200, 400);

            Assert.True(ImageHelper.ResizeImages(100, 100, ImageFormat.Jpeg, null, node, "jpeg"));

            using (var image = Image.FromFile(Path.Combine(node.Path, "00002.jpeg")))
            {
                Assert.Equal(50, image.Width);
                Assert.Equal(100, image.Height);
            }

            File.WriteAllText(Path.Combine(node.Path, Guid.NewGuid() + "3.jpg"), "not an image");
            Assert.False(ImageHelper.ResizeImages(100, 100, ImageFormat.Jpeg, null, node, "jpeg"));
        }

        [Fact]
        public void PageCountOfPdf()
        {
            var pdf = Path.Combine(NewFolder(), "three.pdf");
            WritePdf(pdf, 3);
            Assert.Equal(3, Common.GetPdfPageCount(pdf));
        }

        [Fact]
        public void NeeviaTempFolderIsEmptiedAndRemoved()
        {
            var root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "DEF_FOLDERS", "IN"));
            Directory.CreateDirectory(Path.Combine(root, "temp", "sub"));
            File.WriteAllText(Path.Combine(root, "temp", "sub", "left.tmp"), "x");

            Assert.True(NeeviaHelper.ClearNeevaFolders(Path.Combine(root, "DEF_FOLDERS", "IN")));
            Assert.False(Directory.Exists(Path.Combine(root, "temp")));
            Assert.True(NeeviaHelper.ClearNeevaFolders(Path.Combine(root, "DEF_FOLDERS", "IN")));
        }

        [Fact]
        public void ProcessesAreKilledByName()
        {
            var process = Process.Start("sleep", "60");
            Thread.Sleep(500);
            Assert.True(ProcessHelper.KillProcessByName("sleep", 60));
            Assert.False(process.HasExited);

            Assert.True(ProcessHelper.KillProcessByName("sleep", 0));
            Assert.True(process.WaitForExit(5000));

            Process.Start("sleep", "60");
            Thread.Sleep(500);
            Assert.True(ProcessHelper.KillProcessByNameNow("sleep"));
            Assert.Empty(Process.GetProcessesByName("sleep"));
        }

        [Fact]
        public void EmailReachesTheSmtpServer()
        {
            using (var server = SimpleSmtpServer.Start(25))
            {
                EmailHelper.SendMessageNow("127.0.0.1", "", "", "admin@example.com", "converter@example.com", "Now", "sent at once");
                Assert.Equal(1, server.ReceivedEmailCount);

                EmailHelper.SendMessage("127.0.0.1", "", "", "admin@example.com", "converter@example.com", "Later", "sent behind");
                for (var i = 0; i < 50 && server.ReceivedEmailCount < 2; i++)
                    Thread.Sleep(100);
                Assert.Equal(new[] { "Later", "Now" }, server.ReceivedEmail.Select(m => m.Subject).OrderBy(s => s).ToArray());
            }
        }
    }
}
