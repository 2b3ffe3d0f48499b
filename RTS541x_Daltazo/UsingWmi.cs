using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace USBlib
{
    /// <summary>
    /// Finds the USB devices that are plugged in through WMI (Win32_PnPSignedDriver). A device has
    /// vendor ID v and product ID p when its DeviceID holds VID_vvvv&amp;PID_pppp, in any case.
    /// </summary>
    public class UsingWmi
    {
        /// <summary>
        /// The plugged-in devices of that vendor whose PID matches the pattern.
        /// </summary>
        private static List<ManagementBaseObject> Devices(String VID, String PID)
        {
            Regex Device_ID = new Regex("VID_" + VID + "&PID_" + PID, RegexOptions.IgnoreCase);
            List<ManagementBaseObject> Found = new List<ManagementBaseObject>();
            ManagementObjectSearcher Searcher = new ManagementObjectSearcher("SELECT DeviceID, HardWareID, Location FROM Win32_PnPSignedDriver");
            foreach (ManagementBaseObject Device in Searcher.Get())
                if (Device_ID.IsMatch(Convert.ToString(Device["DeviceID"])))
                    Found.Add(Device);
            return Found;
        }

        /// <summary>
        /// The four hex digits that follow the key in a property of the first such device; "" when
        /// none.
        /// </summary>
        private static String Find_Value(String VID, String PID, String Property, String Key)
        {
            foreach (ManagementBaseObject Device in Devices(VID, PID))
            {
                Match Value = Regex.Match(Convert.ToString(Device[Property]), Key + "([0-9A-F]{4})", RegexOptions.IgnoreCase);
                if (Value.Success)
                    return Value.Groups[1].Value;
            }
            return "";
        }

        /// <summary>
        /// The PIDs, four hex digits each, that are plugged in for that vendor.
        /// </summary>
        public String[] List_PID(Int32 VID)
        {
            return Devices(VID.ToString("X4"), "[0-9A-F]{4}")
                .Select(Device => Regex.Match(Convert.ToString(Device["DeviceID"]), "PID_([0-9A-F]{4})", RegexOptions.IgnoreCase).Groups[1].Value.ToUpper())
                .Distinct().ToArray();
        }

        public Int32 Devices_Count(String VID, String PID)
        {
            return Devices(VID, PID).Count;
        }

        /// <summary>
        /// The four hex digits after REV_ in the device's HardWareID; "" when no such device.
        /// </summary>
        public String Get_Revision(String VID, String PID)
        {
            return Find_Value(VID, PID, "HardWareID", "REV_");
        }

        public String Get_Revision(Int32 VID, Int32 PID)
        {
            return Get_Revision(VID.ToString("X4"), PID.ToString("X4"));
        }

        public Boolean Device_Detect(Int32 VID, Int32 PID)
        {
            return Devices_Count(VID.ToString("X4"), PID.ToString("X4")) > 0;
        }

        /// <summary>
        /// The port from the device's Location, "0003" for Port_#0003.Hub_#0001; "" when none.
        /// </summary>
        public String Get_PortNum(Int32 VID, Int32 PID)
        {
            return Find_Value(VID.ToString("X4"), PID.ToString("X4"), "Location", @"Port_#");
        }

        /// <summary>
        /// The number that the string holds, 3 for "0003"; 0 when it holds no number.
        /// </summary>
        public Int16 String_to_Int(String Number)
        {
            Int16 Value;
            Int16.TryParse(Number, out Value);
            return Value;
        }
    }
}
