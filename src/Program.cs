/*
 * Runs the game after hooking a handler for unhandled exceptions. The handler turns a crash into a
 * report sent through the CrashReporterDotNET library and then ends the process. The report's
 * developer message is built from WMI queries for processor and video controller properties, plus
 * a dump of the static galaxy settings on Level. Each property is read in its own guard, so one
 * missing value does not lose the rest. ReportCrash counts its calls in alreadyCrashed and exits
 * without reporting on the fifth call.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using System.Management;
using CrashReporterDotNET;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Predestination
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Public and static, so it can be reached as Program.game; it is assigned once in Main.
        /// </summary>
        public static Game1 game;

        /// <summary>
        /// Creating it makes the runtime run NvOptimusEnablementExporter's static constructor. On
        /// Windows, that constructor looks up the NvOptimusEnablement export in the executable and,
        /// if it finds it, writes 1 there under a temporary read-write page protection.
        /// </summary>
        private static NvOptimusEnablementExporter exporter = new NvOptimusEnablementExporter();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The AppDomain handler catches every unhandled exception, but the process is ending
            // by then, so that path exits once the report has been made.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainOnUnhandledException);
            // Run returns only when the game loop ends, after which Main finishes.
            game = new Game1();
            game.Run();
        }

        /// <summary>
        /// Reports first and then exits with code 0, so the process ends after a crash even though
        /// ReportCrash itself returns normally.
        /// </summary>
        static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
        {
            ReportCrash((Exception)unhandledExceptionEventArgs.ExceptionObject);
            System.Environment.Exit(0);
        }
        /// <summary>
        /// Counts the reports made so far; being static, it counts across every handler and thread
        /// for the life of the process.
        /// </summary>
        public static int alreadyCrashed = 0;
        /// <summary>
        /// Sends the same report as the AppDomain handler but does not end the process, and its
        /// calls count toward the cap in ReportCrash.
        /// </summary>
        static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ReportCrash(e.Exception);
        }

        /// <summary>
        /// Calls 1 to 4 each send a report and raise the count, which reaches 4 after the fourth.
        /// The fifth call finds 4, which is above 3, and exits with code 0 before reporting.
        /// </summary>
        static void ReportCrash(Exception exception)
        {
            if (alreadyCrashed > 3)
            {
                System.Environment.Exit(0);
            }
            alreadyCrashed++;
            DoctorDumpSettings ddSettings = new DoctorDumpSettings();
            ddSettings.ApplicationID = new Guid("00000000-0000-0000-0000-000000000000");
            ddSettings.OpenReportInBrowser = false;
            ddSettings.SendAnonymousReportSilently = false;

            string processorId = string.Empty;

            // Queries the processor class only for an ID. The loop breaks after the first
            // instance, so with several processors only the first ID reaches the CPU ID line, and
            // with none the line stays empty.
            ManagementClass managClass = new ManagementClass("win32_processor");
            ManagementObjectCollection managCollection = managClass.GetInstances();
            foreach (ManagementObject managObj in managCollection)
            {
                // Convert.ToString gives an empty string when the property is null.
                processorId = Convert.ToString(managObj.Properties["processorID"].Value);
                break;
            }


            // The message reads in this order: the CPU ID line, one block per processor, one block
            // per video controller, and last the galaxy block, separated by CRLF.
            string devMessage = "CPU ID: " + processorId + "\r\n";
            // Only the property reads inside CPUData and GPUData are guarded, so an exception from
            // creating or running a query itself propagates out of ReportCrash before Send is
            // reached.
            devMessage += Program.CPUData() + "\r\n";
            devMessage += Program.GPUData() + "\r\n";
            devMessage += Program.GameData();


            // Screen capture is requested and included, and analysis uses the settings built
            // above.
            ReportCrash reportCrash = new ReportCrash
            {
                ToEmail = "crashes@gamestudio.example",
                AnalyzeWithDoctorDump = true,
                DoctorDumpSettings = ddSettings,
                CaptureScreen = true,
                IncludeScreenshot = true,
                DeveloperMessage = devMessage
            };

            reportCrash.Send(exception);
        }
        /// <summary>
        /// Returns the galaxy settings as labelled lines under a heading. With no galaxy, it
        /// returns only the heading and a null marker. If reading a field throws, the lines
        /// appended before it are kept and the rest are left out.
        /// </summary>
        public static string GameData()
        {
            string toret = "";
            toret += "\r\n";
            toret += "---------------- GALAXY SETUP ----------------" + "\r\n";
            // Checked before the try, so a missing galaxy produces an explicit marker instead of
            // an empty section.
            if (Level.galaxy == null)
            {
                toret += "[Galaxy is null]" + "\r\n"; 
            }
            else
            {
                try
                {
                    // The seed is read from Level itself and first, so it is printed even when a
                    // later galaxy field throws.
                    toret += "Level Seed -  " + Level.seed + "\r\n";
                    toret += "Galaxy Generated? -  " + Level.galaxy.generated + "\r\n";
                    toret += "\r\n";
                    toret += "Galaxy Age -  " + Level.galaxy.gage + "\r\n";
                    toret += "Galaxy Type -  " + Level.galaxy.gtype + "\r\n";
                    toret += "Galaxy Size -  " + Level.galaxy.gsize + "\r\n";
                    toret += "Galaxy 2d? -  " + Level.galaxy.flat + "\r\n";
                    toret += "Revenant Attacks -  " + Level.galaxy.revenantAttackTypeRecorded + "\r\n";
                    toret += "Wormholes Enabled? -  " + Level.galaxy.wormholesEnabled + "\r\n";
                }
                catch (Exception e)
                {

                }
                
            }
            
            return toret;
        }
        /// <summary>
        /// Returns one block per Win32_VideoController instance, each starting with a blank line
        /// and a separator and then a fixed list of properties; with no controllers it returns an
        /// empty string.
        /// </summary>
        public static string GPUData()
        {

            ManagementObjectSearcher gpuinfo = new ManagementObjectSearcher("select * from Win32_VideoController");
            string mesij = "";
            foreach (ManagementObject gpu in gpuinfo.Get())
            {
                mesij += "\r\n";
                mesij += "---------------- GPU INFO ----------------" + "\r\n";
                // Each property sits in its own try, so a name the object lacks makes the indexer
                // throw and produces a Not Found line for that property alone, while the others
                // are still read.
                try
                {
                    // A property that exists but holds null concatenates as nothing, leaving the
                    // label and dash with no value, which is different from the Not Found text.
                    mesij += "Name  -  " + gpu["Name"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Name  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Description  -  " + gpu["Description"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Description  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "DeviceID  -  " + gpu["DeviceID"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "DeviceID  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Status  -  " + gpu["Status"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Status  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "StatusInfo  -  " + gpu["StatusInfo"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "StatusInfo  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "InstalledDisplayDrivers  -  " + gpu["InstalledDisplayDrivers"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "InstalledDisplayDrivers  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "DriverVersion  -  " + gpu["DriverVersion"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "DriverVersion  -  [Not Found]" + "\r\n";
                }
                try
                {
                    // WMI returns date-valued properties, such as this one, DriverDate and
                    // TimeOfLastReset, as strings, and they are printed without conversion.
                    mesij += "InstallDate  -  " + gpu["InstallDate"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "InstallDate  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "DriverDate  -  " + gpu["DriverDate"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "DriverDate  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "VideoProcessor  -  " + gpu["VideoProcessor"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "VideoProcessor  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "VideoArchitecture  -  " + gpu["VideoArchitecture"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "VideoArchitecture  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "VideoMemoryType  -  " + gpu["VideoMemoryType"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "VideoMemoryType  -  [Not Found]" + "\r\n";
                }
                try
                {
                    // Printed as the raw number the query returns, with no unit conversion.
                    mesij += "AdapterRAM  -  " + gpu["AdapterRAM"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "AdapterRAM  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "AdapterDACType  -  " + gpu["AdapterDACType"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "AdapterDACType  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "AdapterCompatibility  -  " + gpu["AdapterCompatibility"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "AdapterCompatibility  -  [Not Found]" + "\r\n";
                }
                try
                {
                    // Code-valued properties such as this one are printed as their numbers and are
                    // not mapped to names.
                    mesij += "Availability  -  " + gpu["Availability"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Availability  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentHorizontalResolution  -  " + gpu["CurrentHorizontalResolution"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentHorizontalResolution  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentVerticalResolution  -  " + gpu["CurrentVerticalResolution"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentVerticalResolution  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentRefreshRate  -  " + gpu["CurrentRefreshRate"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentRefreshRate  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentBitsPerPixel  -  " + gpu["CurrentBitsPerPixel"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentBitsPerPixel  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentScanMode  -  " + gpu["CurrentScanMode"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentScanMode  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "VideoMode  -  " + gpu["VideoMode"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "VideoMode  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "VideoModeDescription  -  " + gpu["VideoModeDescription"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "VideoModeDescription  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "ErrorCleared  -  " + gpu["ErrorCleared"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "ErrorCleared  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "ErrorDescription  -  " + gpu["ErrorDescription"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "ErrorDescription  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "LastErrorCode  -  " + gpu["LastErrorCode"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "LastErrorCode  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "TimeOfLastReset  -  " + gpu["TimeOfLastReset"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "TimeOfLastReset  -  [Not Found]" + "\r\n";
                }

            }
            return mesij;
        }
        /// <summary>
        /// Follows the same pattern as GPUData for each Win32_Processor instance: a blank line and
        /// a separator, then one line per property, with Not Found for a name the object lacks and
        /// an empty value for null.
        /// </summary>
        public static string CPUData()
        {

            ManagementObjectSearcher gpuinfo = new ManagementObjectSearcher("select * from Win32_Processor");
            string mesij = "";
            foreach (ManagementObject cpu in gpuinfo.Get())
            {
                // The blank line keeps consecutive processor blocks apart in the message.
                mesij += "\r\n";
                mesij += "---------------- CPU INFO ----------------" + "\r\n";
                try
                {
                    mesij += "DeviceID  -  " + cpu["DeviceID"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "DeviceID  -  [Not Found]" + "\r\n";
                }
                try
                {
                    // Printed here for every processor, whereas the CPU ID line in ReportCrash
                    // carries only the first instance's value.
                    mesij += "ProcessorId  -  " + cpu["ProcessorId"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "ProcessorId  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "UniqueId  -  " + cpu["UniqueId"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "UniqueId  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "SerialNumber  -  " + cpu["SerialNumber"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "SerialNumber  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Name  -  " + cpu["Name"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Name  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "SystemName  -  " + cpu["SystemName"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "SystemName  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Description  -  " + cpu["Description"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Description  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Family  -  " + cpu["Family"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Family  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Manufacturer  -  " + cpu["Manufacturer"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Manufacturer  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Version  -  " + cpu["Version"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Version  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "Status  -  " + cpu["Status"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "Status  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "StatusInfo  -  " + cpu["StatusInfo"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "StatusInfo  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CpuStatus  -  " + cpu["CpuStatus"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CpuStatus  -  [Not Found]" + "\r\n";
                }
                try
                {
                    // Clock values are read when the report is built, so CurrentClockSpeed
                    // reflects that moment.
                    mesij += "MaxClockSpeed  -  " + cpu["MaxClockSpeed"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "MaxClockSpeed  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentClockSpeed  -  " + cpu["CurrentClockSpeed"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentClockSpeed  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "CurrentVoltage  -  " + cpu["CurrentVoltage"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "CurrentVoltage  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "VoltageCaps  -  " + cpu["VoltageCaps"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "VoltageCaps  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "NumberOfCores  -  " + cpu["NumberOfCores"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "NumberOfCores  -  [Not Found]" + "\r\n";
                }
                try
                {
                    mesij += "NumberOfEnabledCore  -  " + cpu["NumberOfEnabledCore"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "NumberOfEnabledCore  -  [Not Found]" + "\r\n";
                }
                try
                {
                    // If this value is null, the line ends right after the dash.
                    mesij += "LoadPercentage  -  " + cpu["LoadPercentage"] + "\r\n";
                }
                catch (Exception a)
                {
                    mesij += "LoadPercentage  -  [Not Found]" + "\r\n";
                }

            }
            // Empty when the query returns no processor instances.
            return mesij;
        }
    }
}
