/*
 * Rhino command that removes the mouse hook by calling AutoSwitchInputMethodCommand.Stop, and
 * returns success even when no hook was running.
 */
using Rhino;
using Rhino.Commands;
using srf;
using Resources;

namespace srf {
	public class StopZysrfCommand : Rhino.Commands.Command {
		public StopZysrfCommand ( ) {
			Instance = this;
		}
		public override string EnglishName => StringTable.GetString14();
		protected override Result RunCommand ( RhinoDoc doc , RunMode mode ) {
			AutoSwitchInputMethodCommand.Stop();
			return Result.Success;
		}
		public static StopZysrfCommand Instance { get; private set; }
	}
}
