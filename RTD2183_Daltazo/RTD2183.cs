/*
 * Wraps an external ISP command-line tool that reads and updates RTD2183 firmware. The constructor
 * first unpacks the tool, its libraries and its plug-ins from embedded resources into a fixed
 * folder under the temp directory. Readversion and Update then launch that executable with that
 * folder as the working directory, and hand the process to ProcAP.CmdExtTool together with a
 * result file name. They scan the returned lines for markers. While Update runs, Update_progress
 * can be polled to read the progress file the tool writes into the same folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using LanvoTo;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RTD2183_Daltazo
{ 
	public class RTD2183
	{
		public RTD2183()
		{
            try
            {
                // Subfolders are created before extraction because File.WriteAllBytes does not
                // create missing directories. Any exception during setup is swallowed, so the
                // constructor never throws.
                Directory.CreateDirectory(Temp_Path + "\\Comm");
                Directory.CreateDirectory(Temp_Path + "\\Comm\\UsbHub");
                Directory.CreateDirectory(Temp_Path + "\\PlugIn");
                Directory.CreateDirectory(Temp_Path + "\\PlugIn\\Option");

                Extract_File(Temp_Path + "\\Comm.dll", Properties.Resources.Comm);
                Extract_File(Temp_Path + "\\ISPTool_RTD2183.exe", Properties.Resources.ISPTool_RTD2183);
                // The settings file is text, so it is compared and written as a string rather than
                // through Extract_File.
                if (!File.Exists(Temp_Path + "\\ISPToolSetting.ini") || File.ReadAllText(Temp_Path + "\\ISPToolSetting.ini") != Properties.Resources.ISPToolSetting) File.WriteAllText(Temp_Path + "\\ISPToolSetting.ini", Properties.Resources.ISPToolSetting);
                Extract_File(Temp_Path + "\\RHubLib.dll", Properties.Resources.RHubLib);
                while (File.Exists("Comm\\UsbHub") && File.Exists("PlugIn\\Option")) { }
                Extract_File(Temp_Path + "\\Comm\\Comm_UsbHubI2C.dll", Properties.Resources.Comm_UsbHubI2C);
                Extract_File(Temp_Path + "\\Comm\\UsbHub\\RtHub_USB2I2C.dll", Properties.Resources.RtHub_USB2I2C);
                Extract_File(Temp_Path + "\\PlugIn\\FlashSet.dat", Properties.Resources.FlashSet);
                Extract_File(Temp_Path + "\\PlugIn\\PlugIn_MPISP.dll", Properties.Resources.PlugIn_MPISP);
                Extract_File(Temp_Path + "\\PlugIn\\SWREN.dat", Properties.Resources.SWREN);
                Extract_File(Temp_Path + "\\PlugIn\\Option\\DeviceSelectOption.dll", Properties.Resources.DeviceSelectOption);
                Extract_File(Temp_Path + "\\PlugIn\\Option\\ISPOption.dll", Properties.Resources.ISPOption);
            }
            catch { }
        }

        /// <summary>
        /// Rewrites a file only when it is missing or its bytes differ from the resource, which
        /// leaves identical files untouched on later runs.
        /// </summary>
        private static void Extract_File(string Full_Path, byte[] Content)
        {
            if (File.Exists(Full_Path) && File.ReadAllBytes(Full_Path).SequenceEqual(Content))
                return;
            File.WriteAllBytes(Full_Path, Content);
        }

        public string Readversion()
        {
            try
            {
                Process Process_Read_Ver = new Process();
                Process_Read_Ver.StartInfo.FileName = Temp_Path + "\\ISPTool_RTD2183.exe";
                Process_Read_Ver.StartInfo.Arguments = "ReadVersion";
                Process_Read_Ver.StartInfo.WorkingDirectory = Temp_Path;

                ProcAP Proc_Read_Ver = new ProcAP();

                // The returned lines are scanned in order, so a project ID line only gates the
                // result if it comes before the version line.
                string[] Log_Read = Proc_Read_Ver.CmdExtTool(Process_Read_Ver, "VersionResult.txt");

                foreach (string Line in Log_Read)
                {
                    // If the project ID does not end in 0x03FF, no version is reported.
                    if (Line.Contains("Current Project ID"))
                        if (!Line.EndsWith("0x03FF"))
                            return "";
                    if (Line.Contains("FW Ver"))
                    {
                        // This keeps the last four characters, so "FW Ver: 1.23" gives "1.23". A
                        // line shorter than four characters throws, and the catch then returns an
                        // empty string.
                        return Line.Remove(0, Line.Length - 4);
                    }
                }
            }
            catch { }
            return "";
        }

        public bool Update(string File_Path)
        {
            // Stale progress and result files are deleted and rechecked every 100 ms until both
            // are gone, so Update_progress cannot report an earlier run.
            while (File.Exists(Temp_Path + "\\IspProg.txt") || File.Exists(Temp_Path + "\\IspResult.txt"))
            {
                if (File.Exists(Temp_Path + "\\IspProg.txt"))
                    File.Delete(Temp_Path + "\\IspProg.txt");
                if (File.Exists(Temp_Path + "\\IspResult.txt"))
                    File.Delete(Temp_Path + "\\IspResult.txt");
                Thread.Sleep(100);
            }

            try
            {
                Process Process_Update = new Process();
                Process_Update.StartInfo.FileName = Temp_Path + "\\ISPTool_RTD2183.exe";
                Process_Update.StartInfo.Arguments = "ISP \"" + File_Path + "\"";
                Process_Update.StartInfo.WorkingDirectory = Temp_Path;

                ProcAP Proc_Update = new ProcAP();

                string[] Log_Update = Proc_Update.CmdExtTool(Process_Update, "IspResult.txt");

                // The update counts as successful only if a returned line contains "ISP OK".
                // Otherwise, or on any exception, it returns false.
                foreach (string Line in Log_Update)
                    if (Line.Contains("ISP OK"))
                        return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Returns the parsed percentage while the progress file exists, and -1 once only the
        /// result file remains. It returns 0 before either file appears or on any error.
        /// </summary>
        public int Update_progress()
        {
            string progress = "";
            int prog = 0;
            try
            {
                if (File.Exists(Temp_Path + "\\IspProg.txt"))
                {
                    using (StreamReader Log_File = new StreamReader(Temp_Path + "\\IspProg.txt"))
                    {
                        while (!Log_File.EndOfStream)
                        {
                            progress = Log_File.ReadLine();
                            if (progress.Contains("Prog="))
                                break;
                        }
                        // This strips the five characters of "Prog=", so "Prog=42" becomes 42. If
                        // the log has no such line or parsing fails, prog stays 0.
                        progress = progress.Contains("Prog=") ? progress.Remove(0, 5) : "";
                        int.TryParse(progress, out prog);
                    }
                }
                else if (File.Exists(Temp_Path + "\\IspResult.txt"))
                    prog = -1;
            }
            catch { }
            return prog;
        }

        /// <summary>
        /// Static and readonly, so the path is fixed before any instance is constructed and is
        /// shared by all instances.
        /// </summary>
        private static readonly string Temp_Path = string.Concat(Path.GetTempPath(), "TalleRel\\RTD2183_Daltazo_20200819");
    }
}
