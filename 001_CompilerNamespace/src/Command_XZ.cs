/*
 * Defines a Rhino command that runs a Grasshopper definition embedded in this assembly. On its
 * first run it reads the "XZ" string from the "ScriptCode" resources, decrypts it with
 * DecryptString, Base64-decodes the result into a binary GH_Archive and caches the extracted
 * GH_Document in _ghDoc. Every run, including the first, then expires that cached document and
 * passes it to Grasshopper's RunAsCommand method, which is found through reflection.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Security.Cryptography;
using Rhino;
using Rhino.Commands;
using Grasshopper.Kernel;
using GH_IO.Serialization;

/// <summary>
/// Must have default constructor without arguments for Rhino to create it.
/// </summary>        
[CommandStyle(Style.ScriptRunner)]
public class Command_XZ : Command
{
  public override string EnglishName
  {
    get { return "XZ"; }
  }

  private GH_Document _ghDoc;
  private string _definitionName = "XZ.gh";

  protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    if (_ghDoc == null)
    {
      GH_Archive archive = new GH_Archive();
      var rm = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      string data = rm.GetString("XZ");
      data = DecryptString(data);
      // A name ending in ".gh", in any letter case, means the decrypted text is Base64 of a binary
      // archive, so it is decoded a second time; other names are read as XML text.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        byte[] definitionData = Convert.FromBase64String(data);
        archive.Deserialize_Binary(definitionData);
      }
      else
      {
        archive.Deserialize_Xml(data);
      }
      _ghDoc = new GH_Document();
      archive.ExtractObject(_ghDoc, "Definition");
    }
    
    object ghObject = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    MethodInfo method = ghObject.GetType().GetMethod("RunAsCommand");
    if (method == null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Rhino.Commands.Result.Failure;
    }
    // Marks the cached document stale so that this run recomputes instead of reusing the previous
    // run's results.
    _ghDoc.ExpireSolution();
    return (Rhino.Commands.Result)method.Invoke(ghObject, new object[] { _ghDoc, this, doc, mode });

  }

  /// <summary>
  /// Undoes the packing in three steps: Base64 text to ciphertext, Rijndael CBC decryption, then
  /// UTF-8 bytes to string. A missing resource arrives as null and throws, and empty input returns
  /// empty. Malformed Base64 throws FormatException, and damaged data usually fails the PKCS7
  /// padding check.
  /// </summary>
  private string DecryptString(string text)
  {
    if (text == null)
      throw new ArgumentNullException("text");
    if (text.Length == 0)
      return String.Empty;

    // Base64 decode
    byte[] buffer = Convert.FromBase64String(text);

    // Decrypt using Rijndael
    RijndaelManaged rijndael = new RijndaelManaged();
    rijndael.KeySize = 128;
    rijndael.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    rijndael.Key = guid.ToByteArray();
    rijndael.IV = guid.ToByteArray();
    rijndael.Mode = CipherMode.CBC;
    rijndael.Padding = PaddingMode.PKCS7;
    ICryptoTransform cryptoTransform = rijndael.CreateDecryptor();
    byte[] decryptedBuffer = cryptoTransform.TransformFinalBlock(buffer, 0, buffer.Length);
    return Encoding.UTF8.GetString(decryptedBuffer);
  }

}
