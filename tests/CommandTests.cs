using System;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;

public class CommandTests
{
  /// <summary>Loads the plug-in; the English names of its commands that hold a field of that type.</summary>
  static string[] LoadCommandsHolding(string path, Type fieldType)
  {
    Host.CommandLine(() => PlugIn.LoadPlugIn(path));
    return Assembly.LoadFrom(path).GetExportedTypes()
      .Where(type => type.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Any(field => field.FieldType == fieldType))
      .Select(type => ((Command)Activator.CreateInstance(type)).EnglishName).ToArray();
  }

  /// <summary>Runs each command twice; how many commands each of the two compiler plug-ins had.</summary>
  static int[] RunTwiceInBothPlugIns(Type fieldType, Func<string, string> expectedOutput) =>
    new[] { Host.CompilerNamespace, Host.Pelbeto }.Select(path =>
    {
      var names = LoadCommandsHolding(path, fieldType);
      foreach (var name in names.Concat(names))
      {
        var succeeded = false;
        Assert.Equal(expectedOutput(name), Host.CommandLine(() => succeeded = RhinoApp.RunScript(name, true)));
        Assert.True(succeeded);
      }
      return names.Length;
    }).ToArray();

  [Fact]
  public void EveryGrasshopperCommandSolvesItsDefinitionOnEveryRun()
  {
    var counts = RunTwiceInBothPlugIns(typeof(Grasshopper.Kernel.GH_Document), name => $"{name}: solved a definition without objects\n{name}: Success\n");
    Assert.Equal(new[] { 39, 38 }, counts);
  }

  [Fact]
  public void EveryPythonCommandRunsItsScriptOnEveryRun()
  {
    var counts = RunTwiceInBothPlugIns(typeof(Rhino.Runtime.PythonScript), name => $"{name}: Success\n");
    Assert.Equal(new[] { 3, 2 }, counts);
  }
}
