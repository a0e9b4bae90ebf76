/*
 * Each test compiles Oberon source with Oberon.exe under mono and checks what the compiler or the
 * compiled program prints. Folder makes a fresh temp directory holding a copy of OBERON.dll.
 * Compile writes a .Mod file there and runs the compiler through Mono, which puts the repo's stubs
 * directory first on PATH. CompileAndRun builds any library modules first, then the main module,
 * runs the .exe and deletes the directory afterwards. Lines normalises output so expectations
 * compare line by line. Tests that drive the compiler directly delete their directory only after
 * every assertion passes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class CompilerTests
{
    /// <summary>
    /// Oberon.exe is run from here, and OBERON.dll is copied from here into each test folder.
    /// </summary>
    static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Walks up from Bin until a directory contains Oberon.csproj, and throws once past the
    /// filesystem root. Mono calls it on every process start, so the walk is repeated each time.
    /// </summary>
    static string RepoRoot()
    {
        var d = new DirectoryInfo(Bin);
        while (d != null && !File.Exists(Path.Combine(d.FullName, "Oberon.csproj"))) d = d.Parent;
        if (d == null) throw new InvalidOperationException("Oberon.csproj not found above " + Bin);
        return d.FullName;
    }

    // Runs a program under mono in dir, with the repo's stubs/ first on PATH; returns exit code and output.
    static (int code, string output, string error) Mono(string dir, string args, string input = "")
    {
        // Redirecting the three streams requires UseShellExecute to be false.
        var psi = new ProcessStartInfo("mono", args)
        {
            WorkingDirectory = dir, UseShellExecute = false, RedirectStandardInput = true,
            RedirectStandardOutput = true, RedirectStandardError = true,
        };
        // Any program the child looks up by name is found in stubs before the inherited PATH, for
        // example "/repo/stubs:/usr/bin" on Unix.
        psi.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot(), "stubs") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
        using (var p = Process.Start(psi))
        {
            // Closing stdin after writing makes a READ see end of input rather than wait forever;
            // with the default empty input the child gets end of input at once.
            p.StandardInput.Write(input); p.StandardInput.Close();
            // Stderr is drained asynchronously while stdout is read synchronously, so a child that
            // fills the stderr pipe cannot block while the test waits on stdout.
            var err = p.StandardError.ReadToEndAsync();
            var output = p.StandardOutput.ReadToEnd();
            // After 60 seconds the child is killed and the test fails with the command line in the
            // message.
            if (!p.WaitForExit(60000)) { p.Kill(); throw new TimeoutException("mono " + args); }
            // err.Result blocks until stderr has been read to its end.
            return (p.ExitCode, output, err.Result);
        }
    }

    // Compiles the library modules (with /dll) and then the module with Oberon.exe, beside
    // OBERON.dll, runs Name.exe with input, returns its stdout.
    public static string CompileAndRun(string name, string source, string input = "", params string[] libraries) =>
        CompileAndRun(name, source, input, false, libraries);

    // with verify, PEVerify must pass the program
    public static string CompileAndRun(string name, string source, string input, bool verify, params string[] libraries)
    {
        // Passing a null name gives a folder holding only OBERON.dll; the sources are written
        // later by Compile.
        var dir = Folder(null, null);
        // The folder is deleted even when an assertion throws, and an IOException during deletion
        // is swallowed so it cannot hide the test's own result.
        try
        {
            // Libraries are compiled first, in the order given, so their DLLs sit beside the main
            // module when it is compiled. Each DLL's name is taken from the first "MODULE <word>"
            // in its source.
            foreach (var lib in libraries)
                Compile(dir, System.Text.RegularExpressions.Regex.Match(lib, @"MODULE\s+(\w+)").Groups[1].Value, lib, " /dll", ".dll");
            var output = Compile(dir, name, source, verify ? " /verify" : "", ".exe");
            // With /verify, the compiler's stdout must report a successful PEVerify run.
            if (verify) Assert.Contains("Verifying... successful.", output);
            var r = Mono(dir, name + ".exe", input);
            // A nonzero exit fails the test and shows both streams; Job2 ends with HALT(0), so it
            // still passes.
            Assert.True(r.code == 0, $"{name}.exe exited {r.code}:\n{r.output}\n{r.error}");
            return r.output;
        }
        finally { try { Directory.Delete(dir, true); } catch (IOException) { } }
    }

    /// <summary>
    /// Success is judged only by the existence of Name plus ext, not by the compiler's exit code.
    /// The compiler path is quoted because Bin may contain spaces. The compiler's stdout is
    /// returned.
    /// </summary>
    static string Compile(string dir, string name, string source, string options, string ext)
    {
        File.WriteAllText(Path.Combine(dir, name + ".Mod"), source);
        var c = Mono(dir, "\"" + Path.Combine(Bin, "Oberon.exe") + "\" " + name + ".Mod" + options);
        Assert.True(File.Exists(Path.Combine(dir, name + ext)),
            $"compiler made no {name}{ext} (exit {c.code}):\n{c.output}\n{c.error}");
        return c.output;
    }

    /// <summary>
    /// Removes CRs and trailing newlines, then trims each line, so "2\r\n10\r\n" becomes ["2",
    /// "10"].
    /// </summary>
    static string[] Lines(string s) =>
        s.Replace("\r", "").TrimEnd('\n').Split('\n').Select(l => l.Trim()).ToArray();

    [Fact]
    public void HelloModulePrints()
    {
        // Expected trace: n = 1 gives 1*1 + 10 DIV 5 - 1 = 2, n = 2 is skipped by the # test, and
        // n = 3 gives 9 + 2 - 1 = 10.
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

    [Fact]
    public void StatementsTypesAndBuiltInsRun()
    {
        // Worked values: the squares 0+1+4+9 sum to 14. The REPEAT stops at 6 and the LOOP at 5.
        // Swap turns i=1,k=2 into 21. ENTIER(-3.5) is -4, and -7 DIV 2, MOD 2 print as -4 and 1. A
        // BYTE of 250+10 wraps to 4. Since i=2 and k=1, the IF holds and the ASM lines print 42.
        // READ gets 41, so 42 is printed. HALT keeps "not reached" out.
        var src = @"MODULE Job2;
IMPORT System;
CONST N = 4;
VAR i, k: INTEGER; r: REAL; c: CHAR; y: BYTE; v: ARRAY OF INTEGER; g: ARRAY 2, 3 OF INTEGER;
  s: ARRAY 4 OF CHAR; str: System.String;
PROCEDURE Swap(VAR p, q: INTEGER);
VAR t: INTEGER;
BEGIN t := p; p := q; q := t
END Swap;
PROCEDURE Sum(a: ARRAY OF INTEGER): INTEGER;
VAR i, s: INTEGER;
BEGIN s := 0; FOR i := 0 TO LEN(a) - 1 DO s := s + a[i] END; RETURN s
END Sum;
BEGIN
  NEW(v, N); FOR i := N - 1 TO 0 BY -1 DO v[i] := i * i END; WRITELN(Sum(v));
  i := 0; REPEAT INC(i, 2) UNTIL i > 5; LOOP DEC(i); IF ODD(i) THEN EXIT END END; WRITELN(i);
  FOR i := 0 TO 5 DO CASE i OF 0: WRITE('z') | 1, 2: WRITE('s') | 3..4: WRITE('m') ELSE WRITE('b') END END;
  WRITELN();
  i := 1; k := 2; Swap(i, k); WRITELN(i * 10 + k);
  g[1, 2] := 7; WRITELN(g[1, 2] + LEN(g, 1));
  r := 7 / 2; WRITELN(r); WRITELN(i + r * 2.0); WRITELN(1.50000000000000000000000000000000001); WRITELN(ENTIER(-r)); k := -7; WRITELN(k DIV 2, k MOD 2);
  c := 'A'; WRITELN(ORD(c), CHR(ORD(c) + 1), ABS(-3));
  y := 250; INC(y, 10); WRITELN(y); WRITELN(MIN(INTEGER), MAX(INTEGER));
  s[0] := 'o'; s[1] := 'k'; str := SYSSTR(s); WRITELN(str); WRITELN(LEN(str), CHARR(str)[1]);
  IF (str = ""ok"") & ~(i < k) OR FALSE THEN ASM(""ldc.i4 42""); ASM(""call void [mscorlib]System.Console::WriteLine(int32)"") END;
  READ(k); WRITELN(k + 1);
  HALT(0); WRITELN(""not reached"")
END Job2.
";
        // A WRITELN with several arguments prints them with no separator, hence "65B3" and MIN and
        // MAX of INTEGER run together.
        Assert.Equal(new[] { "14", "5", "zssmmb", "21", "10", "3.5", "9", "1.5", "-4", "-41", "65B3", "4", "-21474836482147483647", "ok", "2k", "42", "42" },
            Lines(CompileAndRun("Job2", src, "41\n", true)));
    }

    [Fact]
    public void SetsRunThroughTheOberonAssembly()
    {
        // Evens(6) builds {0, 2, 4, 6}; intersected with small = {2, 3, 5, 7} it leaves {2}, the
        // last expected line.
        var lib = @"MODULE Primes;
VAR small*: SET;
PROCEDURE Evens*(n: INTEGER): SET;
VAR s: SET; i: INTEGER;
BEGIN s := {}; FOR i := 0 TO n BY 2 DO INCL(s, i) END; RETURN s
END Evens;
BEGIN small := {2, 3, 5, 7}
END Primes.
";
        // t is {0, 2, 6, 7}, because i = 2 makes i+4..i+5 the range 6..7. Odd is {1, 3, 5, 6, 7},
        // so s * Odd is {1, 3, 5} and s / Odd, the symmetric difference, is {4, 6, 7}.
        var src = @"MODULE Sets;
IMPORT Primes;
CONST Odd = {1, 3, 5..7};
VAR s, t: SET; i: INTEGER;
BEGIN
  s := {1, 3..5}; t := {}; WRITELN(s); WRITELN({}); i := 2; t := {i, i + 4..i + 5, 0};
  WRITELN(s + t); WRITELN(s - t); WRITELN(s * Odd); WRITELN(s / Odd);
  IF (3 IN s) & ~(i IN s) THEN WRITELN(""in"") END;
  INCL(s, 9); EXCL(s, 1); IF (s = {3..5, 9}) & (s # t) THEN WRITELN(s) END;
  WRITELN(MIN(SET), MAX(SET));
  WRITELN(Primes.small * Primes.Evens(6))
END Sets.
";
        // The expected text follows SET.ToString's format: ascending elements, comma-separated, in
        // braces, with {} for empty.
        Assert.Equal(new[] { "{1, 3, 4, 5}", "{}", "{0, 1, 2, 3, 4, 5, 6, 7}", "{1, 3, 4, 5}", "{1, 3, 5}", "{4, 6, 7}", "in", "{3, 4, 5, 9}", "031", "{2}" },
            Lines(CompileAndRun("Sets", src, "", lib)));
    }

    [Fact]
    public void ConditionsNegateAndShortCircuit()
    {
        // With i = 0 the third IF must short-circuit: ~p is FALSE and (i # 0) is FALSE, so 10 DIV
        // i is never evaluated. Evaluating it would divide by zero and the run would fail.
        var src = @"MODULE Conds;
VAR p, q: BOOLEAN; i: INTEGER;
BEGIN
  p := TRUE; q := FALSE; i := 0;
  IF ~(p & q) THEN WRITE('a') END;
  IF ~(q OR q) THEN WRITE('b') END;
  IF ~p OR (i # 0) & (10 DIV i > 1) THEN WRITE('x') END;
  IF TRUE THEN WRITE('c') END;
  p := ~(p & ~q); WRITELN(p)
END Conds.
";
        // p := ~(TRUE & ~FALSE) is FALSE, printed as "False".
        Assert.Equal(new[] { "abcFalse" }, Lines(CompileAndRun("Conds", src)));
    }

    [Fact]
    public void ObjectsRecordsEnumerationsAndActiveObjectsRun()
    {
        // Worked values: NEW(c, 10), then Inc, then Add(5), which calls Inc again, gives 17. The
        // point gives 3*4+5 = 17. ORD(Blue) is 2, and p.a[1] becomes 3, so 30 is printed. The
        // active Worker adds 100 and then 1 to 17, printing 118. That last line is only captured
        // if its body finishes before the process exits.
        var src = @"MODULE Objs;
TYPE
  Counter = OBJECT
    VAR n: INTEGER;
    PROCEDURE NEW*(start: INTEGER);
    BEGIN n := start
    END NEW;
    PROCEDURE Inc*();
    BEGIN n := n + 1
    END Inc;
    PROCEDURE Add*(k: INTEGER);
    BEGIN SELF.n := SELF.n + k; Inc()
    END Add;
  END Counter;
  Point = RECORD x, y: INTEGER; a: ARRAY 3 OF INTEGER; END Point;
  Color = (Red, Green, Blue);
  Worker = OBJECT {ACTIVE}
    VAR c: Counter;
    PROCEDURE NEW*(c: Counter);
    BEGIN SELF.c := c
    END NEW;
  BEGIN
    SETPRIORITY(2); c.Add(100); WRITELN(c.n)
  END Worker;
VAR c: Counter; p: Point; col: Color; w: Worker;
BEGIN
  NEW(c, 10); c.Inc(); c.Add(5); WRITELN(c.n);
  p.x := 3; p.y := 4; p.a[2] := 5; WRITELN(p.x * p.y + p.a[2]);
  col := Color.Blue; IF col = Color.Blue THEN WRITELN(ORD(col)) END;
  p.a[ORD(Color.Green)] := ORD(col) + 1; IF ORD(col) > 1 THEN WRITELN(p.a[1] * 10) END;
  NEW(w, c)
END Objs.
";
        Assert.Equal(new[] { "17", "17", "2", "30", "118" }, Lines(CompileAndRun("Objs", src, "", true)));
    }

    // a new folder with OBERON.dll and the module Name.Mod
    static string Folder(string name, string source)
    {
        // The "N" GUID format gives 32 hex digits with no hyphens, so concurrent tests never share
        // a folder.
        var dir = Path.Combine(Path.GetTempPath(), "oberon-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.Copy(Path.Combine(Bin, "OBERON.dll"), Path.Combine(dir, "OBERON.dll"));
        if (name != null) File.WriteAllText(Path.Combine(dir, name + ".Mod"), source);
        return dir;
    }

    /// <summary>
    /// Only the compiler's stdout is returned; its stderr and exit code are dropped.
    /// </summary>
    static string Oberon(string dir, string args) =>
        Mono(dir, "\"" + Path.Combine(Bin, "Oberon.exe") + "\" " + args).output;

    /// <summary>
    /// n is exported, which is what the /cls run reports as a non-compliant exported variable.
    /// </summary>
    const string Small = "MODULE Small;\nVAR n*: INTEGER;\nBEGIN n := 6; WRITELN(n * 7)\nEND Small.\n";

    [Fact]
    public void CommandLineAndOptions()
    {
        // Every invocation shares one folder, so order matters. The no-exe check after /noasm must
        // come before /dll and /verify, which leave assemblies behind. /verify produces the
        // Small.exe that prints 42.
        var dir = Folder("Small", Small);
        Assert.Contains("Missing sourcefile", Oberon(dir, ""));
        Assert.Contains("/noasm", Oberon(dir, "/help"));
        Assert.Contains("Unknown option", Oberon(dir, "Small /bogus"));
        Assert.Contains("not found", Oberon(dir, "Nothing"));
        Assert.Contains("Small.IL generated", Oberon(dir, "Small /noasm"));
        Assert.True(File.Exists(Path.Combine(dir, "Small.IL")) && !File.Exists(Path.Combine(dir, "Small.exe")));
        Oberon(dir, "Small /dll");
        Assert.True(File.Exists(Path.Combine(dir, "Small.dll")));
        Assert.Contains("not CLS compliant: export of fields or variables", Oberon(dir, "Small /cls"));
        Assert.Contains("log level is 1", Oberon(dir, "Small /L:1"));
        Assert.Contains("Invoking ILasm", Oberon(dir, "Small /verbose"));
        Assert.Contains("Verifying... successful.", Oberon(dir, "Small /verify"));
        Assert.Equal("42", Mono(dir, "Small.exe").output.Trim());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void FaultyModuleReportsWhereAndMakesNothing()
    {
        var dir = Folder("Bad", "MODULE Bad;\nVAR i: INTEGER; b: BOOLEAN;\nPROCEDURE G(): INTEGER;\nBEGIN i := 0\nEND G;\n" +
            "BEGIN\n  i := 1\n  b := TRUE;\n  i := b + 1;\n  WRITELN(i @ 2)\nEND Bad.\n");
        var lines = Lines(Oberon(dir, "Bad"));
        Assert.Contains("Line:5 Column:5 (Pos:81) - missing return", lines);
        Assert.Contains("Line:8 Column:5 (Pos:103) - ; ?", lines);
        Assert.Contains("Line:10 Column:1 (Pos:126) - type mismatch", lines);
        Assert.Contains("Line:10 Column:15 (Pos:140) - ) expected.", lines);
        // A module with errors must leave neither IL nor an executable behind.
        Assert.False(File.Exists(Path.Combine(dir, "Bad.IL")) || File.Exists(Path.Combine(dir, "Bad.exe")));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DotNetClassesAreImportedByReflection()
    {
        // A brace list after a .NET name gives parameter types, and optionally a result type, to
        // choose an overload. Sqrt(16.0) and Max(3, 9) print "49". The builder holds "ab7", length
        // 3, and Timeout.Infinite is -1, giving "ab73-1".
        var src = @"MODULE Net;
IMPORT System;
VAR sb: System.Text.StringBuilder; l: System.Collections.ArrayList; i: INTEGER;
BEGIN
  System.Console.WriteLine(""dotnet""); System.Console.WriteLine{(INTEGER)}(42);
  WRITELN(System.Math.Sqrt(16.0), System.Math.Max{(INTEGER, INTEGER): INTEGER}(3, 9));
  NEW(sb); sb := sb.Append(""ab""); sb := sb.Append{(INTEGER): System.Text.StringBuilder}(7);
  WRITELN(sb.ToString(), sb.get_Length(), System.Threading.Timeout.Infinite);
  NEW(l); i := l.Add(sb); WRITELN(l.get_Count())
END Net.
";
        Assert.Equal(new[] { "dotnet", "42", "49", "ab73-1", "1" }, Lines(CompileAndRun("Net", src)));
    }

    /// <summary>
    /// Shared by two tests. The module body sets count to 5 and prints "Lib body", and Shape's
    /// Twice has a body that calls Area.
    /// </summary>
    const string Lib = @"MODULE Lib;
DEFINITION Shape*;
  PROCEDURE Area*(): INTEGER;
  PROCEDURE Twice*(): INTEGER;
  BEGIN RETURN 2 * Area()
  END Twice;
END Shape;
TYPE
  Acc* = OBJECT
    VAR total*: INTEGER;
    PROCEDURE NEW*();
    BEGIN total := 100
    END NEW;
    PROCEDURE Add*(k: INTEGER);
    BEGIN total := total + k
    END Add;
  END Acc;
VAR count*: INTEGER;
PROCEDURE Square*(x: INTEGER): INTEGER;
BEGIN RETURN x * x
END Square;
BEGIN count := 5; WRITELN(""Lib body"")
END Lib.
";

    [Fact]
    public void OberonModuleImportsALibraryModule()
    {
        // Expected: Lib.count 5, Lib.Square(7) 49, Lib2.count 3 and Lib2.Square(7) 8 give "54938".
        // Acc gives 100+5 = 105. Twice doubles Area's 16 to 32, beside "utf-8". Lib2's max,
        // ORD(Green) and 0.5*4.0 give "512".
        var src = @"MODULE Use;
IMPORT Lib, Lib2, System;
TYPE
  Sq = OBJECT IMPLEMENTS Lib.Shape, System.Text.EncodingProvider;
    PROCEDURE NEW*();
    BEGIN
    END NEW;
    PROCEDURE Area*(): INTEGER IMPLEMENTS Lib.Shape.Area;
    BEGIN RETURN 16
    END Area;
    PROCEDURE ByCode*(cp: INTEGER): System.Text.Encoding IMPLEMENTS System.Text.EncodingProvider.GetEncoding;
    BEGIN RETURN System.Text.Encoding.get_UTF8()
    END ByCode;
    PROCEDURE ByName*(s: System.String): System.Text.Encoding IMPLEMENTS System.Text.EncodingProvider.GetEncoding;
    BEGIN RETURN NIL
    END ByName;
  END Sq;
VAR a: Lib.Acc; q: Sq;
BEGIN
  WRITELN(Lib.count, Lib.Square(7), Lib2.count, Lib2.Square(7)); NEW(a); a.Add(5); WRITELN(a.total); NEW(q); WRITELN(q.Twice(), q.ByCode(1).get_WebName());
  WRITELN(Lib.Shape(q).Area(), Lib.Shape(q).Twice());
  WRITELN(Lib2.max, ORD(Lib2.Color.Green), Lib2.half * 4.0)
END Use.
";
        var lib2 = "MODULE Lib2;\nCONST max* = 5; half* = 0.5; title* = \"t\";\nTYPE Color* = (Red, Green);\nVAR count*: INTEGER;\nPROCEDURE Square*(x: INTEGER): INTEGER;\nBEGIN RETURN x + 1\nEND Square;\nBEGIN count := 3\nEND Lib2.\n";
        // "Lib body" appears once, first, although Lib is used several times.
        Assert.Equal(new[] { "Lib body", "54938", "105", "32utf-8", "1632", "512" }, Lines(CompileAndRun("Use", src, "", true, Lib, lib2)));
    }

    [Fact]
    public void InterfaceFileDeclaresTheImportedModule()
    {
        // Lib.Square(6) + Lib.count is 36 + 5 = 41, printed after Lib's body message.
        var dir = Folder("Lib", Lib);
        File.WriteAllText(Path.Combine(dir, "Use.Mod"), "MODULE Use;\nIMPORT Lib;\nBEGIN WRITELN(Lib.Square(6) + Lib.count)\nEND Use.\n");
        File.WriteAllText(Path.Combine(dir, "Lib.itf"), "INTERFACE Lib;\nSTATIC PROCEDURE Square*(x: INTEGER): INTEGER;\nEND Lib;\n");
        Oberon(dir, "Lib /dll");
        Assert.DoesNotContain("Line:", Oberon(dir, "Use /I:Lib.itf"));
        Assert.Equal(new[] { "Lib body", "41" }, Lines(Mono(dir, "Use.exe").output));
        // Misspelling the parameter type must yield a compile error, so the .itf contents are
        // checked when compiling Use.
        File.WriteAllText(Path.Combine(dir, "Lib.itf"), "INTERFACE Lib;\nSTATIC PROCEDURE Square*(x: INTEGR): INTEGER;\nEND Lib;\n");
        Assert.Contains("identifier is not a type", Oberon(dir, "Use /I:Lib.itf"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void ReferenceOptionAddsAnAssemblyToSearch()
    {
        var dir = Folder("Xml", "MODULE Xml;\nIMPORT System;\nVAR d: System.Xml.XmlDocument;\n" +
            "BEGIN NEW(d); d.LoadXml(\"<a><b/></a>\"); WRITELN(d.get_InnerXml())\nEND Xml.\n");
        // Without /r:System.Xml the type cannot be resolved; with it the program compiles and
        // prints the document as .NET serialises it, with "<b />".
        Assert.Contains("undefined identifier 'System.Xml.XmlDocument'", Oberon(dir, "Xml"));
        Oberon(dir, "Xml /r:System.Xml");
        Assert.Equal("<a><b /></a>", Mono(dir, "Xml.exe").output.Trim());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void DefinitionsForwardDeclarationsAndProcedureTypesRun()
    {
        // Node^ and PROCEDURE ^Hello declare ahead of their definitions. Expected trace: Size of
        // side 3 is 9, and Show prints the id that n implements, 7, both directly and through
        // Named(o). Shape(o).Area() is 9. first is built as 1 then 2, giving "12". The thread runs
        // Hello and is joined before the module ends.
        var src = @"MODULE Defs;
IMPORT System;
DEFINITION Shape*;
  PROCEDURE Area*(): INTEGER;
END Shape;
DEFINITION Named*;
  VAR id*: INTEGER;
  PROCEDURE Show*();
  BEGIN WRITELN(id)
  END Show;
END Named;
TYPE
  Node^ = OBJECT
    VAR val: INTEGER; next: Node;
    PROCEDURE ^NEW*(v: INTEGER; nx: Node);
  END Node;
  Sq = OBJECT IMPLEMENTS Shape, Named;
    VAR side: INTEGER; n: INTEGER IMPLEMENTS Named.id; first: Node;
    PROCEDURE NEW*(s: INTEGER);
    BEGIN side := s; n := 7; NEW(first, 2, NIL); NEW(first, 1, first)
    END NEW;
    PROCEDURE Size*(): INTEGER IMPLEMENTS Shape.Area;
    BEGIN RETURN side * side
    END Size;
  END Sq;
  Node = OBJECT
    PROCEDURE NEW*(v: INTEGER; nx: Node);
    BEGIN val := v; next := nx
    END NEW;
  END Node;
VAR q: Sq; o: OBJECT; t: System.Threading.ThreadStart; th: System.Threading.Thread;
PROCEDURE ^Hello();
PROCEDURE Start();
BEGIN NEW(t, Hello); NEW{(System.Threading.ThreadStart)}(th, t); th.Start(); th.Join()
END Start;
PROCEDURE Hello();
BEGIN WRITELN(""delegate"")
END Hello;
BEGIN
  NEW(q, 3); WRITELN(q.Size()); q.Show(); o := q;
  IF o IMPLEMENTS Named THEN Named(o).Show() END;
  IF o IMPLEMENTS Shape THEN WRITELN(Shape(o).Area()) END;
  WRITELN(q.first.val, q.first.next.val);
  Start()
END Defs.
";
        Assert.Equal(new[] { "9", "7", "7", "9", "12", "delegate" }, Lines(CompileAndRun("Defs", src, "", true)));
    }

    [Fact]
    public void NamesThatAreILKeywordsAssemble()
    {
        // Identifiers such as int, value, field, call, ret and method are also ILAsm words. The
        // run checks they still assemble: ret(4) is 5, box becomes 5, get() returns 5 and
        // KwLib.get(10) is 20, giving "5520".
        var src = @"MODULE Kw;
IMPORT KwLib;
DEFINITION field;
  PROCEDURE get*(): INTEGER;
END field;
TYPE
  value = OBJECT IMPLEMENTS field;
    VAR box: INTEGER;
    PROCEDURE add*(to: INTEGER);
    VAR call: INTEGER;
    BEGIN call := to; box := box + call
    END add;
    PROCEDURE get*(): INTEGER IMPLEMENTS field.get;
    BEGIN RETURN box
    END get;
  END value;
VAR int: INTEGER; v: value;
PROCEDURE ret(method: INTEGER): INTEGER;
BEGIN RETURN method + 1
END ret;
BEGIN
  int := ret(4); NEW(v); v.add(int); WRITELN(v.box, field(v).get(), KwLib.get(KwLib.size))
END Kw.
";
        var lib = "MODULE KwLib;\nVAR size*: INTEGER;\nPROCEDURE get*(k: INTEGER): INTEGER;\nBEGIN RETURN k * 2\nEND get;\nBEGIN size := 10\nEND KwLib.\n";
        Assert.Equal(new[] { "5520" }, Lines(CompileAndRun("Kw", src, "", lib)));
    }

    [Fact]
    public void ProcedureVariablesCallThroughPointers()
    {
        // Twice(21) is 42 and Apply(Twice, 4) is 8, printed together as "428". Assigning NIL then
        // makes the comparison true.
        var src = @"MODULE Procs;
TYPE Fn = PROCEDURE (x: INTEGER): INTEGER;
VAR f: Fn;
PROCEDURE Twice(x: INTEGER): INTEGER;
BEGIN RETURN 2 * x
END Twice;
PROCEDURE Apply(g: Fn; v: INTEGER): INTEGER;
BEGIN RETURN g(v)
END Apply;
BEGIN
  f := Twice; WRITELN(f(21), Apply(Twice, 4)); f := NIL; IF f = NIL THEN WRITELN(""nil"") END
END Procs.
";
        Assert.Equal(new[] { "428", "nil" }, Lines(CompileAndRun("Procs", src)));
    }
}
