using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.PlugIns;
using Xunit;

/// <summary>srf on the desktop stand-in; its names and messages are read from srf at run time.</summary>
public class SrfTests : IDisposable
{
  static readonly Assembly srf = Assembly.LoadFrom(Host.Srf);
  static readonly uint thisProcess = (uint)Environment.ProcessId, otherProcess = thisProcess + 1;

  // The stand-in's own library, the one that srf loaded.
  static SrfTests() => NativeLibrary.SetDllImportResolver(typeof(SrfTests).Assembly,
    (name, assembly, searchPath) => NativeLibrary.Load(Path.Combine(Path.GetDirectoryName(Host.Srf), name + ".so")));

  [DllImport("user32.dll")]
  static extern IntPtr StandInCreateWindow(IntPtr parent, uint processId, string className, int left, int top, int right, int bottom);

  [DllImport("user32.dll")]
  static extern void StandInClick(int x, int y);

  [DllImport("user32.dll")]
  static extern short GetKeyState(int keyCode);

  static string Text(int n) => (string)srf.GetType("Resources.StringTable").GetMethod("GetString" + n).Invoke(null, null);

  static string Start => Text(0);
  static string Stop => Text(14);
  static string CapsLockTurnedOn => Text(10) + Text(12) + "\n";
  static string CapsLockTurnedOff => Text(10) + Text(11) + "\n";
  static bool CapsLockOn => (GetKeyState(0x14) & 1) != 0;

  static string Run(string command) => Host.CommandLine(() => Assert.True(RhinoApp.RunScript(command, true)));

  /// <summary>Every window covers the same rectangle, so a click there lands on the newest.</summary>
  static IntPtr Window(uint processId, string className, IntPtr parent = default) =>
    StandInCreateWindow(parent, processId, className, 0, 0, 10, 10);

  static string ClickNewestWindow() => Host.CommandLine(() => StandInClick(5, 5));

  public SrfTests() => Host.CommandLine(() => PlugIn.LoadPlugIn(Host.Srf));

  public void Dispose() => Run(Stop);

  [Fact]
  public void StartStartAgainAndStop()
  {
    Assert.Equal($"{Text(3)}\n{Start}: Success\n", Run(Start));
    Assert.Equal($"{Text(1)}\n{Start}: Success\n", Run(Start));
    Assert.Equal($"{Text(13)}\n{Stop}: Success\n", Run(Stop));
    Assert.Equal($"{Text(13)}\n{Stop}: Success\n", Run(Stop));
  }

  [Fact]
  public void WhileRunningAClickSetsCapsLockByTheClickedWindow()
  {
    Run(Start);
    Window(otherProcess, Text(7));
    ClickNewestWindow();
    Assert.False(CapsLockOn);

    // The first rule, met by the window itself, then through an ancestor.
    Window(thisProcess, Text(7));
    Assert.Equal(CapsLockTurnedOn, ClickNewestWindow());
    Assert.True(CapsLockOn);
    Window(otherProcess, Text(7));
    Assert.Equal(CapsLockTurnedOff, ClickNewestWindow());
    Assert.False(CapsLockOn);
    Window(thisProcess, "Child", Window(thisProcess, "Frame" + Text(4) + "Frame"));
    Assert.Equal(CapsLockTurnedOn, ClickNewestWindow());
    Assert.Equal("", ClickNewestWindow());
    Assert.True(CapsLockOn);

    // The second rule: the prefix, and an ancestor that meets its other part.
    Window(thisProcess, Text(8) + "View");
    Assert.Equal(CapsLockTurnedOff, ClickNewestWindow());
    Window(thisProcess, Text(8) + "View", Window(thisProcess, "Frame" + Text(9)));
    Assert.Equal(CapsLockTurnedOn, ClickNewestWindow());
    Assert.True(CapsLockOn);
  }

  [Fact]
  public void AfterStopAClickChangesNothing()
  {
    Run(Start);
    Window(otherProcess, Text(7));
    ClickNewestWindow();
    Run(Stop);

    Window(thisProcess, Text(7));
    Assert.Equal("", ClickNewestWindow());
    Assert.False(CapsLockOn);
  }

  [Fact]
  public void ClosingRhinoStopsTheHook()
  {
    Run(Start);
    Window(otherProcess, Text(7));
    ClickNewestWindow();
    Assert.Contains(Text(13), Host.CommandLine(PlugIn.ShutDown));

    Window(thisProcess, Text(7));
    Assert.Equal("", ClickNewestWindow());
    Assert.False(CapsLockOn);
  }
}
