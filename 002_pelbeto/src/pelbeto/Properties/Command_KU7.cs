/*
 * Runs an embedded Grasshopper definition as the Rhino command KU7. The first run reads the "KU7"
 * string from the "ScriptCode" resources, decrypts it with DecryptString, deserializes it into a
 * GH_Archive and extracts a GH_Document, which _ghDoc keeps for later runs. Each run then expires
 * that document's solution and passes it to the Grasshopper plug-in's RunAsCommand, found by
 * reflection, and returns the Result that call gives.
 */
using System;
using System.Reflection;
using System.Resources;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.DocObjects;
using Grasshopper.Kernel;
using GH_IO.Serialization;

namespace pelbeto.Properties
{
    [CommandStyle(Style.ScriptRunner)]
    public class Command_KU7 : Command
    {
        private GH_Document _ghDoc;
        public override string EnglishName { get { return "KU7"; } }
        protected override Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
        {
            // If reading or decrypting throws, _ghDoc stays null, so the next run tries the whole
            // load again.
            if (null == _ghDoc)
            {
                var archive = new GH_Archive();
                var rm = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
                string def = rm.GetString("KU7");
                def = DecryptString(def);
                // The extension in _definitionName picks the format: ".gh" means the decrypted
                // text is Base64 of a binary archive, and any other name means XML text.
                if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] bin = Convert.FromBase64String(def);
                    archive.Deserialize_Binary(bin);
                }
                else
                {
                    archive.Deserialize_Xml(def);
                }
                _ghDoc = new GH_Document();
                archive.ExtractObject(_ghDoc, "Definition");
            }

            // Get the Grasshopper PlugIn
            object plugin = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
            // Get the RunAsCommand method within plugin
            var mi = plugin.GetType().GetMethod("RunAsCommand");
            if (null == mi)
            {
                RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
                return Result.Failure;
            }        
            // Expire solution
            _ghDoc.ExpireSolution();
            
            // The arguments go in the order Grasshopper document, command, Rhino document, run
            // mode; the cast assumes RunAsCommand returns a Result.
            var result = mi.Invoke(plugin, new object[] { _ghDoc, this, doc, mode });
            return (Result)result;
        }

        string _definitionName = "KU7.gh";

        /// <summary>
        /// Base64-decodes the text, decrypts it with AES (128-bit key and block, CBC mode, PKCS7
        /// padding) and reads the bytes as UTF-8; an empty input returns an empty string without
        /// decrypting.
        /// </summary>
        private string DecryptString(string text)
        {
    if (text == null)
        throw new ArgumentNullException(nameof(text));

    if (text.Length == 0)
        return string.Empty;

    var cryptedByteArray = Convert.FromBase64String(text);

    var rijndael = new System.Security.Cryptography.RijndaelManaged();
    rijndael.KeySize = 128;
    rijndael.BlockSize = 128;
            var key = new Guid("00000000-0000-0000-0000-000000000000");
    // A Guid gives 16 bytes, which fits the 128-bit key size, and the same bytes are reused as the
    // IV.
    rijndael.Key = key.ToByteArray();
    rijndael.IV = key.ToByteArray();
    rijndael.Mode = System.Security.Cryptography.CipherMode.CBC;
    rijndael.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
    var decryptor = rijndael.CreateDecryptor();
    // The whole buffer is decrypted in one call, so a wrong length or bad padding throws here.
    var plainByteArray = decryptor.TransformFinalBlock(cryptedByteArray, 0, cryptedByteArray.Length);

    return System.Text.Encoding.UTF8.GetString(plainByteArray);
        }
    }
}
