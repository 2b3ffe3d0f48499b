/*
 * Checks how ProcAP runs an external tool from a Process whose working folder is a fresh BOARDS
 * folder. It covers the lines the tool prints, the lines of a log the tool writes there, and the
 * batch file written to run the tool.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using LanvoTo;
using Xunit;

namespace Tests
{
    [Collection("Boards")]
    public class ProcAPTests
    {
        private static Process Tool(String File_Name, String Arguments, String Folder)
        {
            Process p = new Process();
            p.StartInfo.FileName = File_Name;
            p.StartInfo.Arguments = Arguments;
            p.StartInfo.WorkingDirectory = Folder;
            return p;
        }

        [Fact]
        public void CmdExtTool_Returns_The_Lines_That_The_Tool_Prints()
        {
            String[] Lines = new ProcAP().CmdExtTool(Tool("printf", "\"one\\ntwo\\n\"", Boards.New_Folder()));

            // The output ends in a newline, so the split keeps a final empty line.
            Assert.Equal(new[] { "one", "two", "" }, Lines);
        }

        [Fact]
        public void CmdExtTool_Returns_The_Lines_Of_The_Log_And_Null_Without_One()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "Tool.log", "stale");

            Assert.Equal(new[] { "one", "two" },
                new ProcAP().CmdExtTool(Tool("sh", "-c \"printf 'one\\ntwo\\n' > Tool.log\"", Folder), "Tool.log"));
            // Tool.log still holds the lines from the call above, yet a run that writes no log
            // gives null.
            Assert.Null(new ProcAP().CmdExtTool(Tool("true", "", Folder), "Tool.log"));
        }

        [Fact]
        public void CmdExtTool_byBat_Writes_The_Tool_And_Its_Arguments_Into_The_Batch_File()
        {
            String Folder = Boards.New_Folder();
            // The batch file needs Windows' command interpreter to run; here it is only written.
            try { new ProcAP().CmdExtTool_byBat(Tool(Path.Combine(Folder, "Tool.exe"), "-a 1", Folder), "Tool.log"); }
            catch (Win32Exception) { }

            // Only the tool's file name goes into the batch file, without its folder path.
            Assert.Equal("@echo off" + Environment.NewLine + "Tool.exe -a 1",
                File.ReadAllText(Path.Combine(Folder, "CmdExtTool_byBat.bat")));
        }
    }
}
