/*
 * Registers a Rhino command "lwsz" that runs a Python script embedded in the assembly's
 * "ScriptCode" resources. Each run first calls CompilerPlugin.LoadLibraries. The first run also
 * decrypts the resource entry and compiles it, keeping the script engine and the compiled code in
 * the two fields for later runs. The compiled code then executes against the active document with
 * __name__ set to "__main__".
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
public class Command_lwsz : Command
{
  public override string EnglishName
  {
    get { return "lwsz"; }
  }

  private PythonScript m_script;
  private PythonCompiledCode m_compiledCode;

  protected override Result RunCommand(RhinoDoc doc, RunMode mode)
  {
    CompilerPlugin.LoadLibraries();
    if (m_compiledCode == null)
    {
      var rmgr = new System.Resources.ResourceManager("ScriptCode", System.Reflection.Assembly.GetExecutingAssembly());
      var text = rmgr.GetString("lwsz");
      text = DecryptString(text);

      m_script = PythonScript.Create();
      m_compiledCode = m_script.Compile(text);
    }

    // If Compile returned null, m_compiledCode stays null and the next run reloads and recompiles
    // the script.
    if (m_compiledCode == null)
    {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", EnglishName);
      return Result.Failure;
    }

    m_script.ScriptContextDoc = doc;
    // Setting this makes the script run as a top-level program, so any if __name__ == "__main__"
    // block in it executes.
    m_script.SetVariable("__name__", "__main__");
    m_compiledCode.Execute(m_script);
    return Result.Success;
  }

  /// <summary>
  /// Applies the same decoding as the Grasshopper commands: Base64 decode, AES-128 CBC decrypt with
  /// PKCS7 padding, then UTF-8 decode. A null input throws, and an empty input returns an empty
  /// string.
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
}
