/*
 * Registers a Rhino command that runs a Grasshopper definition stored encrypted in this assembly's
 * resources. The first call to RunCommand decrypts and deserializes the definition into _ghDoc.
 * After that, each run expires the document's solution and passes it to Grasshopper's
 * RunAsCommand, which is looked up by reflection on the Grasshopper plug-in object.
 */
using System;

[Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
public class Command_SYK6: Rhino.Commands.Command
{
  private Grasshopper.Kernel.GH_Document _ghDoc;

  public override string EnglishName {
    get { return "SYK6"; }
  }

  protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    if (_ghDoc is null)
    {
      var arch = new GH_IO.Serialization.GH_Archive();
      var rm = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var _ghDefinition = rm.GetString("SYK6");
      // GetString returns null when no resource is named "SYK6", and DecryptString then throws
      // ArgumentNullException, leaving _ghDoc null so a later run tries again.
      _ghDefinition = DecryptString(_ghDefinition);

      // Since _definitionName is "SYK6.gh", the binary branch is taken, and the decrypted text is
      // itself Base64 for a binary archive.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        var bytes = Convert.FromBase64String(_ghDefinition);
        arch.Deserialize_Binary(bytes);
      }
      else
      {
        arch.Deserialize_Xml(_ghDefinition);
      }
      _ghDoc = new Grasshopper.Kernel.GH_Document();
      arch.ExtractObject(_ghDoc, "Definition");
    }

    var gh = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    var mi = gh.GetType().GetMethod("RunAsCommand");
    
    if(mi is null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Rhino.Commands.Result.Failure;
    }

    // Without this, a reused document would keep its earlier solution instead of recomputing.
    _ghDoc.ExpireSolution();
    // RunAsCommand receives the definition, this command, the Rhino document and the run mode, in
    // that order, and its result is unboxed to Result.
    var rc = (Rhino.Commands.Result)mi.Invoke(gh, new object[] { _ghDoc, this, doc, mode });
    return rc;
  }

  private string DecryptString(string text)
  {
		// check the args
		if (text == null)
			throw new ArgumentNullException("text");
		if (text.Length == 0)
			return String.Empty;
		byte[] encrypted = Convert.FromBase64String(text);
    // create the algorithm
		using (var rijndael = new System.Security.Cryptography.RijndaelManaged())
		{
			rijndael.KeySize = 128;
			rijndael.BlockSize = 128;
			var spec = new Guid("81736a79-9625-d18d-f1bb-cdfd40ed5d32");
			// One GUID's 16 bytes serve as both key and IV, matching the 128-bit key and block
			// sizes set above.
			rijndael.Key = spec.ToByteArray(); rijndael.IV = spec.ToByteArray();
			rijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
			rijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
			// create the decryptor and decrypt the data     
			using (System.Security.Cryptography.ICryptoTransform decryptor = rijndael.CreateDecryptor())
			{
        // decrypt the data
				byte[] decryptedBytes = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
				return System.Text.Encoding.UTF8.GetString(decryptedBytes);
			}
		}
	}
  
  private string _definitionName = "SYK6.gh";
}
