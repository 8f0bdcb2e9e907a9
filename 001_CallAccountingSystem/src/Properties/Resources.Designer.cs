namespace CACallAccountingSystem.Properties
{
    /// <summary>
    /// Typed access to the pictures of Resources.resx: the gear animation frames, the connection
    /// status icons and the moving ball of the main screen.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("CACallAccountingSystem.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap screen1 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen1"); } }
        internal static global::System.Drawing.Bitmap screen2 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen2"); } }
        internal static global::System.Drawing.Bitmap screen3 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen3"); } }
        internal static global::System.Drawing.Bitmap screen4 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen4"); } }
        internal static global::System.Drawing.Bitmap screen5 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen5"); } }
        internal static global::System.Drawing.Bitmap screen6 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen6"); } }
        internal static global::System.Drawing.Bitmap screen7 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen7"); } }
        internal static global::System.Drawing.Bitmap screen8 { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("screen8"); } }
        internal static global::System.Drawing.Bitmap ico_cross { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ico_cross"); } }
        internal static global::System.Drawing.Bitmap ico_tick { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ico_tick"); } }
        internal static global::System.Drawing.Bitmap ball_good { get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("ball_good"); } }
    }
}
