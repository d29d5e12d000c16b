/*
 * Registers a Rhino command "4A" that plays a Grasshopper definition embedded in the assembly's
 * "ScriptCode" resources. The first run decrypts and deserializes the resource entry into a
 * GH_Document, which is cached in _ghDoc so later runs reuse it. Each run then looks up the
 * Grasshopper plug-in's RunAsCommand method by reflection. If the method is found, the run expires
 * the document's solution and invokes the method with the document.
 */
using System;
using System.Text;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Runtime;

[CommandStyle(Style.ScriptRunner)]
public class Command_4A : Command
{
  private Grasshopper.Kernel.GH_Document _ghDoc;

  public override string EnglishName
  {
    get { return "4A"; }
  }

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    if (_ghDoc == null)
    {
      var archive = new GH_IO.Serialization.GH_Archive();
      var rmgr = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var text = rmgr.GetString("4A");
      text = DecryptString(text);
      // A ".gh" name means binary: the decrypted text is Base64 of the archive bytes, and any
      // other name is read as XML.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        var bytes = System.Convert.FromBase64String(text);
        archive.Deserialize_Binary(bytes);
      }
      else
      {
        archive.Deserialize_Xml(text);
      }
      _ghDoc = new Grasshopper.Kernel.GH_Document();
      archive.ExtractObject(_ghDoc, "Definition");
    }
    var plugin_object = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    var plugin_type = plugin_object.GetType();
    var rhinoapp_type = plugin_type.GetMethod("RunAsCommand");
    // The method is null when the loaded Grasshopper plug-in has no RunAsCommand, and the command
    // then fails.
    if (rhinoapp_type == null)
    {
      RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Result.Failure;
    }
    // The same document object is reused across runs, so its solution is marked expired before it
    // is handed on.
    _ghDoc.ExpireSolution();

    return (Result)rhinoapp_type.Invoke(plugin_object, new object[] { _ghDoc, this, doc, mode });
  }

  /// <summary>
  /// Reverses the resource encoding in three steps: Base64 decode, AES-128 CBC decrypt with PKCS7
  /// padding, then UTF-8 decode. The key and IV are both taken from one Guid's bytes. A null input
  /// throws, and an empty input returns an empty string.
  /// </summary>
  private string DecryptString(string text)
  {
    if (text == null)
      throw new ArgumentNullException("text");

    if (text.Length == 0)
      return string.Empty;

    var bytes = System.Convert.FromBase64String(text);
    var aes = new System.Security.Cryptography.RijndaelManaged();
    aes.KeySize = 128;
    aes.BlockSize = 128;
    var guid = new Guid("00000000-0000-0000-0000-000000000000");
    aes.Key = guid.ToByteArray();
    aes.IV = guid.ToByteArray();
    aes.Mode = System.Security.Cryptography.CipherMode.CBC;
    aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
    var decryptor = aes.CreateDecryptor();
    bytes = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);
    var result = System.Text.Encoding.UTF8.GetString(bytes);
    return result;
  }

  private string _definitionName="4A.gh";
}
