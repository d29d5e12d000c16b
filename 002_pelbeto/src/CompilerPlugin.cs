using Rhino.PlugIns;

/// <summary>
/// <para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived
/// class. DO NOT create instances of this class yourself. It is the
/// responsibility of Rhino to create an instance of this class.</para>
/// </summary>
public class CompilerPlugin : Rhino.PlugIns.PlugIn
{
  /// <summary>
  /// Set on the first call to LoadLibraries so that every later call returns at once.
  /// </summary>
  private static bool librariesLoaded;

  /// <summary>
  /// Called at the start of each Python command run. Only the first call in a session gets past the
  /// guard.
  /// </summary>
  internal static void LoadLibraries()
  {
    if (librariesLoaded)
    {
      return;
    }
    librariesLoaded = true;
  }

  /// <summary>
  /// 在插件加载时调用
  /// </summary>
  /// <param name="errorMessage">错误消息，在加载失败时输出</param>
  /// <returns>加载结果</returns>
  protected override LoadReturnCode OnLoad(ref string errorMessage)
  {
    // The base result is returned unchanged. Printing the notice never changes whether the plug-in
    // loads.
    var result = base.OnLoad(ref errorMessage);

    // 在加载插件时输出消息
    string loadMessage = "此插件有版权，作者：示例作者，V:example_user。";

    // 添加空值检查以避免异常
    if (!string.IsNullOrWhiteSpace(loadMessage))
    {
      Rhino.RhinoApp.WriteLine(loadMessage);
    }

    return result;
  }
}
