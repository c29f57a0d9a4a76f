using System.Collections.Generic;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// The third-party parts of this library, shown in the about dialog.
    /// </summary>
    public class ThirdParty : MimeNex.ThirdParty
    {
        /// <summary>
        /// Gets the licence texts of the third-party parts.
        /// </summary>
        /// <returns>An empty list: the library contains no third-party code; its icons are drawn by its own code.</returns>
        public override List<string> GetInfos()
        {
            return new List<string>();
        }
    }
}
