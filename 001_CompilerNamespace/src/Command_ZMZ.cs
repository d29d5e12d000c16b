using System;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

/// <summary>
/// Represents the ZMZ Rhino command.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_ZMZ : Rhino.Commands.Command
{
  #region members
  private string _definitionName = "ZMZ.gh";
  private GH_Document _ghDoc;
  #endregion

  /// <returns>The command name as it appears on the Rhino command line.</returns>
  public override string EnglishName
  {
    get { return "ZMZ"; }
  }

  /// <summary>
  /// Called by Rhino when the user wants to run the command.
  /// This command runs the embedded Grasshopper definition.
  /// </summary>
  /// <param name="doc">The Rhino document that the command will operate on.</param>
  /// <param name="mode">The command run mode.</param>
  protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
  {
    // The definition is loaded only on the first run and then cached on this command instance, so
    // later runs skip resource lookup and decryption.
    if (_ghDoc == null)
    {
      var archive = new GH_Archive();
      var resourceManager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      // The resource entry is looked up by the command name, so renaming the command also requires
      // renaming the resource.
      var content = resourceManager.GetString(this.EnglishName);
      content = this.DecryptString(content);

      // The file extension of the definition name picks the format: ".gh" means the decrypted text
      // is Base64 of a binary archive, and anything else is read as XML.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        var bytes = Convert.FromBase64String(content);
        archive.Deserialize_Binary(bytes);
      }
      else
      {
        archive.Deserialize_Xml(content);
      }

      _ghDoc = new GH_Document();
      archive.ExtractObject(_ghDoc, "Definition");
    }

    var plugin = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    // The player is looked up by name through reflection, so it resolves only on hosts whose
    // plug-in exposes RunAsCommand.
    var run = plugin.GetType().GetMethod("RunAsCommand");
    if (run == null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Result.Failure;
    }

    // Because the document is reused, the cached solution is expired so that each run recomputes
    // it.
    _ghDoc.ExpireSolution();
    // The argument order must match the RunAsCommand signature, and the boxed return value is cast
    // back to a command result.
    return (Result)run.Invoke(plugin, new object[] { _ghDoc, this, doc, mode });
  }

  private string DecryptString(string text)
  {
    if (text == null)
    {
      throw new ArgumentNullException("text");
    }

    if (text.Length == 0)
    {
      return string.Empty;
    }

    var bytes = Convert.FromBase64String(text);

    var aes = new RijndaelManaged();
    aes.KeySize = 128;
    aes.BlockSize = 128;
    var key = new Guid("e34c067a-59b7-06af-04dc-5058de0e8138");
    // A Guid yields 16 bytes, which fits the 128-bit key size set above.
    aes.Key = key.ToByteArray();
    aes.IV = key.ToByteArray();
    aes.Mode = CipherMode.CBC;
    aes.Padding = PaddingMode.PKCS7;

    var transform = aes.CreateDecryptor();
    var result = transform.TransformFinalBlock(bytes, 0, bytes.Length);

    return System.Text.Encoding.UTF8.GetString(result);
  }
}
