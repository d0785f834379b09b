// Stand-in for the Android host: the start of the app here. Reads typed commands on standard input and prints
// what the screen shows; see README.md.
using System;
using Stubs;

if (args.Length > 1 && args[0] == "--portal")
{
    EvbeDor_fragments.Global.portalUrl = args[1];
}
var host = new AndroidHost(typeof(EvbeDor_fragments.MainActivity).Assembly);
host.Wait();
Console.Write(host.Show());
string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    try
    {
        switch (words[0])
        {
            case "tap": host.Tap(words[1]); break;
            case "remove": host.Remove(); break;
            case "wait": host.Wait(); break;
            case "menu": host.Menu(words[1]); host.Wait(); break;
            case "click": host.Click(words[1]); host.Wait(); break;
            case "choose": host.Choose(int.Parse(words[1])); host.Wait(); break;
            case "type": host.Type(words[1], words.Length > 2 ? words[2] : ""); break;
            case "home": host.Home(); break;
            case "open": host.Open(); host.Wait(); break;
            case "show": Console.Write(host.Show()); break;
            case "quit": return;
            default: Console.WriteLine("commands: tap FILE, remove, wait, menu ID, click ID, choose N, type ID TEXT, home, open, show, quit"); break;
        }
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
