/*
 * Runs an external command-line tool through a caller-prepared Process and returns its output as
 * an array of lines. One overload captures the tool's standard output directly. The other two read
 * a log file that the tool writes into the process working directory, first deleting any old copy
 * and then polling for the new one. The batch variant writes the tool call into a batch file and
 * runs that file instead.
 */
using System;
using System.Diagnostics; //for Process
using System.IO;
using System.Threading; //for Thread.Sleep

namespace LanvoTo
{ 
    public class ProcAP
    {
        /// <param name="p">
        /// p.StartInfo.FileName = ToolString
        /// p.StartInfo.Arguments = arguments
        /// p.StartInfo.WorkingDirectory = folder_FileName</param>
        public string[] CmdExtTool(Process p)
        { 
            // Redirecting streams requires UseShellExecute to be false.
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;
            //程序的输入,输出和错误流均重定向到Process.StandardInput，StandardOutput和 
            p.StartInfo.RedirectStandardError = true; 
            // Stdin is closed at once and stderr is drained and dropped, so the tool never waits on
            // them.
            p.StartInfo.RedirectStandardInput = true; 
            p.StartInfo.RedirectStandardOutput = true;
            //程序启动 
            p.Start();
            p.StandardInput.Close();
            p.BeginErrorReadLine();
            //结果控制台输出字符串 
            string str = p.StandardOutput.ReadToEnd();
            // Standard output is read to the end before waiting for exit, so the tool cannot stall
            // on a full output pipe.
            p.WaitForExit();
            if (p != null) p.Close();
            // Splitting on CR and LF separately leaves an empty entry for each CRLF pair: "a\r\nb"
            // gives {"a", "", "b"}.
            return str.Split('\0', '\r', '\n');
        }

        /// <summary>
        /// 1)调用外部工具程序，2)读取log 文件，(3)并返回字符串
        /// </summary>
        /// <param name="p">
        /// p.StartInfo.FileName = ToolString
        /// p.StartInfo.Arguments = arguments
        /// p.StartInfo.WorkingDirectory = folder_FileName</param>
        public string[] CmdExtTool(Process p, string log_FileName)
        {
            // WorkingDirectory must be set, because every log path is built from it with a
            // backslash separator.
            string dirFolder = p.StartInfo.WorkingDirectory;
           
            //预先删除log
            if( File.Exists(dirFolder + @"\" + log_FileName))
                File.Delete(dirFolder + @"\" + log_FileName);
            
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;

            p.Start();
            p.WaitForExit();
            if (p != null) p.Close();
            
            //20131113 等待 log 文件的出现
            short i = 0;
            // Waits about 2 seconds at most (20 × 100 ms) for the tool to create the log.
            while(!File.Exists(dirFolder + @"\" + log_FileName) && i < 20)
            {
                Thread.Sleep(100);
                i++;
            }

            // 20130720有时会出现日志文件读取错误的问题，建加以判断后再读取。
            short k = 0;
            // Only a failed read sleeps before the next try; if the log never appears, the 20
            // checks run without delay and the method returns null.
            while (k < 20)
            {
                try
                {
                    if (File.Exists(dirFolder + @"\" + log_FileName))
                        return File.ReadAllLines(dirFolder + @"\" + log_FileName);
                }
                catch
                {
                    Thread.Sleep(100);
                }
                k++;
            }
            // Null means the log was never read; callers must check for it.
            return null;
        }

        /// <param name="p">
        /// p.StartInfo.FileName = ToolString
        /// p.StartInfo.Arguments = arguments</param>
        public string[] CmdExtTool_byBat(Process p, string log_FileName)
        {
            string dirFolder = p.StartInfo.WorkingDirectory;

            //预先删除log
            if (File.Exists(dirFolder + @"\" + log_FileName))
                File.Delete(dirFolder + @"\" + log_FileName);

            // 输出字符串
            string stringBat = "@echo off" + Environment.NewLine;
            // Only the bare file name goes into the batch line, so the tool is found from the
            // working directory or PATH: "C:\t\x.exe" with "-a" becomes "x.exe -a".
            string strTool = new FileInfo(p.StartInfo.FileName).Name;
            stringBat += strTool + " " + p.StartInfo.Arguments;

            // Each call overwrites the same batch file in the working directory.
            File.WriteAllText(dirFolder + @"\" + "CmdExtTool_byBat.bat", stringBat);

            // This changes the caller's Process: its FileName and Arguments now point at the batch
            // file.
            p.StartInfo.FileName = dirFolder + @"\" + "CmdExtTool_byBat.bat";
            p.StartInfo.Arguments = "";
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.UseShellExecute = false;

            p.Start();
            p.WaitForExit();
            if (p != null) p.Close();

            //20131113 等待 log 文件的出现
            short i = 0;
            // Polls for the log in the same way as the other log-reading overload.
            while (!File.Exists(dirFolder + @"\" + log_FileName) && i < 20)
            {
                Thread.Sleep(100);
                i++;
            }

            // 20130720有时会出现日志文件读取错误的问题，建加以判断后再读取。
            short k = 0;
            // Same retry rule: only a failed read sleeps, and the method returns null after 20
            // attempts.
            while (k < 20)
            {
                try
                {
                    if (File.Exists(dirFolder + @"\" + log_FileName))
                        return File.ReadAllLines(dirFolder + @"\" + log_FileName);
                }
                catch
                {
                    Thread.Sleep(100);
                }
                k++;
            }
            return null;
        }
    }
}
