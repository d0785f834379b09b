// Stand-in for the sensor portal: dotnet run --project stubs/Portal [PORT]; runs until standard input closes.
using System;
using Stubs;

using (var portal = new SensorPortal(args.Length > 0 ? int.Parse(args[0]) : 5080))
{
    Console.WriteLine("Sensor portal replacement at " + portal.Url);
    while (Console.ReadLine() != null)
    {
    }
}
