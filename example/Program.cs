// Rhino's command line, as far as the plug-ins need it: each argument is the path of an .rhp to
// load; each line of standard input then runs as a command name until the input ends, and Rhino
// then closes.
using System;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

foreach (var path in args)
  RhinoApp.WriteLine(string.Join(" ", Command.GetCommandNames(PlugIn.LoadPlugIn(path))));

string line;
while ((line = Console.ReadLine()) != null)
  RhinoApp.RunScript(line, true);
PlugIn.ShutDown();
