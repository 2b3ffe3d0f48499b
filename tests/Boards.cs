using System;
using System.IO;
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
    }
}
