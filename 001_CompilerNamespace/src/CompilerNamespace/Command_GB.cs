/*
 * Runs a Grasshopper definition stored in the assembly as a Rhino command. The first run reads
 * resource "GB" from the "ScriptCode" resources, decrypts it and deserializes it into _ghDoc,
 * which later runs reuse as is. Each run expires the solution and hands the document, this
 * command, the Rhino document and the mode to the Grasshopper plug-in's RunAsCommand, found by
 * reflection, returning its Result.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Collections;
using Grasshopper;
using Grasshopper.Kernel;
using GH_IO;
using GH_IO.Serialization;
using GH_IO.Collections;
using GH_IO.Geometry;
using GH_IO.Transport;
using Rhino.Geometry.Collections;
using Rhino.DocObjects;
using System;
using System.Text;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace CompilerNamespace
{
   [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
   public class Command_GB : Rhino.Commands.Command
   {
     private string _definitionName = "GB.gh";
     /// <summary>
     /// Cached document; set on the first run and reused afterwards.
     /// </summary>
     private Grasshopper.Kernel.GH_Document _ghDoc;

     public override string EnglishName
     {
       get { return "GB"; }
     }

     protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
     {
       if( _ghDoc == null )
       {
         GH_IO.Serialization.GH_Archive archive = new GH_IO.Serialization.GH_Archive();
         System.Resources.ResourceManager res = new System.Resources.ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
         string text = res.GetString("GB");
         text = DecryptString(text);
         if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
         {
             // The decrypted text is Base64 of the binary archive, decoded here a second time.
             byte[] data = Convert.FromBase64String(text);
             archive.Deserialize_Binary(data);
         }
         else
         {
             archive.Deserialize_Xml(text);
         }
          
         _ghDoc = new Grasshopper.Kernel.GH_Document();
         archive.ExtractObject(_ghDoc, "Definition");
         
       }
       
       object ghapp = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
       System.Reflection.MethodInfo mi = ghapp.GetType().GetMethod("RunAsCommand");
       if (mi == null)
       {
         RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
         return Rhino.Commands.Result.Failure;
       }

       _ghDoc.ExpireSolution();
       // Arguments must stay in this order to match RunAsCommand; the boxed return value is cast
       // to Result.
       var rc = (Rhino.Commands.Result)mi.Invoke(ghapp, new object[] { _ghDoc, this, doc, mode });
       return rc;
     }

     private string DecryptString(string text)
     {

        if (text == null)
            throw new ArgumentNullException("text");

        // An empty resource string returns empty before any decoding.
        if (text.Length == 0)
            return string.Empty;

        byte[] tmp = Convert.FromBase64String(text);

        RijndaelManaged aesAlg = new RijndaelManaged();
        aesAlg.KeySize = 128;
        aesAlg.BlockSize = 128;
        Guid iv = new Guid("00000000-0000-0000-0000-000000000000");
        aesAlg.Key = iv.ToByteArray();
        aesAlg.IV = iv.ToByteArray();
        aesAlg.Mode = CipherMode.CBC;
        aesAlg.Padding = PaddingMode.PKCS7;
        ICryptoTransform decryptor = aesAlg.CreateDecryptor();
        // With CBC and PKCS7, 64 ciphertext bytes decrypt to 48 to 63 plaintext bytes after
        // padding is stripped.
        byte[] res = decryptor.TransformFinalBlock(tmp, 0, tmp.Length);
        return Encoding.UTF8.GetString(res);

     }
  }
}
