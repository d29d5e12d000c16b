// Stand-in for RhinoCommon's Rhino.PlugIns: what Rhino does when it loads an .rhp and when it closes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino.Commands;

namespace Rhino.PlugIns
{
  public enum LoadReturnCode { Success }

  public abstract class PlugIn
  {
    static readonly List<PlugIn> loaded = new List<PlugIn>();

    protected virtual LoadReturnCode OnLoad(ref string errorMessage) => LoadReturnCode.Success;

    protected virtual void OnShutdown() { }

    /// <summary>
    /// Loads the assembly, creates its plug-in, calls OnLoad, then creates and registers each
    /// public command that has a public parameterless constructor.
    /// </summary>
    public static PlugIn LoadPlugIn(string path)
    {
      var assembly = Assembly.LoadFrom(path);
      var plugIn = (PlugIn)Activator.CreateInstance(assembly.GetTypes().Single(type => type.IsSubclassOf(typeof(PlugIn))));
      string errorMessage = null;
      plugIn.OnLoad(ref errorMessage);
      foreach (var type in assembly.GetExportedTypes())
      {
        if (!type.IsAbstract && type.IsSubclassOf(typeof(Command)) && type.GetConstructor(Type.EmptyTypes) != null)
          Command.Register((Command)Activator.CreateInstance(type), plugIn);
      }
      loaded.Add(plugIn);
      return plugIn;
    }

    /// <summary>Rhino closing: calls OnShutdown on each loaded plug-in.</summary>
    public static void ShutDown()
    {
      foreach (var plugIn in loaded)
        plugIn.OnShutdown();
      loaded.Clear();
    }
  }
}
