// Stand-in for RhinoCommon's Rhino.Commands: the command base class and Rhino's command registry.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.PlugIns;

namespace Rhino.Commands
{
  public enum Result { Success, Nothing, Failure }

  public enum RunMode { Interactive }

  public enum Style { ScriptRunner }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class CommandStyleAttribute : Attribute
  {
    public CommandStyleAttribute(Style styles) { }
  }

  public abstract class Command
  {
    static readonly Dictionary<string, Command> registered = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

    PlugIn plugIn;

    public abstract string EnglishName { get; }

    protected internal abstract Result RunCommand(RhinoDoc doc, RunMode mode);

    /// <summary>The English names of the commands that plugIn registered.</summary>
    public static string[] GetCommandNames(PlugIn plugIn) =>
      registered.Values.Where(command => command.plugIn == plugIn).Select(command => command.EnglishName).ToArray();

    /// <summary>A later plug-in's command of the same name takes the name over.</summary>
    internal static void Register(Command command, PlugIn plugIn)
    {
      command.plugIn = plugIn;
      registered[command.EnglishName] = command;
    }

    internal static Command Find(string englishName) =>
      registered.TryGetValue(englishName, out var command) ? command : null;
  }
}
