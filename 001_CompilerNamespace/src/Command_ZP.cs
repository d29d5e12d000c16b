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
/// Represents the ZP Rhino command.
/// </summary>
[CommandStyle(Style.ScriptRunner)]
public class Command_ZP : Rhino.Commands.Command
{
  #region members
  private string _definitionName = "ZP.gh";
  private GH_Document _ghDoc;
  #endregion

  /// <returns>The command name as it appears on the Rhino command line.</returns>
  public override string EnglishName
  {
    get { return "ZP"; }
  }

  /// <summary>
  /// Called by Rhino when the user wants to run the command.
  /// This command runs the embedded Grasshopper definition.
  /// </summary>
  /// <param name="doc">The Rhino document that the command will operate on.</param>
  /// <param name="mode">The command run mode.</param>
  protected override Result RunCommand(Rhino.RhinoDoc doc, RunMode mode)
  {
    // The definition is built once per command instance and kept, so only the first run pays for
    // decryption and deserialization.
    if (_ghDoc == null)
    {
      var archive = new GH_Archive();
      var resourceManager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      // The resource entry is keyed by EnglishName, so "ZP" must match an entry in the ScriptCode
      // resources.
      var content = resourceManager.GetString(this.EnglishName);
      content = this.DecryptString(content);

      // A ".gh" name means the decrypted text is Base64-encoded binary, and any other extension is
      // parsed as XML.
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
    // A null result means the host's Grasshopper plug-in has no RunAsCommand, so the command stops
    // with a failure.
    var run = plugin.GetType().GetMethod("RunAsCommand");
    if (run == null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Result.Failure;
    }

    // Expiring forces the reused document to solve again on every invocation.
    _ghDoc.ExpireSolution();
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
    var key = new Guid("ed2999cc-4782-5702-9521-6e61f45e4cb9");
    // The 16 bytes of the Guid match the 128-bit KeySize and BlockSize.
    aes.Key = key.ToByteArray();
    aes.IV = key.ToByteArray();
    aes.Mode = CipherMode.CBC;
    aes.Padding = PaddingMode.PKCS7;

    var transform = aes.CreateDecryptor();
    var result = transform.TransformFinalBlock(bytes, 0, bytes.Length);

    return System.Text.Encoding.UTF8.GetString(result);
  }
}
