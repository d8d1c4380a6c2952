// The platform's part: the app's start, as the phone starts it. It shows the app at a phone's
// screen size, prints the command the player types in the game to connect, and runs until
// standard input closes.
using System;
using PaintCraft.Services;

namespace PaintCraft.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Platform.Start(400, 800);

            Console.WriteLine("In the game, type: " + ServiceProvider.GetService<ICraftService>().ConnectionPath);

            while (Console.ReadLine() != null)
            {
            }
        }
    }
}
