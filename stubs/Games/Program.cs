// Stand-in for the racing games: `dotnet run --project stubs/Games -- <game> <port> [seconds]` plays the game's side,
// sending its telemetry to 127.0.0.1:<port> (the port set for the game in the program's UDP_Receive.ini).
using System;
using System.Globalization;

namespace RaceHub.Stubs.Games
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[1], out int port))
            {
                Console.Error.WriteLine("usage: <game> <port> [seconds]   games: f1-23, f1-25, fm7, wrc");
                return 2;
            }
            double seconds = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 30;
            GameSender game;
            string name;
            switch (args[0].ToLowerInvariant())
            {
                case "f1-23": (game, name) = (new F1_23Game(port), "F1 23"); break;
                case "f1-25": (game, name) = (new F1_25Game(port), "F1 25"); break;
                case "fm7": (game, name) = (new Fm7Game(port), "Forza Motorsport 7"); break;
                case "wrc": (game, name) = (new WrcGame(port), "EA SPORTS WRC"); break;
                default:
                    Console.Error.WriteLine("unknown game " + args[0]);
                    return 2;
            }

            using (game)
            {
                Console.WriteLine($"{name} sending to 127.0.0.1:{port} for {seconds} s");
                game.Drive(seconds);
            }
            return 0;
        }
    }
}
