// The start: does the phone's part and no more. It starts the SalonApi stand-in, creates the app's
// application class and MainActivity as Android would and calls OnCreate; then standard input drives
// the screen (type "help"). "--dark" starts the phone in dark mode.
using System;
using System.Linq;
using CustomerPortal.Droid;
using CustomerPortal.Mobile;
using DeviceStandIn;

SalonApi.Server.Sent = Console.WriteLine;
SalonApi.Server.Start();
Phone.Output = Console.WriteLine;
Phone.DarkMode = args.Contains("--dark");
new Amplifier();
Phone.Launch(new MainActivity());
Console.WriteLine(Screen.Show());

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    Console.WriteLine(Screen.Command(line));
