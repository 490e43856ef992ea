namespace ELVAVEL_OC_Panel_FW.Properties {
    using System;

    /// <summary>
    ///   按鈕圖片的資源類別。
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ELVAVEL_OC_Panel_FW.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static System.Drawing.Bitmap GetBitmap(string name) {
            return ((System.Drawing.Bitmap)(ResourceManager.GetObject(name, resourceCulture)));
        }

        internal static System.Drawing.Bitmap button_d { get { return GetBitmap("button_d"); } }

        internal static System.Drawing.Bitmap button_n { get { return GetBitmap("button_n"); } }

        internal static System.Drawing.Bitmap button_o { get { return GetBitmap("button_o"); } }

        internal static System.Drawing.Bitmap OpenFile_Btn { get { return GetBitmap("OpenFile_Btn"); } }

        internal static System.Drawing.Bitmap small_n { get { return GetBitmap("small_n"); } }

        internal static System.Drawing.Bitmap small_o { get { return GetBitmap("small_o"); } }

        internal static System.Drawing.Bitmap x_n { get { return GetBitmap("x_n"); } }

        internal static System.Drawing.Bitmap x_o { get { return GetBitmap("x_o"); } }
    }
}
