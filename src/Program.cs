/*
 * Entry point: connects a Player to port 1979 at the address in the first argument, or loopback by
 * default, and plays until the game ends.
 */
using System;

namespace tormedor.asteroids {
    internal class Program {
        static void Main(string[] args) {
            Console.WriteLine("Tormedor's Asteroids Player");
            string server = "127.0.0.1";
            if (args.Length > 0)
                server = args[0];

            Console.WriteLine(server);
            Player player = new Player(server, 1979);

            // A second argument "dump" prints every frame's instructions instead of playing.
            if (args.Length > 1 && args[1] == "dump")
                player.Dump();
            else
                player.Run();

            // Waits for Enter so the final statistics stay visible.
            Console.ReadLine();
        }
    }
}
