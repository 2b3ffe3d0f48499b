/*
 * Tests the RTS541x hub driver, which finds a hub in two ways. One is by PID among the USB devices
 * listed in devices.txt and read through WMI. The other is by port and level, where the board at
 * port p, level l is the file Hub_p_l.flash in the BOARDS folder. The board classes Moore,
 * Rockefeller and Spade combine the two, and Jack uses only the device list.
 */
using System;
using System.IO;
using RTS541x_Daltazo;
using Xunit;

namespace Tests
{
    [Collection("Boards")]
    public class RTS541xTests
    {
        /// <summary>A line of devices.txt: a USB device at that port of hub 1.</summary>
        private static String Device(String VID, String PID, String Revision, String Port)
        {
            // Device("0BDA", "5411", "0112", "0003") gives a line whose HardWareID ends in
            // REV_0112, read as the revision, and whose Location is Port_#0003.Hub_#0001, read as
            // port 0003.
            return "DeviceID=USB\\VID_" + VID + "&PID_" + PID + "\\5&1&0&" + Port +
                   "\tHardWareID=USB\\VID_" + VID + "&PID_" + PID + "&REV_" + Revision +
                   "\tLocation=Port_#" + Port + ".Hub_#0001\n";
        }

        [Fact]
        public void Readversion_By_PID_Gives_The_Revision_Of_One_Device_Only()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "devices.txt", Device("0BDA", "5411", "0112", "0003") +
                                                Device("0bda", "5412", "0120", "0001") + Device("0BDA", "5412", "0120", "0002") +
                                                Device("0BDB", "5423", "0101", "0004"));
            RTS541x Hub = new RTS541x();

            Assert.Equal("0112", Hub.Readversion("5411"));
            // The two 5412 lines differ only in the case of the VID and both count, so the result
            // is a message rather than a version.
            Assert.Equal("Find several devices", Hub.Readversion("5412"));
            // The 5423 is under vendor 0BDB, so no device with that PID is found.
            Assert.Equal("", Hub.Readversion("5423"));
        }

        [Fact]
        public void Readversion_By_Port_Gives_The_Hubs_Version_And_Empty_Without_The_Hub()
        {
            Boards.Write(Boards.New_Folder(), "Hub_3_2.flash", "Version=0112\n");
            RTS541x Hub = new RTS541x();

            Assert.Equal("0112", Hub.Readversion(3, 2));
            // No Hub_4_2.flash exists, so port 4 has no hub.
            Assert.Equal("", Hub.Readversion(4, 2));
        }

        [Fact]
        public void Verify_Is_True_For_The_Same_Bytes_Only()
        {
            String Folder = Boards.New_Folder();
            String Flash = Boards.Write(Folder, "Hub_3_2.flash", "Version=0112\n");
            String Other = Boards.Write(Folder, "Other.bin", "Version=0113\n");
            RTS541x Hub = new RTS541x();

            // The board's own file used as the image holds the same bytes, so it verifies.
            Assert.True(Hub.Verify(3, 2, Flash));
            Assert.False(Hub.Verify(3, 2, Other));
            Assert.False(Hub.Verify(4, 2, Flash));
        }

        [Fact]
        public void Update_Flashes_An_Image_And_Fails_Without_One()
        {
            String Folder = Boards.New_Folder();
            String Flash = Boards.Write(Folder, "Hub_3_2.flash", "Version=0112\n");
            String Image = Boards.Write(Folder, "New.bin", "Version=0113\n");
            RTS541x Hub = new RTS541x();

            Assert.True(Hub.Update(3, 2, Image));
            Assert.Equal(File.ReadAllText(Image), File.ReadAllText(Flash));
            Assert.False(Hub.Update(3, 2, Path.Combine(Folder, "Missing.bin")));
            // No hub at port 4 makes Update fail even with an existing image.
            Assert.False(Hub.Update(4, 2, Image));
        }

        [Fact]
        public void Verify_And_Update_End_When_The_Tool_Prints_A_Line_For_Each_Block_Of_A_Large_Flash()
        {
            String Folder = Boards.New_Folder();
            Boards.Write_Large(Folder, "Hub_3_2.flash", "0112");
            String Image = Boards.Write_Large(Folder, "New.bin", "0113");
            RTS541x Hub = new RTS541x();

            // Update then Verify must both succeed within 30 s on 2 MB files, with the tool
            // reporting every 256-byte block in a line.
            Assert.True(Boards.Ends(() => Hub.Update(3, 2, Image) && Hub.Verify(3, 2, Image)));
        }

        [Fact]
        public void Moore_Finds_The_5411_By_WMI_And_The_5412_At_Port_2_Level_2()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "devices.txt", Device("0BDA", "5411", "0112", "0003") + Device("0BDA", "5412", "0120", "0002"));
            // Hub_3_1.flash matches the 5411's Location Port_#0003, and Hub_2_2.flash is the 5412
            // at port 2, level 2.
            Boards.Write(Folder, "Hub_3_1.flash", "Version=0112\n");
            Boards.Write(Folder, "Hub_2_2.flash", "Version=0120\n");
            String Image = Boards.Write(Folder, "New.bin", "Version=0121\n");
            RTS541x.Moore Board = new RTS541x.Moore();

            // The versions come in order: the 5411's first, then the 5412's.
            Assert.Equal(new[] { "0112", "0120" }, Board.Readversion());
            Assert.True(Board.Update_RTS5411(Image));
            Assert.True(Board.Verify_RTS5411(Image));
            Assert.True(Board.Update_RTS5412(Image));
            Assert.True(Board.Verify_RTS5412(Image));
        }

        [Fact]
        public void Rockefeller_Falls_Back_To_047D_8041_Without_The_5423()
        {
            String Folder = Boards.New_Folder();
            String Image = Boards.Write(Folder, "New.bin", "Version=0102\n");
            RTS541x.Rockefeller Board = new RTS541x.Rockefeller();
            // No devices.txt exists yet, so no device is plugged in and the board is not
            // connected.
            Assert.False(Board.Check_Connected());

            Boards.Write(Folder, "devices.txt", Device("047D", "8041", "0101", "0004"));
            // The 047D:8041 device sits at Port_#0004, so Update_RTS5423 below writes
            // Hub_4_1.flash, as the comparison after it shows.
            String Flash = Boards.Write(Folder, "Hub_4_1.flash", "Version=0101\n");

            Assert.True(Board.Check_Connected());
            Assert.Equal("0101", Board.Readversion_RTS5423());
            Assert.Equal("0101", Board.Readversion()[0]);
            Assert.True(Board.Update_RTS5423(Image));
            Assert.Equal(File.ReadAllText(Image), File.ReadAllText(Flash));
            Assert.True(Board.Verify_RTS5423(Image));
        }

        [Fact]
        public void Spade_Finds_Its_5412_By_WMI()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "devices.txt", Device("0BDA", "5412", "0120", "0002"));
            // The 5412 at Port_#0002 gives the board file Hub_2_1.flash.
            Boards.Write(Folder, "Hub_2_1.flash", "Version=0120\n");
            String Image = Boards.Write(Folder, "New.bin", "Version=0121\n");
            RTS541x.Spade Board = new RTS541x.Spade();

            Assert.Equal("0120", Board.Readversion());
            // The board still holds 0120 and the image holds 0121, so the bytes differ.
            Assert.False(Board.Verify(Image));
            Assert.True(Board.Update(Image));
            Assert.True(Board.Verify(Image));
        }

        [Fact]
        public void Jack_Reads_The_Revision_Of_03F0_444A()
        {
            Boards.Write(Boards.New_Folder(), "devices.txt", Device("0BDA", "444A", "0100", "0001") + Device("03f0", "444a", "0200", "0002"));

            // Both devices have PID 444A in some case, and only the one under vendor 03F0, written
            // here in lower case, gives its revision.
            Assert.Equal("0200", new RTS541x.Jack().Readversion());
        }
    }
}
