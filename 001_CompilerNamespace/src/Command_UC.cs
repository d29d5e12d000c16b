using System;

using Rhino.Commands;

[CommandStyle(Style.ScriptRunner)]
public class Command_UC : Command
{
  public override string EnglishName
  {
    // Must stay equal to the resource key and the _definitionName stem; all three are separate
    // literals.
    get { return "UC"; }
  }

  protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    if (_ghDoc is null)
    {
      var archive = new GH_IO.Serialization.GH_Archive();
      var mgr = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      string definition = mgr.GetString("UC");
      definition = DecryptString(definition);
      // For ".gh" the decrypted text is itself Base64, so the resource is Base64 twice: ciphertext
      // outside, binary archive inside.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        byte[] binary_archive = System.Convert.FromBase64String(definition);
        // allow exceptions to bubble up...
        archive.Deserialize_Binary(binary_archive);
      }
      else
      {
        archive.Deserialize_Xml(definition);
      }
      _ghDoc = new Grasshopper.Kernel.GH_Document();
      archive.ExtractObject(_ghDoc, "Definition");
    }

    var ghPlugInObject = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    var ghPlugInType = ghPlugInObject.GetType();
    var methInfo = ghPlugInType.GetMethod("RunAsCommand");
    if (methInfo is null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Rhino.Commands.Result.Failure;
    }

    // Simple way of clearing the current solution
    _ghDoc.ExpireSolution();

    // Args to RunAsCommand:
    //  Document to run
    //  Command object that is running this document
    //  RhinoDocument that Grasshopper is targeting
    //  Command run mode
    return (Rhino.Commands.Result)methInfo.Invoke(ghPlugInObject, new object[] { _ghDoc, this, doc, mode });
  }
 
  /// <summary>
  /// Uses Rijndael symmetric algorithm to decrypt text.
  /// </summary>
  /// <param name="text">The ciphered text to decrypt.</param>
  /// <returns>A decrypted version of <paramref name="text"/>.</returns>
  private string DecryptString(string text)
  {
    if (text is null) throw new ArgumentNullException("text");

    // An empty entry returns an empty string without decrypting.
    if (text.Length == 0) return string.Empty;

    // Decoded length must be a multiple of 16: 20 plaintext bytes pad to 32 ciphertext bytes,
    // which encode as 44 Base64 characters.
    byte[] talon = System.Convert.FromBase64String(text);

    var alg = new System.Security.Cryptography.RijndaelManaged();
    alg.KeySize = 128;
    alg.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");
    alg.Key = guid.ToByteArray();
    alg.IV = guid.ToByteArray();
    alg.Mode = System.Security.Cryptography.CipherMode.CBC;
    alg.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

    System.Security.Cryptography.ICryptoTransform trans = alg.CreateDecryptor();
    // Any mismatch with the encrypting settings surfaces here as CryptographicException.
    byte[] final = trans.TransformFinalBlock(talon, 0, talon.Length);

    return System.Text.Encoding.UTF8.GetString(final);
  }

  private string _definitionName = "UC.gh";
  private Grasshopper.Kernel.GH_Document _ghDoc;
}
