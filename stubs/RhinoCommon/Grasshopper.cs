// Stand-in for Grasshopper and GH_IO: archives in Grasshopper's XML form (the binary form here is
// that XML as UTF-8), documents, and the player behind RhinoApp.GetPlugInObject("Grasshopper").
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Rhino;
using Rhino.Commands;

namespace GH_IO.Serialization
{
  public interface GH_ISerializable
  {
    bool Read(GH_Chunk reader);
  }

  /// <summary>A chunk element: named items and nested chunks.</summary>
  public class GH_Chunk
  {
    readonly XElement element;

    internal GH_Chunk(XElement element) { this.element = element; }

    public string Name => (string)element.Attribute("name");

    public IEnumerable<GH_Chunk> Chunks => element.Elements("chunks").Elements("chunk").Select(chunk => new GH_Chunk(chunk));

    public GH_Chunk FindChunk(string name) => Chunks.FirstOrDefault(chunk => chunk.Name == name);

    public string GetString(string name) =>
      element.Elements("items").Elements("item").FirstOrDefault(item => (string)item.Attribute("name") == name)?.Value;
  }

  public class GH_Archive
  {
    GH_Chunk root;

    public bool Deserialize_Xml(string xml)
    {
      root = new GH_Chunk(XElement.Parse(xml));
      return true;
    }

    public bool Deserialize_Binary(byte[] data) => Deserialize_Xml(Encoding.UTF8.GetString(data));

    /// <summary>Hands the top-level chunk of that name to obj; false where there is none.</summary>
    public bool ExtractObject(GH_ISerializable obj, string name)
    {
      var chunk = root?.FindChunk(name);
      return chunk != null && obj.Read(chunk);
    }
  }
}

namespace Grasshopper.Kernel
{
  public class GH_Document : GH_IO.Serialization.GH_ISerializable
  {
    internal readonly List<string> ObjectNames = new List<string>();
    internal bool SolutionExpired;

    public void ExpireSolution() => SolutionExpired = true;

    public bool Read(GH_IO.Serialization.GH_Chunk reader)
    {
      var objects = reader.FindChunk("DefinitionObjects");
      if (objects != null)
        ObjectNames.AddRange(objects.Chunks.Where(chunk => chunk.Name == "Object").Select(chunk => chunk.GetString("Name")));
      return true;
    }
  }
}

namespace Grasshopper
{
  public class Player
  {
    /// <summary>Solves an expired document; one that is not expired is not solved again.</summary>
    public Result RunAsCommand(Kernel.GH_Document doc, Command command, RhinoDoc rhinoDoc, RunMode mode)
    {
      if (!doc.SolutionExpired)
      {
        RhinoApp.WriteLine(command.EnglishName + ": the solution is up to date, nothing solved");
        return Result.Nothing;
      }
      var solved = doc.ObjectNames.Count == 0 ? "a definition without objects" : string.Join(", ", doc.ObjectNames);
      RhinoApp.WriteLine(command.EnglishName + ": solved " + solved);
      doc.SolutionExpired = false;
      return Result.Success;
    }
  }
}
