// Stand-in for RhinoCommon's Python host in Rhino.Runtime, handing on to IronPython.
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace Rhino.Runtime
{
  public class PythonScript
  {
    static readonly ScriptEngine engine = Python.CreateEngine();

    internal readonly ScriptScope Scope;

    PythonScript() { Scope = engine.CreateScope(); }

    /// <summary>A script with its own scope.</summary>
    public static PythonScript Create() => new PythonScript();

    public RhinoDoc ScriptContextDoc { get; set; }

    public void SetVariable(string name, object value) => Scope.SetVariable(name, value);

    /// <summary>
    /// Null when the code does not compile. Compiled as statements, so that the code reads __name__
    /// from the scope.
    /// </summary>
    public PythonCompiledCode Compile(string script)
    {
      try
      {
        return new PythonCompiledCode(engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements).Compile());
      }
      catch (SyntaxErrorException)
      {
        return null;
      }
    }
  }

  public class PythonCompiledCode
  {
    readonly CompiledCode code;

    internal PythonCompiledCode(CompiledCode code) { this.code = code; }

    public void Execute(PythonScript scope) => code.Execute(scope.Scope);
  }
}
