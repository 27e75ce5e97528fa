// The stand-in device's console: starts the app, prints the screen, and reads commands from standard input
// (tap N, type N text, back, push title|body, quit), printing the screen after each.
using System;

namespace Device
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var phone = new Phone();
            phone.Start();
            Print(phone);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!phone.Run(line, Console.Out)) break;
                if (line.Trim().Length > 0) Print(phone);
            }
            return 0;
        }

        static void Print(Phone phone)
        {
            Console.WriteLine("----------------------------------------");
            foreach (var l in phone.Screen()) Console.WriteLine(l);
            Console.WriteLine("----------------------------------------");
            Console.Write("> ");
            Console.Out.Flush();
        }
    }
}
