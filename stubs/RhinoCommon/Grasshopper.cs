// Stand-in for Grasshopper and GH_IO: archives, documents and the player behind GetPlugInObject("Grasshopper").
using System;
using Rhino;
using Rhino.Commands;

namespace GH_IO.Serialization
{
  public interface GH_ISerializable { }

  public class GH_Archive
  {
    public bool Deserialize_Xml(string xml) => throw new NotImplementedException();

    public bool Deserialize_Binary(byte[] data) => throw new NotImplementedException();

    public bool ExtractObject(GH_ISerializable obj, string name) => throw new NotImplementedException();
  }
}

namespace Grasshopper.Kernel
{
  public class GH_Document : GH_IO.Serialization.GH_ISerializable
  {
    public void ExpireSolution() => throw new NotImplementedException();
  }
}

namespace Grasshopper
{
  public class Player
  {
    public Result RunAsCommand(Kernel.GH_Document doc, Command command, RhinoDoc rhinoDoc, RunMode mode) => throw new NotImplementedException();
  }
}
