/*
 * Runs one firmware job from the command line. The first argument picks the RTD2183, RTS5450 or
 * RTS541x driver, and each branch binds that driver's calls to Read, Update and Verify. The shared
 * tail then prints the version, flashes an optional image, checks it and reads the version again.
 * An unknown part, or RTS541x with fewer than three arguments, prints the usage and returns 1.
 */
using System;
using System.Threading.Tasks;
using RTD2183_Daltazo;
using RTS541x_Daltazo;
using RTS5450_Daltazo;

namespace Example
{
    /// <summary>
    /// Prints the firmware version of the part that the first argument names and, given a
    /// firmware file, updates it and prints the result and the version read again.
    /// </summary>
    internal static class Program
    {
        private static int Main(String[] args)
        {
            String Part = args.Length > 0 ? args[0] : "";
            // RTS541x takes a port and a level first, so "RTS541x 3 2 fw.bin" has its image at
            // index 3, while the other parts have it at index 1.
            int Image_Index = Part == "RTS541x" ? 3 : 1;
            Func<String> Read;
            Func<String, Boolean> Update;
            // Stays null for the RTD2183, so the tail skips the check for that part.
            Func<String, Boolean> Verify = null;

            if (Part == "RTD2183")
            {
                RTD2183 Scaler = new RTD2183();
                Read = Scaler.Readversion;
                Update = Image =>
                {
                    Task<Boolean> Flashing = Task.Run(() => Scaler.Update(Image));
                    // Wait(200) gives false while the update still runs, so a progress line prints
                    // about every 200 ms until it ends.
                    while (!Flashing.Wait(200))
                        Console.WriteLine("Progress: " + Scaler.Update_progress());
                    return Flashing.Result;
                };
            }
            else if (Part == "RTS5450")
            {
                RTS5450 Controller = new RTS5450();
                Read = Controller.Readversion;
                Update = Controller.Update;
                Verify = Controller.Verify;
            }
            else if (Part == "RTS541x" && args.Length >= 3)
            {
                RTS541x Hub = new RTS541x();
                Int16 Port = Int16.Parse(args[1]), Level = Int16.Parse(args[2]);
                Read = () => Hub.Readversion(Port, Level);
                Update = Image => Hub.Update(Port, Level, Image);
                Verify = Image => Hub.Verify(Port, Level, Image);
            }
            else
            {
                Console.WriteLine("Usage: Example.exe RTD2183 [image] | RTS5450 [image] | RTS541x <port> <level> [image]");
                return 1;
            }

            Console.WriteLine("Version: " + Read());
            if (args.Length > Image_Index)
            {
                Console.WriteLine("Update: " + Update(args[Image_Index]));
                if (Verify != null)
                    Console.WriteLine("Verify: " + Verify(args[Image_Index]));
                Console.WriteLine("Version: " + Read());
            }
            // A failed update is printed as False but still exits with 0.
            return 0;
        }
    }
}
