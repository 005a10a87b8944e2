// The start: does the phone's part and no more. Android creates the app's application class and
// MainActivity and calls OnCreate; then standard input drives the screen (type "help").
using System;
using System.Linq;
using CustomerPortal.Droid;
using CustomerPortal.Mobile;
using DeviceStandIn;

Phone.Output = Console.WriteLine;
Phone.DarkMode = args.Contains("--dark");
new Amplifier();
Phone.Launch(new MainActivity());
Console.WriteLine(Screen.Show());

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    Console.WriteLine(Screen.Command(line));
