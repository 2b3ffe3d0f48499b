// Stand-in for the vendor firmware tools that the libraries carry (ISPTool_RTD2183.exe,
// RHC_20180725.exe, TypeCDump.exe) and for the boards that they reach: a board is a file in the
// folder that the environment variable BOARDS names, and a missing file is a board that is not
// plugged in. Like the vendor tool, it runs in the library's temp folder, prints a line for each
// 256-byte block of the board's flash that it reads, and writes there the log that the library
// reads.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace FlashTool
{
    internal static class Program
    {
        private static void Main(String[] args)
        {
            String Boards = Environment.GetEnvironmentVariable("BOARDS") ?? "";
            String Board = Path.Combine(Boards, args[0] == "-port" ? "Hub_" + args[1] + "_" + args[3] + ".flash"
                : args[0] == "ReadVersion" || args[0] == "ISP" ? "RTD2183.flash" : "RTS5450.flash");
            Boolean Plugged = Boards != "" && File.Exists(Board);
            String Image = args[args.Length - 1];
            for (long At = 0; Plugged && At < new FileInfo(Board).Length; At += 256)
                Console.WriteLine("Read 0x" + At.ToString("X8"));

            switch (args[0] == "-port" ? args[4] : args[0])
            {
                case "ReadVersion":
                    File.WriteAllText("VersionResult.txt", Plugged
                        ? "Current Project ID = " + Read_Value(Board, "ProjectID") + Environment.NewLine + "FW Ver = " + Read_Value(Board, "Version")
                        : "No device found");
                    break;
                case "ISP":
                    Boolean Done = Plugged && File.Exists(Image);
                    for (int Prog = 25; Done && Prog <= 100; Prog += 25)
                    {
                        File.WriteAllText("IspProg.txt", "Prog=" + Prog);
                        Thread.Sleep(200);
                    }
                    File.Delete("IspProg.txt");
                    File.WriteAllText("IspResult.txt", Flash(Plugged, Image, Board) ? "ISP OK" : "ISP Fail");
                    break;
                case "-v":
                    File.WriteAllText("RTKTypeC.log", Plugged ? "Current FwVersion is (" + Read_Value(Board, "Version") + ")" : "No device found");
                    break;
                case "-k":
                    File.WriteAllText("RTKTypeCEx.log", Same(Plugged, Image, Board) ? "Check Flash Pass" : "Check Flash Fail");
                    break;
                case "-x":
                    File.WriteAllText("RTKTypeCEx.log", Flash(Plugged, Image, Board) ? "Update Flash Pass" : "Update Flash Fail");
                    break;
                case "-showVer":
                    File.WriteAllText("RHCVer.log", Plugged ? "Cur Hub Ver[" + Read_Value(Board, "Version") + "]" : "No device found");
                    break;
                case "-Checkflash":
                    File.WriteAllText("RHC.log", Same(Plugged, Image, Board) ? "Flash CheckSum Pass" : "Flash CheckSum Fail");
                    break;
                case "-flash":
                    File.WriteAllText("RHC.log", Flash(Plugged, Image, Board) ? "Update Fw Success" : "Update Fw Fail");
                    break;
            }
        }

        /// <summary>Copies the image into the board's flash; false when either is missing.</summary>
        private static Boolean Flash(Boolean Plugged, String Image, String Board)
        {
            if (!Plugged || !File.Exists(Image))
                return false;
            File.Copy(Image, Board, true);
            return true;
        }

        /// <summary>Whether the board's flash holds the same bytes as the image.</summary>
        private static Boolean Same(Boolean Plugged, String Image, String Board)
        {
            return Plugged && File.Exists(Image) && File.ReadAllBytes(Image).SequenceEqual(File.ReadAllBytes(Board));
        }

        /// <summary>The value of the line "Key=value" in a board's flash or an image; "" when none.</summary>
        private static String Read_Value(String File_Path, String Key)
        {
            String Line = File.ReadAllLines(File_Path).FirstOrDefault(L => L.StartsWith(Key + "="));
            return Line == null ? "" : Line.Substring(Key.Length + 1);
        }
    }
}
