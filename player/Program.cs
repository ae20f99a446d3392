// The start: builds the scene in code and runs it under the console, as the engine would run the
// app's scene. Options: --platform NAME (a RuntimePlatform), --server HOST[:PORT] (the web server
// that announcements and settings uploads go to), and a URL to start with (a cold-start link).
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--platform")
            {
                Application.platform = Enum.Parse<RuntimePlatform>(args[++i]);
            }
            else if (args[i] == "--server")
            {
                Utility.ServerHost = args[++i];
            }
            else
            {
                Application.absoluteURL = args[i];
            }
        }
        Scene.Build();
        PlayerConsole.Run(Console.In);
    }
}
