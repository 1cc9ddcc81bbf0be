// Stand-in for a Skyline web site, which can't be had here.
//   SkylineSite.exe serve PREFIX LOGFILE   e.g. serve http://127.0.0.1:8080/ site.log
//     answers External/External.asmx's DocumentStatusChange and appends each call to LOGFILE as
//     document id, file size, page count, extension and status, tab separated.
//   SkylineSite.exe queue FILE WEBSITE_NAME
//     uploads FILE as the site does: copies it into the web site's UploadFolder as {job guid}{extension}
//     and adds its Job row, Ready and not yet assigned to a converter. Prints the job guid.
// Both read the database settings from C:\Skyline\PDFConverter.XML, as the converter does.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Zalrivex.Skyline.Converter.Common;

namespace SkylineSite
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "serve")
                Serve(args[1], args[2]);
            else if (args.Length == 3 && args[0] == "queue")
                return Queue(args[1], args[2]);
            else
                Console.Error.WriteLine("Usage: SkylineSite.exe serve PREFIX LOGFILE | queue FILE WEBSITE_NAME");
            return 1;
        }

        private static void Serve(string prefix, string logFile)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("Skyline site listening on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                string reply;
                try
                {
                    XNamespace service = "http://tempuri.org/";
                    var call = XDocument.Load(context.Request.InputStream).Descendants(service + "DocumentStatusChange").Single();
                    var line = string.Join("\t", new[] { "documentId", "fileSize", "pageCount", "fileExtn", "status" }.Select(n => (string)call.Element(service + n)));
                    File.AppendAllText(logFile, line + Environment.NewLine);
                    Console.WriteLine(line);
                    reply = "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><DocumentStatusChangeResponse xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";
                    context.Response.ContentType = "text/xml; charset=utf-8";
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    reply = ex.Message;
                }
                var body = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static int Queue(string file, string websiteName)
        {
            var connectionString = "data source=" + ConfigHelper.GetString("SQLinstance") + ";initial catalog=SkylineConverter;persist security info=True;user id=" + ConfigHelper.GetString("SQLusername") + ";password=" + ConfigHelper.GetString("SQLpassword");
            using (var dbContext = new EntitiesModel(connectionString))
            {
                var website = DatabaseHelper.GetSkylineDetailFromNodeName(dbContext, websiteName);
                if (website == null)
                {
                    Console.Error.WriteLine("No web site named " + websiteName);
                    return 1;
                }
                var guid = Guid.NewGuid();
                var extension = Path.GetExtension(file);
                File.Copy(file, Path.Combine(website.UploadFolder, guid + extension));
                DatabaseHelper.SaveObjectToDb(dbContext, new Job
                {
                    Guid = guid,
                    Filename = guid + extension,
                    OriginalFilename = Path.GetFileName(file),
                    FileExtn = extension,
                    SubmittedDate = DateTime.Now,
                    SkylineInstanceId = website.SkylineInstanceId,
                    StatusId = DatabaseHelper.GetStatusId("Ready", dbContext)
                });
                Console.WriteLine(guid);
                return 0;
            }
        }
    }
}
