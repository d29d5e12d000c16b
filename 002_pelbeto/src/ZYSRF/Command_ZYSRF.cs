/*
 * Loads a Grasshopper definition from the assembly's "ScriptCode" resources, decrypts and
 * deserializes it into a cached GH_Document, and hands it to Grasshopper's RunAsCommand through
 * reflection. RunCommand calls DecryptString before it deserializes. The cached _ghDoc is the only
 * state kept between runs, so later runs skip loading and only expire and re-solve the document.
 */
using System;
using System.Reflection;
using Rhino;
using Rhino.Commands;

// This custom command runs a Grasshopper definition that is embedded,
// encrypted and base64-encoded, as a string resource of this assembly.

namespace ZYSRF
{
    [CommandStyle(Style.ScriptRunner)]
    public class Command_ZYSRF : Rhino.Commands.Command
    {
        public override string EnglishName
        {
            get { return "ZYSRF"; }
        }

        private Grasshopper.Kernel.GH_Document _ghDoc;
        /// <summary>
        /// The extension picks binary or XML deserialization below; a ".gh" name means the
        /// decrypted text is read as base64 binary data.
        /// </summary>
        private string _definitionName = "ZYSRF.gh";

        protected override Result RunCommand(RhinoDoc doc, RunMode mode)
        {
            // Loading happens only on the first run, and the same document is reused after that.
            if(_ghDoc == null)
            {
                System.Resources.ResourceManager resources = new System.Resources.ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
                string _definitionText = resources.GetString("ZYSRF");
                _definitionText = DecryptString(_definitionText);
                GH_IO.Serialization.GH_Archive archive = new GH_IO.Serialization.GH_Archive();

                if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
                {
                    // Decryption returns text, so a binary definition is base64-encoded a second
                    // time inside it.
                    byte[] data = System.Convert.FromBase64String(_definitionText);
                    archive.Deserialize_Binary(data);
                }
                else
                {
                    archive.Deserialize_Xml(_definitionText);
                }
                _ghDoc = new Grasshopper.Kernel.GH_Document();
                // Copies the archive's "Definition" chunk into the new document.
                archive.ExtractObject(_ghDoc, "Definition");
            }

            // Get a handle on the GrasshopperPlayer plugin
            object gh = RhinoApp.GetPlugInObject("Grasshopper");
            // The method is found at runtime on the plugin object; if it is missing, the command
            // ends with Failure.
            var runmethod = gh.GetType().GetMethod("RunAsCommand");
            if (runmethod == null)
            {
                RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
                return Result.Failure;
            }

            // Marks the cached solution as stale so the reused document computes again.
            _ghDoc.ExpireSolution();

            var rc = runmethod.Invoke(gh, new object[] { _ghDoc, this, doc, mode });

            // The cast assumes RunAsCommand returns a Result.
            return (Result)rc;
        }
        private string DecryptString(string text)
        {
            if (text == null) throw new ArgumentNullException("text");
            // Empty input returns an empty string without creating a cipher.
            if (text.Length == 0) return String.Empty;

            byte[] bytes = Convert.FromBase64String(text);

            var cipher = new System.Security.Cryptography.RijndaelManaged();
            cipher.KeySize = 128;
            cipher.BlockSize = 128;

            Guid key = new Guid("00000000-0000-0000-0000-000000000000");

            // The same value serves as both key and IV; Guid.ToByteArray gives 16 bytes, which
            // matches the 128-bit key and block sizes.
            cipher.Key = key.ToByteArray();
            cipher.IV = key.ToByteArray();
            cipher.Mode = System.Security.Cryptography.CipherMode.CBC;
            cipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;


            System.Security.Cryptography.ICryptoTransform decrypt = cipher.CreateDecryptor();

            byte[] buf = decrypt.TransformFinalBlock(bytes, 0, bytes.Length);

            return System.Text.Encoding.UTF8.GetString(buf);
        }
    }
}
