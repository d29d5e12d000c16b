/*
 * Defines the plug-in class. LoadLibraries, called by the Python commands, only sets a static flag
 * once. OnLoad runs the base load, prints a fixed notice to the command line and returns the base
 * result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Collections;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO;
using GH_IO.Serialization;
using Rhino.FileIO;
using Rhino.PlugIns;
using Rhino.UI;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Security.Cryptography;
using Eto.Drawing;
using Eto.Forms;
using Microsoft.Win32;


public class CompilerPlugin : Rhino.PlugIns.PlugIn
{
  static bool librariesLoaded;

  internal static void LoadLibraries()
  {
    if (librariesLoaded)
      return;

    librariesLoaded = true;    
  }

  protected override LoadReturnCode OnLoad(ref string errorMessage)
  {
    var rc = base.OnLoad(ref errorMessage);
    var msg = "此插件有版权，作者：示例作者，V:EXAMPLE-ID。";
    if(!string.IsNullOrWhiteSpace(msg))
      RhinoApp.WriteLine(msg);
    return rc;
  }
}
