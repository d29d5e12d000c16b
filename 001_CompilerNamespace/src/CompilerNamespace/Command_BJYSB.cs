/*
 * Runs an embedded Python script as a Rhino command. The first run decrypts resource "BJYSB" from
 * the "ScriptCode" resources and compiles it, caching both the script engine and the compiled
 * code, so later runs skip that work. Every run first calls CompilerPlugin.LoadLibraries, then
 * points the script at the current document and executes it.
 */
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Runtime;
using System.Resources;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System;
using System.Reflection;

namespace CompilerNamespace
{
  [Rhino.Commands.CommandStyle(Rhino.Commands.Style.ScriptRunner)]
  public class Command_BJYSB : Rhino.Commands.Command
  {
    private PythonScript m_script;
    private PythonCompiledCode m_compiledCode;

    public override string EnglishName
    {
      get { return "BJYSB"; }
    }

    protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, RunMode mode)
    {
      CompilerPlugin.LoadLibraries();

      if ( m_compiledCode == null )
      {
        ResourceManager res = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
        string text = res.GetString("BJYSB");
        text = DecryptString(text);
        m_script = PythonScript.Create();
        m_compiledCode = m_script.Compile(text);
      }
      // Catches a Compile call that returned null, so the command fails with a message rather than
      // executing nothing.
      if ( m_compiledCode == null )
      {
        RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
        return Result.Failure;
      }
      
      // Set on every run, because the cached script may be run against a different document each
      // time.
      m_script.ScriptContextDoc = doc;
      // Setting __name__ to "__main__" lets a script's main-guard block run as it would when
      // started directly.
      m_script.SetVariable("__name__", "__main__");
      
      m_compiledCode.Execute(m_script);
      return Result.Success;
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
        aesAlg.Key = iv.ToByteArray();
        aesAlg.IV = iv.ToByteArray();
        aesAlg.Mode = CipherMode.CBC;
        aesAlg.Padding = PaddingMode.PKCS7;
        ICryptoTransform decryptor = aesAlg.CreateDecryptor();
        byte[] res = decryptor.TransformFinalBlock(tmp, 0, tmp.Length);
        return Encoding.UTF8.GetString(res);

    }
  }
}
