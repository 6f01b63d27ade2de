// A plain stand-in for the screen reader's driver utility, which these machines don't have.
// It takes the two forms that the custom actions call:
//   /type b /action a /d NAME /n SHORTNAME /l LABEL /p PORT /default   registers a braille driver
//   /type b /action r /l LABEL                                         removes the one under LABEL
// The registered drivers are kept in drivers.txt beside this .exe, one line per driver holding
// the arguments it was registered with.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

static class Program
{
    static int Main(string[] args)
    {
        Dictionary<string, string> options = Options(args);
        options.TryGetValue("action", out string action);
        if (action != "a" && action != "r")
        {
            Console.Error.WriteLine("Unknown action: " + action);
            return 1;
        }
        string file = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "drivers.txt");
        List<string> drivers = (File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            .Where(line => Options(line.Split(' '))["l"] != options["l"]).ToList();
        if (action == "a")
        {
            drivers.Add(string.Join(" ", args));
        }
        File.WriteAllLines(file, drivers);
        return 0;
    }

    // "/key value" pairs; a "/key" with no value after it (such as /default) maps to "".
    static Dictionary<string, string> Options(string[] args)
    {
        var options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("/");
            options[args[i].TrimStart('/')] = hasValue ? args[++i] : "";
        }
        return options;
    }
}
