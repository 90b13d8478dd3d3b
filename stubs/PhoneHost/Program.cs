// Stand-in for the phone: see Phone.cs.
using System;

namespace PhoneHost
{
    class Program
    {
        static void Main()
        {
            var phone = new Phone(null);
            phone.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Lines that come from a file are echoed, so that the transcript reads in order.
                if (Console.IsInputRedirected)
                    Console.WriteLine("> " + line);
                if (!phone.Do(line))
                    break;
            }
        }
    }
}
