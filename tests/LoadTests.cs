using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;

public class LoadTests
{
  [Theory]
  [InlineData(nameof(Host.CompilerNamespace), "此插件有版权，作者：示例作者，V:EXAMPLE-ID。", 42)]
  [InlineData(nameof(Host.Pelbeto), "此插件有版权，作者：示例作者，V:example_user。", 40)]
  [InlineData(nameof(Host.Srf), "", 2)]
  public void LoadingPrintsTheNoticeAndRegistersEveryCommand(string plugIn, string notice, int commandCount)
  {
    string[] names = null;
    var printed = Host.CommandLine(() => names = Command.GetCommandNames(PlugIn.LoadPlugIn((string)typeof(Host).GetField(plugIn).GetValue(null))));

    Assert.Equal(notice, printed.Trim());
    Assert.Equal(commandCount, names.Length);
  }
}
