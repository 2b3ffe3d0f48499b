/*
 * Tests the RTD2183 driver against a board whose flash is RTD2183.flash in the BOARDS folder,
 * written as Key=value lines. It covers reading the version, flashing an image into that file, and
 * the progress reported while flashing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RTD2183_Daltazo;
using Xunit;

namespace Tests
{
    [Collection("Boards")]
    public class RTD2183Tests
    {
        [Fact]
        public void Readversion_Gives_The_Version_Of_A_Board_With_Project_ID_0x03FF_Only()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "RTD2183.flash", "ProjectID=0x03FF\nVersion=0105\n");
            Assert.Equal("0105", new RTD2183().Readversion());

            Boards.Write(Folder, "RTD2183.flash", "ProjectID=0x0379\nVersion=0105\n");
            // A board with another project ID reads as no board at all.
            Assert.Equal("", new RTD2183().Readversion());
        }

        [Fact]
        public void Update_Flashes_An_Image_And_Fails_Without_One()
        {
            String Folder = Boards.New_Folder();
            String Flash = Boards.Write(Folder, "RTD2183.flash", "ProjectID=0x03FF\nVersion=0105\n");
            String Image = Boards.Write(Folder, "New.bin", "ProjectID=0x03FF\nVersion=0106\n");
            RTD2183 Scaler = new RTD2183();

            Assert.True(Scaler.Update(Image));
            // Flashing copies the image's bytes over the board's file.
            Assert.Equal(File.ReadAllText(Image), File.ReadAllText(Flash));
            Assert.Equal("0106", Scaler.Readversion());
            // An image path that does not exist makes Update give false.
            Assert.False(Scaler.Update(Path.Combine(Folder, "Missing.bin")));
        }

        [Fact]
        public async Task Update_progress_Gives_The_Prog_Value_While_Flashing_And_Minus_One_When_Done()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "RTD2183.flash", "ProjectID=0x03FF\nVersion=0105\n");
            String Image = Boards.Write(Folder, "New.bin", "ProjectID=0x03FF\nVersion=0106\n");
            RTD2183 Scaler = new RTD2183();
            List<int> Seen = new List<int>();

            // The update runs on another task so this thread can sample the progress meanwhile.
            Task<bool> Update = Task.Run(() => Scaler.Update(Image));
            while (!Update.IsCompleted)
            {
                // The ISP run holds each Prog value, 25 to 100, for 200 ms, so sampling every 20
                // ms is sure to catch 50.
                Seen.Add(Scaler.Update_progress());
                Thread.Sleep(20);
            }

            Assert.True(await Update);
            Assert.Contains(50, Seen);
            // The image is flashed once, so the progress never goes back.
            Assert.Equal(Seen.Where(Prog => Prog > 0).OrderBy(Prog => Prog), Seen.Where(Prog => Prog > 0));
            Assert.Equal(-1, Scaler.Update_progress());
        }
    }
}
