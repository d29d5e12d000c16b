using System;
using System.IO;
using Rhino.PlugIns;

// State is static in srf and in the stand-ins: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Host
{
  // The tests run from tests/bin/<configuration>/net10.0/; the plug-ins are built beside them.
  static readonly DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));

  public static string PlugInPath(string project, string framework, string name) =>
    Path.Combine(output.Parent.Parent.Parent.Parent.FullName, project, "bin", output.Parent.Name, framework, name + ".rhp");

  public static readonly string CompilerNamespace = PlugInPath("001_CompilerNamespace", "net48", "CompilerNamespace");
  public static readonly string Pelbeto = PlugInPath("002_pelbeto", "net48", "pelbeto");
  public static readonly string Srf = PlugInPath("003_srf", "net8.0", "srf");

  /// <summary>What the command line printed while action ran.</summary>
  public static string CommandLine(Action action)
  {
    var saved = Console.Out;
    var writer = new StringWriter();
    Console.SetOut(writer);
    try { action(); }
    finally { Console.SetOut(saved); }
    return writer.ToString();
  }
}
