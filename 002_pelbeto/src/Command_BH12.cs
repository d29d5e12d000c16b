/*
 * Builds a Rhino command that, on its first run, reads an encrypted resource string, decrypts it,
 * rebuilds a Grasshopper document from it and caches that document. Each run then asks the
 * Grasshopper plug-in, through reflection, to execute the cached document as a command. The
 * decrypted text is itself Base64 for a binary .gh archive, so the data is decoded twice on the
 * way in.
 */
using System;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Commands;
using System.Runtime.InteropServices;
using System.Security.Cryptography; // 添加 AES 加密/解密的命名空间
using System.Reflection;
using System.Resources;

[CommandStyle(Style.ScriptRunner)]
public class Command_BH12 : Rhino.Commands.Command
{
  /// <summary>
  /// Kept across runs; it stays null until loading gets past deserialization, so a first load that
  /// throws is retried on the next run.
  /// </summary>
  private GH_Document _ghDoc;

  public override string EnglishName => "BH12";

  protected override Rhino.Commands.Result RunCommand(RhinoDoc doc, Rhino.Commands.RunMode mode)
  {
    if (_ghDoc == null)
    {
      // 加载 .gh 定义
      GH_Archive archive = new GH_Archive();

      ResourceManager resourceManager = new ResourceManager("ScriptCode", Assembly.GetExecutingAssembly());
      // GetString returns null when the key is missing, and DecryptString then throws
      // ArgumentNullException.
      string _definitionSzString = resourceManager.GetString("BH12");
      _definitionSzString = DecryptString(_definitionSzString);

      // "BH12.gh" ends in .gh, so the binary branch runs; a name ending in .ghx would not match
      // and would take the XML path.
      if (_definitionName.EndsWith(".gh", StringComparison.OrdinalIgnoreCase))
      {
        // 如果是 .gh 文件，则使用 Deserialize_Binary
        // 将文本转换为二进制：
        byte[] binaryData = Convert.FromBase64String(_definitionSzString);

        _ = archive.Deserialize_Binary(binaryData);
      }
      else
      {
        // 如果是 .ghx 文件，则使用 Deserialize_Xml
        _ = archive.Deserialize_Xml(_definitionSzString);
      }

      // 初始化并提取定义
      _ghDoc = new GH_Document();
      _ = archive.ExtractObject(_ghDoc, "Definition");
    }

    // 尝试使用 GP 运行文件
    object gpPlugin = Rhino.RhinoApp.GetPlugInObject("Grasshopper");
    MethodInfo method = gpPlugin.GetType().GetMethod("RunAsCommand");
    if (method == null)
    {
      Rhino.RhinoApp.WriteLine("GrasshopperPlayer functionality not found. Make sure you are runninng at least Rhino 7");
      return Rhino.Commands.Result.Failure;
    }

    // 确保文件是最新的
    _ghDoc.ExpireSolution();

    // ExpireSolution above makes the reused document recompute; the arguments go in the order
    // document, command, Rhino document, run mode.
    var result = (Rhino.Commands.Result)method.Invoke(gpPlugin, new object[] { _ghDoc, this, doc, mode });

    return result;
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
    // With PKCS7 the input must be whole 16-byte blocks: a 37-byte plaintext arrives as 48 bytes,
    // and the last 11 bytes, each 0x0B, are stripped.
    byte[] decrypted = decryptor.TransformFinalBlock(base64Text, 0, base64Text.Length);

    return System.Text.Encoding.UTF8.GetString(decrypted);
  }

  private string _definitionName = "BH12.gh";
}
