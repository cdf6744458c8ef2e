// Stand-in for the phone the client app runs on: the console is its screen and keyboard.
using System;

namespace AppMobile.Phone
{
    static class Program
    {
        /// <summary>Phone [--version X]: the installed app version, default env APPMOBILE_LOCAL_VERSION or 1.0.0.
        /// The app reads its server's address from env APPMOBILE_API_URL.</summary>
        static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--version");
            string version = at >= 0 && at + 1 < args.Length ? args[at + 1] : Environment.GetEnvironmentVariable("APPMOBILE_LOCAL_VERSION") ?? "1.0.0";
            var phone = new Phone(version);
            Step(phone, phone.Start);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                if (Console.IsInputRedirected) Console.WriteLine("> " + line.Trim());
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase)) break;
                Step(phone, () => phone.Do(line));
            }
            return 0;
        }

        static void Step(Phone phone, Action action)
        {
            try { action(); }
            catch (PhoneException e) { Console.WriteLine("! " + e.Message); }
            catch (Exception e) { Console.WriteLine("! the app threw: " + e); }
            Console.Write(phone.Screen());
        }
    }
}
