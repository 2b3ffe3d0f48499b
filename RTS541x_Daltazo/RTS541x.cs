/*
 * Reads, checks and flashes firmware on USB hubs with an external command-line tool that this
 * class copies from embedded resources into a folder under the user's temp directory. Hubs are
 * found either by vendor and product ID through UsingWmi, or by port and level, which are passed
 * to the tool. The constructor must run first, because every tool run uses that folder as its
 * working directory and needs the executable and RHubLib.dll there. The port-based Readversion,
 * Verify and Update each delete the tool's log, run the tool with one switch, wait for it to exit,
 * then search the new log for a marker line. Most nested classes fix the IDs, ports and levels for
 * one board and forward to these methods.
 */
using System;
using System.Diagnostics;
using System.IO;
using USBlib;

namespace RTS541x_Daltazo
{
    /// <summary>
    /// Holds no state of its own, so each instance depends only on the shared temp folder. Each
    /// nested class creates its own RTS541x, which runs the extraction check again.
    /// </summary>
    public class RTS541x
    {
        #region Daltazo USB Hub Definition

        /// <summary>
        /// Path.GetTempPath ends with a separator, so plain string joining gives a valid folder.
        /// Every file path below then adds its name after a backslash.
        /// </summary>
        private static readonly String Temp_Path = Path.GetTempPath() +
                                                   "TalleRel" + @"\" +
                                                   "RTS541x_Daltazo" + "_20200819";

        /// <summary>
        /// Vendor ID used by the outer class and by every nested class except Jack, which declares
        /// its own.
        /// </summary>
        private const int USB_VID = 0x0BDA;

        ///  <summary>
        ///      RTS541x Series Hub
        ///      RTS5411, RTS5423
        ///      Support Firmware Version checking
        ///      Firmware Update
        ///      (1)Read hub firmware version
        ///      (2)Verify hub firmware is correctly
        ///      (3)Update to new firmware
        ///  </summary>
        public RTS541x()
        {
            // Folder does not exist
            if (!Directory.Exists(Temp_Path))
                Directory.CreateDirectory(Temp_Path);
            // File does not exist
            if (!File.Exists(Temp_Path + @"\" + "RHC_20180725.exe"))
                File.WriteAllBytes(Temp_Path + @"\" + "RHC_20180725.exe", RTS541x_Daltazo.Properties.Resources.RHC_20180725);
            // The library goes next to the executable, in the folder the tool is started in. Files
            // that already exist are kept as they are and are not overwritten.
            if (!File.Exists(Temp_Path + @"\" + "RHubLib.dll"))
                File.WriteAllBytes(Temp_Path + @"\" + "RHubLib.dll", RTS541x_Daltazo.Properties.Resources.RHubLib);
        }

        /// <summary>
        /// </summary>
        /// <param name="Device_PID"></param>
        /// <returns></returns>
        public String Readversion(String Device_PID)
        {
            // Takes the product ID as hex digits, for example "5411". The vendor ID is formatted
            // the same way: 0x0BDA.ToString("X4") gives "0BDA".
            UsingWmi _UsingWmi = new UsingWmi();
            String[] PID = _UsingWmi.List_PID(USB_VID);

            // A revision is returned only when exactly one matching device is counted. More than
            // one gives a fixed message, and none gives an empty string, so callers must check the
            // text as well as the emptiness.
            if (_UsingWmi.Devices_Count(USB_VID.ToString("X4"), Device_PID) == 1)
                return _UsingWmi.Get_Revision(USB_VID.ToString("X4"), Device_PID);
            else if (_UsingWmi.Devices_Count(USB_VID.ToString("X4"), Device_PID) > 1)
                return "Find several devices";
            else return "";
        }

        /// <summary>
        /// Port and level are passed straight to the tool. Any exception, including a failed
        /// process start, is swallowed and gives an empty string.
        /// </summary>
        public String Readversion(Int16 Port_num, Int16 Port_level)
        {
            String Version = "";
            try
            {
                // Deleting the previous log first makes sure a version from an earlier run is
                // never read back when the tool writes nothing.
                if (File.Exists(Temp_Path + @"\" + "RHCVer.log")) File.Delete(Temp_Path + @"\" + "RHCVer.log");

                Process Test_Process = new Process();
                Test_Process.StartInfo.FileName = Temp_Path + @"\" + "RHC_20180725.exe";
                Test_Process.StartInfo.Arguments =
                    " -port " + Port_num.ToString() +
                    " -level " + Port_level.ToString() + " -showVer ";
                Test_Process.StartInfo.WorkingDirectory = Temp_Path;
                Test_Process.StartInfo.CreateNoWindow = true;
                Test_Process.StartInfo.UseShellExecute = false;
                // Output is not redirected here, so nothing has to be drained while waiting.
                Test_Process.Start();
                Test_Process.WaitForExit();
                if (Test_Process != null) Test_Process.Close();

                if (File.Exists(Temp_Path + @"\" + "RHCVer.log"))
                {
                    using (var Log_ = new StreamReader(Temp_Path + @"\" + "RHCVer.log"))
                    {
                        while (!Log_.EndOfStream)
                        {
                            Version = Log_.ReadLine();
                            // The marker's length is cut from the start of the line, not from
                            // where the marker is found, so the marker is expected to open the
                            // line. For "Cur Hub Ver[1234]" this leaves "1234]", and Remove(4)
                            // keeps "1234". Fewer than four characters left throws, and that
                            // exception falls to the catch, which gives an empty string.
                            if (Version.Contains("Cur Hub Ver["))
                                return Version.Remove(0, "Cur Hub Ver[".Length).Remove(4);
                        }
                    }
                }
            }
            catch
            {
                // ignored
            }

            return "";
        }

        /// <summary>
        /// Returns true only if some line of the fresh log contains "Flash CheckSum Pass". This
        /// method has no try/catch, so errors from starting the tool or reading the log reach the
        /// caller.
        /// </summary>
        public Boolean Verify(Int16 Port_num, Int16 Port_level, String File_Path)
        {
            if (File.Exists(Temp_Path + @"\" + "RHC.log")) File.Delete(Temp_Path + @"\" + "RHC.log");

            Process Test_Process = new Process();
            Test_Process.StartInfo.WorkingDirectory = Temp_Path;
            Test_Process.StartInfo.FileName = Temp_Path + @"\" + "RHC_20180725.exe";
            // The firmware path is wrapped in quotes so that a path with spaces reaches the tool
            // as one argument.
            Test_Process.StartInfo.Arguments =
                " -port " + Port_num.ToString() +
                " -level " + Port_level.ToString() 
                + " -Checkflash " + "\"" + File_Path + "\"";
            Test_Process.StartInfo.UseShellExecute = false;
            Test_Process.StartInfo.RedirectStandardInput = true;
            Test_Process.StartInfo.RedirectStandardOutput = true;
            Test_Process.StartInfo.RedirectStandardError = true;
            Test_Process.StartInfo.CreateNoWindow = true;
            Test_Process.Start();
            // Standard input is closed, and output and error are drained and dropped, so the tool
            // never stalls on a full pipe or on input while this waits.
            Test_Process.StandardInput.Close();
            Test_Process.BeginOutputReadLine();
            Test_Process.BeginErrorReadLine();
            Test_Process.WaitForExit();
            if (Test_Process != null) Test_Process.Close();

            if (File.Exists(Temp_Path + @"\" + "RHC.log"))
            {
                using (var Log_ = new StreamReader(Temp_Path + @"\" + "RHC.log"))
                {
                    while (!Log_.EndOfStream)
                        if (Log_.ReadLine().Contains("Flash CheckSum Pass")) return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     RHC.exe
        ///     REQUIRE RHubLib.dll
        /// </summary>
        /// <param name="Port_num"></param>
        /// <param name="Port_level"></param>
        /// <param name="File_Path"></param>
        /// <returns></returns>
        public Boolean Update(Int16 Port_num, Int16 Port_level, String File_Path)
        {
            // Works like Verify but uses the -flash switch, and any exception gives false instead
            // of reaching the caller.
            try
            {
                if (File.Exists(Temp_Path + @"\" + "RHC.log")) File.Delete(Temp_Path + @"\" + "RHC.log");

                var Test_Process = new Process();
                Test_Process.StartInfo.WorkingDirectory = Temp_Path;
                Test_Process.StartInfo.FileName = Temp_Path + @"\" + "RHC_20180725.exe";
                Test_Process.StartInfo.Arguments =
                    " -port " + Port_num.ToString() +
                    " -level " + Port_level.ToString()
                    + " -flash " + "\"" + File_Path + "\"";
                Test_Process.StartInfo.CreateNoWindow = true;
                Test_Process.StartInfo.UseShellExecute = false;
                // Input is closed and output is drained for the same reason as in Verify.
                Test_Process.StartInfo.RedirectStandardInput = true;
                Test_Process.StartInfo.RedirectStandardOutput = true;
                Test_Process.StartInfo.RedirectStandardError = true;
                Test_Process.Start();
                Test_Process.StandardInput.Close();
                Test_Process.BeginOutputReadLine();
                Test_Process.BeginErrorReadLine();
                Test_Process.WaitForExit();
                if (Test_Process != null) Test_Process.Close();

                if (File.Exists(Temp_Path + @"\" + "RHC.log"))
                {
                    using (var Log_ = new StreamReader(Temp_Path + @"\" + "RHC.log"))
                    {
                        // Success depends only on the log marker; the tool's exit code is never
                        // read.
                        while (!Log_.EndOfStream)
                            if (Log_.ReadLine().Contains("Update Fw Success")) return true;
                    }
                }
            }
            catch
            {
                // ignored
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Reads versions by product ID. The 5411 hub is checked and flashed at level 1, on the
        /// port found through UsingWmi, and the 5412 hub at fixed port 2, level 2.
        /// </summary>
        public class Moore
        {
            private readonly RTS541x _RTS54xx_Daltazo = new RTS541x();
            private readonly UsingWmi _UsingWmi = new UsingWmi();

            /// <summary>
            /// The array always holds two entries, in order 5411 then 5412. Either one may be empty
            /// or the several-devices message.
            /// </summary>
            public String[] Readversion()
            {
                return new[] {_RTS54xx_Daltazo.Readversion("5411"), _RTS54xx_Daltazo.Readversion("5412")};
            }

            public String Readversion_RTS5411()
            {
                return _RTS54xx_Daltazo.Readversion("5411");
            }

            public String Readversion_RTS5412()
            {
                return _RTS54xx_Daltazo.Readversion("5412");
            }

            public Boolean Verify_RTS5411(String File_Path)
            {
                return _RTS54xx_Daltazo.Verify(_UsingWmi.String_to_Int(
                        _UsingWmi.Get_PortNum(USB_VID, 0x5411)),
                    1, File_Path);
            }

            public Boolean Verify_RTS5412(String File_Path)
            {
                return _RTS54xx_Daltazo.Verify(2, 2, File_Path);
            }

            public Boolean Update_RTS5411(String File_Path)
            {
                return _RTS54xx_Daltazo.Update(_UsingWmi.String_to_Int(
                        _UsingWmi.Get_PortNum(USB_VID, 0x5411)),
                    1, File_Path);
            }

            public Boolean Update_RTS5412(String File_Path)
            {
                return _RTS54xx_Daltazo.Update(2, 2, File_Path);
            }
        }

        /// <summary>
        /// Check_Connected accepts either the 5423 ID under USB_VID or the second vendor and
        /// product pair. The 5423 methods try the first ID and otherwise use the second.
        /// </summary>
        public class Rockefeller
        {
            private readonly RTS541x _RTS54xx_Daltazo = new RTS541x();
            private readonly UsingWmi _UsingWmi = new UsingWmi();

            public Boolean Check_Connected()
            {
                return _UsingWmi.Device_Detect(USB_VID, 0x5423)
                       || _UsingWmi.Device_Detect(0x047D, 0x8041);
            }

            /// <summary>
            /// The three entries are in fixed order: the 5423 hub, then the tool-read versions at
            /// port 3 and port 4, both at level 2.
            /// </summary>
            public String[] Readversion()
            {
                return new[]
                {
                    Readversion_RTS5423(),
                    _RTS54xx_Daltazo.Readversion(3, 2),
                    _RTS54xx_Daltazo.Readversion(4, 2)
                };
            }

            public String Readversion_RTS5423()
            {
                if (_UsingWmi.Device_Detect(USB_VID, 0x5423))
                    return _RTS54xx_Daltazo.Readversion("5423");
                // Reached when the 5423 ID is not detected. The revision is then read through WMI
                // for the second ID, even if that device is absent too.
                return _UsingWmi.Get_Revision(0x047D, 0x8041);
            }

            public String Readversion_RTS5411_p3()
            {
                return _RTS54xx_Daltazo.Readversion(3, 2);
            }

            public String Readversion_RTS5411_p4()
            {
                return _RTS54xx_Daltazo.Readversion(4, 2);
            }

            public Boolean Verify_RTS5423(String File_Path)
            {
                // The port is looked up under whichever ID is detected, then converted by
                // String_to_Int; the level is always 1.
                return _RTS54xx_Daltazo.Verify(_UsingWmi.String_to_Int(
                        _UsingWmi.Device_Detect(USB_VID, 0x5423)
                            ? _UsingWmi.Get_PortNum(USB_VID, 0x5423)
                            : _UsingWmi.Get_PortNum(0x047D, 0x8041)),
                    1, File_Path);
            }

            public Boolean Verify_RTS5411_p3(String File_Path)
            {
                return _RTS54xx_Daltazo.Verify(3, 2, File_Path);
            }

            public Boolean Verify_RTS5411_p4(String File_Path)
            {
                return _RTS54xx_Daltazo.Verify(4, 2, File_Path);
            }

            public Boolean Update_RTS5423(String File_Path)
            {
                // Same choice of ID as Verify_RTS5423: the 5423 port if it is detected, otherwise
                // the port of the second ID.
                if (_UsingWmi.Device_Detect(USB_VID, 0x5423))
                    return _RTS54xx_Daltazo.Update(_UsingWmi.String_to_Int(
                            _UsingWmi.Get_PortNum(USB_VID, 0x5423)), 1,
                        File_Path);
                return _RTS54xx_Daltazo.Update(
                    _UsingWmi.String_to_Int(_UsingWmi.Get_PortNum(0x047D, 0x8041)),
                    1, File_Path);
            }

            public Boolean Update_RTS5411_p3(String File_Path)
            {
                return _RTS54xx_Daltazo.Update(3, 2, File_Path);
            }

            public Boolean Update_RTS5411_p4(String File_Path)
            {
                return _RTS54xx_Daltazo.Update(4, 2, File_Path);
            }
        }

        /// <summary>
        /// Handles a single 5412 hub: its version comes by ID, and it is checked or flashed at
        /// level 1 on the port found through UsingWmi.
        /// </summary>
        public class Spade
        {
            private readonly RTS541x _RTS54xx_Daltazo = new RTS541x();
            private readonly UsingWmi _UsingWmi = new UsingWmi();

            public String Readversion()
            {
                return _RTS54xx_Daltazo.Readversion("5412");
            }

            public Boolean Verify(String File_Path)
            {
                return _RTS54xx_Daltazo.Verify(_UsingWmi.String_to_Int(
                        _UsingWmi.Get_PortNum(USB_VID, 0x5412)),
                    1, File_Path);
            }

            public Boolean Update(String File_Path)
            {
                return _RTS54xx_Daltazo.Update(_UsingWmi.String_to_Int(
                        _UsingWmi.Get_PortNum(USB_VID, 0x5412)),
                    1, File_Path);
            }
        }

        /// <summary>
        /// Only reads a revision through WMI and never runs the tool. Its own USB_VID hides the
        /// outer constant inside this class.
        /// </summary>
        public class Jack
        {
            private const Int32 USB_VID = 0x03F0;
            private const Int32 USB_PID = 0x444A;

            private readonly UsingWmi _UsingWmi = new UsingWmi();

            public String Readversion()
            {
                return _UsingWmi.Get_Revision(USB_VID, USB_PID);
            }
        }
    }
}
