using System;

namespace Player
{
    // The start: does Unity's part and no more.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.WriteLine("player: the engine stand-in is not built yet");
            return 0;
        }
    }
}
