using NLog;
using RST.Data.SessionData;
using RstMailService.Report;
using RstMailServiceUtils.Cim;
using RstUtils;
using System;
using System.Linq;
using System.Text;

namespace RstMailService
{
    public static class Program
    {
        /// <summary>
        /// Prints the system report as text, or as HTML with --html; --localized prints it in the
        /// user's language.
        /// </summary>
        public static void Main(string[] args)
        {
            var localized = args.Contains("--localized");
            ILogger logger = LogManager.GetCurrentClassLogger();
            // The report's texts and the HTML template are UTF-8, whatever the console's locale.
            Console.OutputEncoding = new UTF8Encoding(false);

            using (var cimHelper = new CimHelper(logger))
            {
                var systemReport = new SystemReport(new RstData(), new ResourceFetcher(), cimHelper);
                var report = args.Contains("--html") ? systemReport.GetHtml(localized) : systemReport.GetString(localized);
                Console.WriteLine(report.GetAwaiter().GetResult());
            }
        }
    }
}
