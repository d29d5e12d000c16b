// Stand-in for RhinoCommon's RhinoApp and RhinoDoc: Rhino's command line is standard output.
using System;
using Rhino.Commands;

namespace Rhino
{
  public static class RhinoApp
  {
    static readonly Grasshopper.Player grasshopperPlayer = new Grasshopper.Player();

    public static void WriteLine(string message) => Console.WriteLine(message);

    public static void WriteLine(string format, object arg0) => Console.WriteLine(format, arg0);

    public static object GetPlugInObject(string plugin) => plugin == "Grasshopper" ? grasshopperPlayer : null;

    /// <summary>Runs the registered command of that English name on the active document.</summary>
    public static bool RunScript(string script, bool echo)
    {
      var command = Command.Find(script);
      if (command == null)
      {
        WriteLine("Unknown command: {0}", script);
        return false;
      }
      var result = command.RunCommand(RhinoDoc.ActiveDoc, RunMode.Interactive);
      if (echo)
        WriteLine(command.EnglishName + ": " + result);
      return result == Result.Success;
    }
  }

  public class RhinoDoc
  {
    RhinoDoc() { }

    public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();
  }
}
