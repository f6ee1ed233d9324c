// Stand-in for CrashReporterDotNET, a crash-report service that is not served here.
// Only the members Program.cs sets; Send writes the report to a file and to stderr instead of a dialog and an upload.
using System;
using System.IO;

namespace CrashReporterDotNET
{
    public class DoctorDumpSettings
    {
        public Guid ApplicationID { get; set; }
        public bool OpenReportInBrowser { get; set; }
        public bool SendAnonymousReportSilently { get; set; }
    }

    public class ReportCrash
    {
        public string ToEmail { get; set; }
        public bool AnalyzeWithDoctorDump { get; set; }
        public DoctorDumpSettings DoctorDumpSettings { get; set; }
        public bool CaptureScreen { get; set; }
        public bool IncludeScreenshot { get; set; }
        public string DeveloperMessage { get; set; }

        /// <summary>Writes the exception and the developer message to CrashReports/ in the working folder and to stderr.</summary>
        public void Send(Exception exception)
        {
            string report = "Crash report for " + ToEmail + "\r\n" + exception + "\r\n\r\n" + DeveloperMessage + "\r\n";
            Console.Error.WriteLine(report);
            Directory.CreateDirectory("CrashReports");
            File.WriteAllText(Path.Combine("CrashReports", "crash-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), report);
        }
    }
}
