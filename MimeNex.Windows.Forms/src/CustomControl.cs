using System.Windows.Forms;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Base class of the library's own composite controls.
    /// </summary>
    public class CustomControl : Control
    {
    }
}
