// Stands in for the phone: starts the app's launcher activity on the device (stubs/Android) and runs
// one command a line from standard input, printing the screen after each.
using System;
using Android;

Console.WriteLine(Device.Launch(typeof(TimeZoneConverter.MainActivity).Assembly));
for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
    Console.WriteLine(Device.Run(line));
