// Starts the program as Unity starts it: loads the main scene, then runs frames until
// Application.Quit. The log goes to the console; Ctrl-C or a TERM signal asks the program to quit,
// as closing its window would.
using System.Runtime.InteropServices;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        foreach (PosixSignal signal in new[] { PosixSignal.SIGINT, PosixSignal.SIGTERM })
        {
            PosixSignalRegistration.Create(signal, context =>
            {
                context.Cancel = true;
                FramePump.Post(Application.Quit);
            });
        }
        MainScene.Load();
        FramePump.Run();
    }
}
