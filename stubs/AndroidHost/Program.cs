// Stands in for the phone: does Android's part in starting ZALVERO and no more. It launches the
// app (its [Activity(MainLauncher = true)], OnCreate on the main thread), prints the title of each
// page that comes to the top and each dialog and toast (toasts print themselves), and runs until
// Ctrl+C or until the app closes itself. Dialogs are answered by cancelling, the stand-in's default.
using System;
using System.Threading;
using AndroidStandIn;

class Program
{
    static int Main()
    {
        var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
        Launcher.Finished += activity => { Console.WriteLine("[closed]"); stop.Set(); };
        Screen.PageShown += page => Console.WriteLine($"[page] {page.Title} ({page.GetType().Name})");
        Dialogs.Shown += dialog => Console.WriteLine("[dialog] " + dialog);
        Dialogs.Answered += dialog => Console.WriteLine($"[dialog] \"{dialog.Title}\" answered: {dialog.Answer ?? "(none)"}");

        Launcher.Start(typeof(ZALVERO.Droid.MainActivity).Assembly);
        stop.Wait();
        return 0;
    }
}
