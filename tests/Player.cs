using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The program as a user runs it: the README's start, in a home of its own, driven by the
/// console's commands. Every run points the web server at loopback.
/// </summary>
public sealed class Player : IDisposable
{
    public readonly string Home = Directory.CreateTempSubdirectory("og-home").FullName;
    private readonly StringBuilder _output = new StringBuilder();
    private Process _process;

    /// <summary>Runs the commands (one a line) and quits; returns all that was printed.</summary>
    public string Run(string commands, params string[] args)
    {
        Start(args);
        Send(commands + "\nquit");
        return Stop();
    }

    public void Start(params string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        if (!args.Contains("--server"))
        {
            args = args.Concat(new[] { "--server", "127.0.0.1:1" }).ToArray();
        }
        args.ToList().ForEach(psi.ArgumentList.Add);
        psi.Environment["HOME"] = Home;
        if (Server.Running != null)
        {
            psi.Environment["SSL_CERT_FILE"] = Server.Running.CertFile;
        }
        _output.Clear();
        _process = Process.Start(psi);
        _process.OutputDataReceived += (_, e) =>
        {
            lock (_output)
            {
                _output.AppendLine(e.Data);
            }
        };
        _process.BeginOutputReadLine();
    }

    public void Send(string commands) => _process.StandardInput.WriteLine(commands);

    public string Output
    {
        get
        {
            lock (_output)
            {
                return _output.ToString();
            }
        }
    }

    /// <summary>Waits until the output holds the text (a command is echoed as "> command").</summary>
    public void WaitFor(string text)
    {
        for (int i = 0; i < 600 && !Output.Contains(text); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Contains(text, Output);
    }

    public string Stop()
    {
        _process.StandardInput.Close();
        if (!_process.WaitForExit(120000))
        {
            _process.Kill();
        }
        _process.WaitForExit();
        return Output;
    }

    /// <summary>The lines of each "screen" printed, in order.</summary>
    public static List<string> Screens(string output) =>
        output.Split("== screen").Skip(1).Select(s => s.Split("\n> ")[0]).ToList();

    /// <summary>A number after a prefix in a line, e.g. the distance in "Dist = 160,000 ly".</summary>
    public static float Number(string text, string prefix) =>
        float.Parse(Regex.Match(text, Regex.Escape(prefix) + @"(-?[\d,.]+)").Groups[1].Value.Replace(",", ""));

    /// <summary>The screen point of a label in the world, as "X Y".</summary>
    public static string LabelPoint(string screen, string text)
    {
        Match m = Regex.Match(screen, "label \"" + Regex.Escape(text) + "\" #\\w+ at screen \\(([-\\d.]+), ([-\\d.]+)\\)");
        Assert.True(m.Success, "no label " + text);
        return m.Groups[1].Value + " " + m.Groups[2].Value;
    }

    public void Dispose()
    {
        _process?.Dispose();
        Directory.Delete(Home, true);
    }
}

/// <summary>The web server stand-in on a free loopback port, with a folder of its own.</summary>
public sealed class Server : IDisposable
{
    public static Server Running;
    public readonly string Folder = Directory.CreateTempSubdirectory("og-server").FullName;
    private readonly Process _process;

    public Server()
    {
        // Built beside the tests: <root>/stubs/Server/bin/<configuration>/<framework>/Server.dll
        var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        string root = bin.Parent.Parent.Parent.Parent.FullName;
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        string dll = Path.Combine(root, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "Server.dll");
        foreach (string arg in new[] { dll, "--folder", Folder, "--cert", CertFile, "--urls", "https://127.0.0.1:0" })
        {
            psi.ArgumentList.Add(arg);
        }
        _process = Process.Start(psi);
        string line;
        while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains("Server ready"))
        {
        }
        Host = Regex.Match(line ?? "", @"127\.0\.0\.1:\d+").Value;
        _process.StandardOutput.ReadToEndAsync();
        Running = this;
    }

    public string Host { get; }
    public string CertFile => Path.Combine(Folder, "cert.pem");

    public void Dispose()
    {
        Running = null;
        _process.Kill();
        _process.WaitForExit();
        Directory.Delete(Folder, true);
    }
}
