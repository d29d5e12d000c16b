/*
 * Builds a Rhino command that, on first use, decrypts a Python script stored as a resource string
 * and compiles it once with Rhino's script engine. It keeps both the engine and the compiled code,
 * and each run points the script at the active document and executes it as the main module.
 */
using System;
using Rhino;
using Rhino.Commands;
using Rhino.Runtime;
using System.Runtime.InteropServices;
using System.Security.Cryptography; // 添加 AES 加密/解密的命名空间
using System.Reflection;
using System.Resources;

[CommandStyle(Style.ScriptRunner)]
public class Command_BJYSH : Rhino.Commands.Command
{
  private Rhino.Runtime.PythonScript m_script;
  private Rhino.Runtime.PythonCompiledCode m_compiledCode;

  public override string EnglishName => "BJYSH";

  protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    // Only sets a static flag on its first call; it has no other effect.
    CompilerPlugin.LoadLibraries();

    // If Compile returns null, the field stays null, the check below reports failure, and the next
    // run tries to compile again.
    if (this.m_compiledCode == null)
    {
      ResourceManager resourceManager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      string pythonCode = resourceManager.GetString("BJYSH");
      pythonCode = DecryptString(pythonCode); // 解密字符串

      this.m_script = Rhino.Runtime.PythonScript.Create();
      this.m_compiledCode = this.m_script.Compile(pythonCode);
    }
    if (this.m_compiledCode == null)
    {
      RhinoApp.WriteLine("The script code for {0} could not be retrieved or compiled.", this.EnglishName);
      return Result.Failure;
    }
    this.m_script.ScriptContextDoc = doc;
    // Makes a guard of the form if __name__ == "__main__" in the script run its body.
    this.m_script.SetVariable("__name__", "__main__");
    this.m_compiledCode.Execute(this.m_script);

    // Returned as soon as Execute comes back, without looking at what the script did.
    return Result.Success;
  }

  // 添加用于解密字符串的方法
  private string DecryptString(string text)
  {
    if (text == null)
    {
      throw new ArgumentNullException(nameof(text));
    }

    if (text.Length == 0)
    {
      return string.Empty;
    }

    byte[] base64Text = Convert.FromBase64String(text);

    RijndaelManaged managed = new RijndaelManaged();
    managed.KeySize = 128;
    managed.BlockSize = 128;
    Guid guid = new Guid("00000000-0000-0000-0000-000000000000");

    managed.Key = guid.ToByteArray();
    managed.IV = guid.ToByteArray();
    managed.Mode = CipherMode.CBC;
    managed.Padding = PaddingMode.PKCS7;
    ICryptoTransform decryptor = managed.CreateDecryptor();
    byte[] decrypted = decryptor.TransformFinalBlock(base64Text, 0, base64Text.Length);

    return System.Text.Encoding.UTF8.GetString(decrypted);
  }
}
