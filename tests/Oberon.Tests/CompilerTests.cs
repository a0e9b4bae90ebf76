using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class CompilerTests
{
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

    static string RepoRoot()
    {
        var d = new DirectoryInfo(Bin);
        while (d != null && !File.Exists(Path.Combine(d.FullName, "Oberon.csproj"))) d = d.Parent;
        if (d == null) throw new InvalidOperationException("Oberon.csproj not found above " + Bin);
        return d.FullName;
    }

    // Runs a program under mono in dir, with the repo's stubs/ first on PATH; returns exit code and output.
    static (int code, string output, string error) Mono(string dir, string args)
    {
        var psi = new ProcessStartInfo("mono", args)
        {
            WorkingDirectory = dir, UseShellExecute = false,
            RedirectStandardOutput = true, RedirectStandardError = true,
        };
        psi.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot(), "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        using (var p = Process.Start(psi))
        {
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException("mono " + args); }
            return (p.ExitCode, output, err.Result);
        }
    }

    // Compiles an Oberon module with Oberon.exe, runs Name.exe, returns its stdout.
    public static string CompileAndRun(string name, string source)
    {
        var dir = Path.Combine(Path.GetTempPath(), "oberon-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            File.WriteAllText(Path.Combine(dir, name + ".Mod"), source);
            var c = Mono(dir, "\"" + Path.Combine(Bin, "Oberon.exe") + "\" " + name + ".Mod");
            Assert.True(File.Exists(Path.Combine(dir, name + ".exe")),
                $"compiler made no {name}.exe (exit {c.code}):\n{c.output}\n{c.error}");
            var r = Mono(dir, name + ".exe");
            Assert.True(r.code == 0, $"{name}.exe exited {r.code}:\n{r.output}\n{r.error}");
            return r.output;
        }
        finally { try { Directory.Delete(dir, true); } catch (IOException) { } }
    }

    static string[] Lines(string s) =>
        s.Replace("\r", "").TrimEnd('\n').Split('\n').Select(l => l.Trim()).ToArray();

    [Fact]
    public void HelloModulePrints()
    {
        var src = @"MODULE Hello;
VAR n: INTEGER;
PROCEDURE Square(x: INTEGER): INTEGER;
BEGIN RETURN x * x
END Square;
BEGIN
  WRITE(""Hello, world""); WRITELN();
  n := 1;
  WHILE n <= 3 DO
    IF n # 2 THEN WRITE(Square(n) + 10 DIV 5 - 1); WRITELN() END;
    n := n + 1
  END
END Hello.
";
        Assert.Equal(new[] { "Hello, world", "2", "10" }, Lines(CompileAndRun("Hello", src)));
    }
}
