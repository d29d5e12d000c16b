// Stand-in for RhinoCommon's Python host in Rhino.Runtime.
using System;

namespace Rhino.Runtime
{
  public class PythonScript
  {
    public static PythonScript Create() => throw new NotImplementedException();

    public RhinoDoc ScriptContextDoc { get; set; }

    public void SetVariable(string name, object value) => throw new NotImplementedException();

    public PythonCompiledCode Compile(string script) => throw new NotImplementedException();
  }

  public class PythonCompiledCode
  {
    public void Execute(PythonScript scope) => throw new NotImplementedException();
  }
}
