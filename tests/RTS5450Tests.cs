/*
 * Tests the RTS5450 driver against a board whose flash is RTS5450.flash in the BOARDS folder. It
 * covers reading its version, comparing it with an image, flashing an image, and finishing the
 * calls on a 2 MB flash.
 */
using System;
using System.IO;
using RTS5450_Daltazo;
using Xunit;

namespace Tests
{
    [Collection("Boards")]
    public class RTS5450Tests
    {
        [Fact]
        public void Readversion_Gives_The_Version_In_The_Flash()
        {
            Boards.Write(Boards.New_Folder(), "RTS5450.flash", "Version=1.2.3\n");

            Assert.Equal("1.2.3", new RTS5450().Readversion());
        }

        [Fact]
        public void Readversion_Is_Empty_Without_A_Board()
        {
            // BOARDS now names an empty folder, so no board is plugged in.
            Boards.New_Folder();

            Assert.Equal("", new RTS5450().Readversion());
        }

        [Fact]
        public void Calls_End_When_The_Tool_Prints_A_Line_For_Each_Block_Of_A_Large_Flash()
        {
            String Folder = Boards.New_Folder();
            Boards.Write_Large(Folder, "RTS5450.flash", "1.2.3");
            String Image = Boards.Write_Large(Folder, "New.bin", "1.2.4");
            RTS5450 Controller = new RTS5450();

            // All three calls must finish within 30 s and succeed while the tool prints a line for
            // each 256-byte block.
            Assert.True(Boards.Ends(() => Controller.Readversion() == "1.2.3" && Controller.Update(Image) && Controller.Verify(Image)));
        }

        [Fact]
        public void Verify_Is_True_For_The_Flashed_Image_Only()
        {
            String Folder = Boards.New_Folder();
            String Flash = Boards.Write(Folder, "RTS5450.flash", "Version=1.2.3\n");
            String Other = Boards.Write(Folder, "Other.bin", "Version=1.2.4\n");
            RTS5450 Controller = new RTS5450();

            // The flash file compared with itself holds the same bytes.
            Assert.True(Controller.Verify(Flash));
            Assert.False(Controller.Verify(Other));
        }

        [Fact]
        public void Update_Flashes_An_Image_And_Fails_Without_One()
        {
            String Folder = Boards.New_Folder();
            Boards.Write(Folder, "RTS5450.flash", "Version=1.2.3\n");
            String Image = Boards.Write(Folder, "New.bin", "Version=1.2.4\n");
            RTS5450 Controller = new RTS5450();

            Assert.True(Controller.Update(Image));
            // Reading again gives the image's version, since the image's bytes replaced the flash.
            Assert.Equal("1.2.4", Controller.Readversion());
            Assert.False(Controller.Update(Path.Combine(Folder, "Missing.bin")));
        }
    }
}
