/*
 * Drives a bundled command-line tool to read, verify and flash firmware on a USB hub. The
 * constructor copies the tool, its two DLLs and two INI files out of embedded resources into one
 * fixed folder under the user's temp directory. Each public method then deletes the tool's old log
 * files, runs the tool there with no window, waits for it to exit and reads the result from a log
 * file. Every instance uses the same folder and log files, so calls made at the same time would
 * read and delete each other's logs.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;


namespace RTS5450_Daltazo
{
    public class RTS5450
    {
        /// <summary>
        /// Shared by every method as the tool's working directory and the place where its log files
        /// appear.
        /// </summary>
        private static readonly string Temp_Path = Path.GetTempPath() + "TalleRel\\RTS5450_Daltazo_20201229";
        private const int USB_VID = 0xBDA;

        #region 初始化設定
        /// <summary>
        /// 初始化設定
        /// </summary>
        public RTS5450()
        {
            // Only missing files are written, so files already in the folder are reused as they
            // are and never overwritten with the embedded copies.
            if (Directory.Exists(Temp_Path) == false)
                Directory.CreateDirectory(Temp_Path);

            if (File.Exists(Temp_Path + "\\5400.INI") == false)
                File.WriteAllText(Temp_Path + "\\5400.INI", RTS5450_Daltazo.Properties.Resources._5400);

            if (File.Exists(Temp_Path + "\\config.ini") == false)
                File.WriteAllText(Temp_Path + "\\config.ini", RTS5450_Daltazo.Properties.Resources.config);

            if (File.Exists(Temp_Path + "\\RHubLib.dll") == false)
                File.WriteAllBytes(Temp_Path + "\\RHubLib.dll", RTS5450_Daltazo.Properties.Resources.RHubLib);

            if (File.Exists(Temp_Path + "\\RsDummy.dll") == false)
                File.WriteAllBytes(Temp_Path + "\\RsDummy.dll", RTS5450_Daltazo.Properties.Resources.RsDummy);

            if (File.Exists(Temp_Path + "\\TypeCDump.exe") == false)
                File.WriteAllBytes(Temp_Path + "\\TypeCDump.exe", RTS5450_Daltazo.Properties.Resources.TypeCDump);
        }
        #endregion

        /// <summary>
        /// 讀取目前版本
        /// </summary>
        /// <returns>目前 ROM 版本</returns>
        public string Readversion()
        {
            // Stays empty, and is returned empty, if no usable version line is found in the log.
            string VerStr = "";
            // Old logs are removed first so that the wait and parse below can only see output from
            // this run.
            if (File.Exists(Temp_Path + "\\RTKTypeC.log") == true)
                File.Delete(Temp_Path + "\\RTKTypeC.log");

            if (File.Exists(Temp_Path + "\\RTKTypeCEx.log") == true)
                File.Delete(Temp_Path + "\\RTKTypeCEx.log");

            Process MyTool_Process = new Process();
            MyTool_Process.StartInfo.WorkingDirectory = Temp_Path;
            MyTool_Process.StartInfo.FileName = Temp_Path + "\\TypeCDump.exe";
            // Same base arguments as Verify and Update; only the leading switch and the file
            // argument differ.
            MyTool_Process.StartInfo.Arguments = " -v -t 0 0xac";

            // Input is closed, and output streams are drained and dropped, so the tool's results
            // are taken from its log files instead.
            MyTool_Process.StartInfo.UseShellExecute = false;
            MyTool_Process.StartInfo.RedirectStandardInput = true;
            MyTool_Process.StartInfo.RedirectStandardOutput = true;
            MyTool_Process.StartInfo.RedirectStandardError = true;
            MyTool_Process.StartInfo.CreateNoWindow = true;

            MyTool_Process.Start();
            MyTool_Process.StandardInput.Close();
            MyTool_Process.BeginOutputReadLine();
            MyTool_Process.BeginErrorReadLine();
            MyTool_Process.WaitForExit();

            if (MyTool_Process != null)
                MyTool_Process.Close();

            // Waits at most 20 × 100 ms, about two seconds, for the log to appear after the tool
            // exits.
            short timeout = 0;

            while ((File.Exists(Temp_Path + "\\RTKTypeC.log") == false) && (timeout < 20))
            {
                Thread.Sleep(100);
                timeout++;
            }

            timeout = 0;
            // Retries up to 20 times because the log may still be held open by the tool; if no
            // qualifying line is found, VerStr stays empty.
            while ((VerStr == "") && (timeout < 20))
            {
                try
                {
                    if (File.Exists(Temp_Path + "\\RTKTypeC.log") == true)
                    {
                        // Opening the file throws while the tool still has it open; the catch
                        // below sleeps 100 ms before the next attempt.
                        using (StreamReader mysr = new StreamReader(Temp_Path + "\\RTKTypeC.log"))
                        {
                            while (!mysr.EndOfStream)
                            {
                                string Line = mysr.ReadLine();
                                // Lines that report the version as "Unknown" are skipped, so an
                                // unreadable device gives an empty result rather than that word.
                                if (Line.Contains("Current FwVersion is") && (!Line.Contains("Unknown")))
                                {
                                    // Drops the first 22 characters, then cuts at the first ')'.
                                    // For example "Current FwVersion is (1.2.3)" becomes "1.2.3)",
                                    // where ')' is at index 5, giving "1.2.3". If no ')' follows,
                                    // IndexOf gives -1 and Remove throws, which the catch turns
                                    // into another retry.
                                    VerStr = Line.Remove(0, 22).Remove(Line.Remove(0, 22).IndexOf(')'));
                                    break;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    Thread.Sleep(100);
                }

                timeout++;
            }

            return VerStr;
        }

        /// <summary>
        /// 做 Flash 內容的檢查，檢查 HUB 裡面 Flash 的內容跟新燒錄檔案內容是否吻合
        /// </summary>
        /// <param name="FW_File_path">
        /// 新版 ROM 檔
        /// </param>
        public bool Verify(string FW_File_path)
        {
            if (File.Exists(Temp_Path + "\\RTKTypeC.log") == true)
                File.Delete(Temp_Path + "\\RTKTypeC.log");

            if (File.Exists(Temp_Path + "\\RTKTypeCEx.log") == true)
                File.Delete(Temp_Path + "\\RTKTypeCEx.log");

            Process MyTool_Process = new Process();
            MyTool_Process.StartInfo.WorkingDirectory = Temp_Path;
            MyTool_Process.StartInfo.FileName = Temp_Path + "\\TypeCDump.exe";
           // The firmware path is wrapped in quotes so a path containing spaces reaches the tool
           // as one argument.
           MyTool_Process.StartInfo.Arguments = " -k -t 0 0xac \"" + FW_File_path + "\"";

            MyTool_Process.StartInfo.UseShellExecute = false;
            MyTool_Process.StartInfo.RedirectStandardInput = true;
            MyTool_Process.StartInfo.RedirectStandardOutput = true;
            MyTool_Process.StartInfo.RedirectStandardError = true;
            MyTool_Process.StartInfo.CreateNoWindow = true;

            MyTool_Process.Start();
            MyTool_Process.StandardInput.Close();
            MyTool_Process.BeginOutputReadLine();
            MyTool_Process.BeginErrorReadLine();
            // The tool's exit code is not read; success is judged only from its log text.
            MyTool_Process.WaitForExit();

            if (MyTool_Process != null)
                MyTool_Process.Close();

            // Unlike Readversion, this reads RTKTypeCEx.log right after the tool exits with no
            // wait or retry, so a log that does not exist yet counts as a failed check.
            if (File.Exists(Temp_Path + "\\RTKTypeCEx.log") == true)
            {
                using (StreamReader mysr = new StreamReader(Temp_Path + "\\RTKTypeCEx.log"))
                {
                    while (!mysr.EndOfStream)
                    {
                        string Line = mysr.ReadLine();
                        // Returns true on the first line containing the pass text, wherever it
                        // appears in the line; any other content gives false.
                        if (Line.Contains("Check Flash Pass"))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 更新韌體
        /// </summary>
        /// <param name="FW_File_path">
        /// 新版 ROM 檔
        /// </param>
        public bool Update(string FW_File_path)
        {
            if (File.Exists(Temp_Path + "\\RTKTypeC.log") == true)
                File.Delete(Temp_Path + "\\RTKTypeC.log");

            if (File.Exists(Temp_Path + "\\RTKTypeCEx.log") == true)
                File.Delete(Temp_Path + "\\RTKTypeCEx.log");

            Process MyTool_Process = new Process();
            MyTool_Process.StartInfo.WorkingDirectory = Temp_Path;
            MyTool_Process.StartInfo.FileName = Temp_Path + "\\TypeCDump.exe";
            // The firmware path is quoted as in Verify; the other switches are passed unchanged to
            // the tool.
            MyTool_Process.StartInfo.Arguments = " -x -f 0 -t 0 0xac \"" + FW_File_path + "\"";

            MyTool_Process.StartInfo.UseShellExecute = false;
            MyTool_Process.StartInfo.RedirectStandardInput = true;
            MyTool_Process.StartInfo.RedirectStandardOutput = true;
            MyTool_Process.StartInfo.RedirectStandardError = true;
            MyTool_Process.StartInfo.CreateNoWindow = true;

            MyTool_Process.Start();
            MyTool_Process.StandardInput.Close();
            MyTool_Process.BeginOutputReadLine();
            MyTool_Process.BeginErrorReadLine();
            MyTool_Process.WaitForExit();

            if (MyTool_Process != null)
                MyTool_Process.Close();

            // Read at once with no wait, as in Verify; a missing log or a log without the pass
            // text makes Update return false.
            if (File.Exists(Temp_Path + "\\RTKTypeCEx.log") == true)
            {
                using (StreamReader mysr = new StreamReader(Temp_Path + "\\RTKTypeCEx.log"))
                {
                    while (!mysr.EndOfStream)
                    {
                        string Line = mysr.ReadLine();
                        if (Line.Contains("Update Flash Pass"))
                            return true;
                    }
                }
            }
            // Reached when the log is absent or no line contains the pass text.
            return false;
        }
    }
}
