namespace DaldeLor.Properties
{
    // Strongly typed access to Resources.resx: the default device configurations.
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("DaldeLor.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static string dsp_100_8_conf
        {
            get { return ResourceManager.GetString("dsp_100_8_conf"); }
        }

        internal static string dsp_m18_conf
        {
            get { return ResourceManager.GetString("dsp_m18_conf"); }
        }
    }
}
