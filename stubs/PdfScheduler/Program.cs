// Stand-in for the PDF Scheduler, another service of the product that can't be had here. Once a
// second it gives each job that has no converter to DatabaseHelper.GetFreeConverter's choice and
// marks that converter busy, and deletes the jobs of every converter that GetCompletedConverters
// lists, which lets the converter go back to Ready. It reads the database settings from
// C:\Skyline\PDFConverter.XML, as the converter does.
using System;
using System.Linq;
using System.Threading;
using Zalrivex.Skyline.Converter.Common;

namespace PdfScheduler
{
    internal static class Program
    {
        private static void Main()
        {
            var connectionString = "data source=" + ConfigHelper.GetString("SQLinstance") + ";initial catalog=SkylineConverter;persist security info=True;user id=" + ConfigHelper.GetString("SQLusername") + ";password=" + ConfigHelper.GetString("SQLpassword");
            Console.WriteLine("PDF Scheduler running");
            while (true)
            {
                try
                {
                    using (var dbContext = new EntitiesModel(connectionString))
                    {
                        foreach (var job in dbContext.Jobs.Where(j => j.PdfConverterId == Guid.Empty).OrderBy(j => j.SubmittedDate).ToList())
                        {
                            var converter = DatabaseHelper.GetFreeConverter(dbContext);
                            if (converter == null)
                                break;
                            job.PdfConverterId = converter.PdfConverterId;
                            dbContext.SaveChanges();
                            DatabaseHelper.SetNodeToBusy(dbContext, converter);
                            Console.WriteLine("Job " + job.Guid + " to " + converter.Name);
                        }
                        foreach (var converter in DatabaseHelper.GetCompletedConverters(dbContext).ToList())
                        {
                            if (DatabaseHelper.ConverterHasJob(converter.PdfConverterId, dbContext))
                            {
                                DatabaseHelper.DeleteAllJobs(dbContext, converter.PdfConverterId);
                                Console.WriteLine("Jobs of " + converter.Name + " deleted");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Scheduler error: " + ex.Message);
                }
                Thread.Sleep(1000);
            }
        }
    }
}
