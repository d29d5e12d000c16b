/*
 * Runs an embedded Grasshopper definition as a Rhino command. The first run reads the "dimyq_6"
 * string from the "ScriptCode" resources, decrypts it, deserializes it as a Grasshopper archive
 * and caches the document in _ghDoc. Every run then finds the Grasshopper plug-in's RunAsCommand
 * method through reflection. It passes that method the cached document, this command and the
 * active Rhino document.
 */
using System;
using Rhino;
using Rhino.Commands;
using Grasshopper.Kernel;
using System.Resources;
using System.Reflection;
using GH_IO.Serialization;
using System.Security.Cryptography;
using System.Text;

[CommandStyle(Style.ScriptRunner)]
public class Command_dimyq_6 : Command
{
    private GH_Document _ghDoc;

    public override string EnglishName => "dimyq_6";

    protected override Result RunCommand(RhinoDoc doc, RunMode mode)
    {
       
        if (_ghDoc == null)
        {
            var archive = new GH_Archive();
            var resourceManager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
            string ghDefinition = resourceManager.GetString("dimyq_6");
            ghDefinition = DecryptString(ghDefinition);

            // Only the fixed _definitionName picks the format. A .gh name means the decrypted text
            // is Base64 for a binary archive, and any other name means it is XML.
            if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
            {
                byte[] arr = Convert.FromBase64String(ghDefinition);
                archive.Deserialize_Binary(arr);
            }
            else
            {
                archive.Deserialize_Xml(ghDefinition);
            }
            
            _ghDoc = new GH_Document();
            archive.ExtractObject(_ghDoc, "Definition");
        }

        object ghObject = RhinoApp.GetPlugInObject("Grasshopper");
        MethodInfo method = ghObject.GetType().GetMethod("RunAsCommand");
        if (method == null)
        {
            RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
            return Result.Failure;
        }

        // Marks the cached document's solution as expired, so each run recomputes it rather than
        // keeping results from an earlier run.
        _ghDoc.ExpireSolution();
        return (Result)method.Invoke(ghObject, new object[] { _ghDoc, this, doc, mode });
    }
    
    private string DecryptString(string text)
    {
        if (text == null)
            throw new ArgumentNullException(nameof(text));
        
        if (text.Length == 0)
            return String.Empty;
        
        // The input is Base64-decoded and then decrypted as AES-128 in CBC mode with PKCS7
        // padding. One Guid's 16 bytes serve as both key and IV, and the plaintext is read as
        // UTF-8.
        byte[] bytes = Convert.FromBase64String(text);
        
        RijndaelManaged crypt = new RijndaelManaged();
        crypt.KeySize = 128;
        crypt.BlockSize = 128;
        Guid passphrase = new Guid("00000000-0000-0000-0000-000000000000");
        crypt.Key = passphrase.ToByteArray();
        crypt.IV = passphrase.ToByteArray();
        crypt.Mode = CipherMode.CBC;
        crypt.Padding = PaddingMode.PKCS7;
        ICryptoTransform xform = crypt.CreateDecryptor();
        byte[] transformed = xform.TransformFinalBlock(bytes, 0, bytes.Length);
        return Encoding.UTF8.GetString(transformed);
    }

    private string _definitionName = "dimyq_6.gh";
}
