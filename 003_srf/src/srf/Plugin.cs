namespace srf
{
    public class Plugin : Rhino.PlugIns.PlugIn
    {
        private static Plugin _instance;

        /// <summary>
        /// The host creates the plug-in once and this constructor records it as the shared
        /// instance.
        /// </summary>
        public Plugin()
        {
            Instance = this;
        }

        public static Plugin Instance
        {
            get { return _instance; }
            private set { _instance = value; }
        }

        /// <summary>
        /// Rhino calls this when it closes, so the mouse hook does not outlive the plug-in.
        /// </summary>
        protected override void OnShutdown()
        {
            AutoSwitchInputMethodCommand.Instance.Cleanup();
        }
    }
}
