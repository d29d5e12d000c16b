/*
 * Runs a Grasshopper definition kept inside the plug-in assembly as a Rhino command. The first run
 * reads resource "BH" from the "ScriptCode" resources, decrypts it with DecryptString and parses
 * it into the cached _ghDoc, which later runs reuse. Each run finds RunAsCommand on the
 * Grasshopper plug-in object by reflection, expires the solution and hands the document, this
 * command, the Rhino document and the mode to it, returning its Result.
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
   public class Command_BH : Rhino.Commands.Command
   {
     /// <summary>
     /// Only the extension matters: ending in ".gh", ignoring case, selects the binary archive
     /// path, any other name the XML path.
     /// </summary>
     private string _definitionName = "BH.gh";
     private Grasshopper.Kernel.GH_Document _ghDoc;

     public override string EnglishName
     {
       get { return "BH"; }
     }

     protected override Rhino.Commands.Result RunCommand(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
     {
       if( _ghDoc == null )
       {
         GH_IO.Serialization.GH_Archive archive = new GH_IO.Serialization.GH_Archive();
         System.Resources.ResourceManager res = new System.Resources.ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
         string text = res.GetString("BH");
         text = DecryptString(text);
         if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
         {
             // Binary archives are Base64-decoded twice: DecryptString decodes the ciphertext, and
             // the decrypted text is itself Base64 of the archive bytes.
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

       // Expiring first makes each run recompute the cached definition instead of reusing the last
       // run's results.
       _ghDoc.ExpireSolution();
       var rc = (Rhino.Commands.Result)mi.Invoke(ghapp, new object[] { _ghDoc, this, doc, mode });
       return rc;
     }

     private string DecryptString(string text)
     {

        if (text == null)
            throw new ArgumentNullException("text");

        if (text.Length == 0)
            return string.Empty;

        byte[] tmp = Convert.FromBase64String(text);

        RijndaelManaged aesAlg = new RijndaelManaged();
        aesAlg.KeySize = 128;
        aesAlg.BlockSize = 128;
        Guid iv = new Guid("00000000-0000-0000-0000-000000000000");
        // A Guid gives 16 bytes, i.e. 128 bits, matching KeySize and BlockSize; the same bytes
        // serve as key and IV.
        aesAlg.Key = iv.ToByteArray();
        aesAlg.IV = iv.ToByteArray();
        aesAlg.Mode = CipherMode.CBC;
        aesAlg.Padding = PaddingMode.PKCS7;
        ICryptoTransform decryptor = aesAlg.CreateDecryptor();
        // With CBC and PKCS7 the ciphertext length is a multiple of 16 and padding is stripped, so
        // 32 ciphertext bytes yield 16 to 31 plaintext bytes; bad padding throws
        // CryptographicException.
        byte[] res = decryptor.TransformFinalBlock(tmp, 0, tmp.Length);
        return Encoding.UTF8.GetString(res);

     }
  }
}
