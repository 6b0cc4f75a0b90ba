using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Example;

/// <summary>
/// `dotnet run --project example -- [host] [port] [saveDir] [--log]`: runs the game in real
/// time and performs one user verb per line of standard input, until `quit` or its end.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        bool log = Array.IndexOf(args, "--log") >= 0;
        string[] values = Array.FindAll(args, a => a != "--log");
        string host = values.Length > 0 ? values[0] : "localhost";
        int port = values.Length > 1 ? int.Parse(values[1]) : 5000;
        string saveDir = Path.GetFullPath(values.Length > 2 ? values[2] : "./saves");
        Host.Start(host, port, saveDir, log);
        Commands.PauseMilliseconds = (int)(Commands.Step * 1000);

        // Lines are read on a background thread and performed on this (the main loop) thread.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        int frames = 0;
        while (!lines.IsCompleted)
        {
            EngineHost.Frame((float)(clock.Elapsed.TotalSeconds - last));
            // A line is taken every second frame at most, so a scene loaded by the previous one
            // (at the end of a frame) has started (next frame) before the next line acts on it.
            if (++frames >= 2 && lines.TryTake(out string line))
            {
                frames = 0;
                string output = Commands.Execute(line);
                if (output.Length > 0)
                    Console.WriteLine(output);
                if (line.Trim() == "quit")
                    Environment.Exit(0);
            }
            // Time spent in the verbs (e.g. `wait`, which runs its own frames) is not run again.
            last = clock.Elapsed.TotalSeconds;
            Thread.Sleep(33);
        }
        Environment.Exit(0);
    }
}
