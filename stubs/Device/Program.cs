// The stand-in device's console: starts the app, prints the screen, and reads commands from standard input
// (tap N, type N text, back, push title|body, quit), printing the screen after each.
using System;
using System.Linq;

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

        static int errorsPrinted;

        static void Print(Phone phone)
        {
            // The full text of an error the app met goes to standard error (the screen shows its message).
            lock (phone.Errors) { foreach (var e in phone.Errors.Skip(errorsPrinted)) Console.Error.WriteLine(e); errorsPrinted = phone.Errors.Count; }
            Console.WriteLine("----------------------------------------");
            foreach (var l in phone.Screen()) Console.WriteLine(l);
            Console.WriteLine("----------------------------------------");
            Console.Write("> ");
            Console.Out.Flush();
        }
    }
}
