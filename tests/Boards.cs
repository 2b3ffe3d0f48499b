using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// One collection for every test class: the libraries share their temp folders and the tests
    /// share BOARDS, so no two tests run at once.
    /// </summary>
    [CollectionDefinition("Boards")]
    public class Boards_Collection : ICollectionFixture<Boards> { }

    /// <summary>
    /// Empties the TalleRel folder under the temp path before the first test, so that no tool
    /// left there by an earlier build is run; makes the stand-in boards and images.
    /// </summary>
    public class Boards
    {
        public Boards()
        {
            String TalleRel = Path.Combine(Path.GetTempPath(), "TalleRel");
            if (Directory.Exists(TalleRel))
                Directory.Delete(TalleRel, true);
        }

        /// <summary>A new folder for one test's boards and images, which BOARDS then names.</summary>
        public static String New_Folder()
        {
            String Folder = Path.Combine(Path.GetTempPath(), "Boards_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("BOARDS", Folder);
            return Folder;
        }

        /// <summary>Writes a board's flash or a text image into the folder; returns its path.</summary>
        public static String Write(String Folder, String Name, String Text)
        {
            String File_Path = Path.Combine(Folder, Name);
            File.WriteAllText(File_Path, Text);
            return File_Path;
        }

        /// <summary>A board's flash or an image of 2 MB, for which the tool prints 8192 lines.</summary>
        public static String Write_Large(String Folder, String Name, String Version)
        {
            return Write(Folder, Name, "Version=" + Version + "\n" + new String('F', 1 << 21));
        }

        /// <summary>Whether the calls end within 30 s and give true.</summary>
        public static Boolean Ends(Func<Boolean> Calls)
        {
            Task<Boolean> Running = Task.Run(Calls);
            return Running.Wait(TimeSpan.FromSeconds(30)) && Running.Result;
        }
    }
}
