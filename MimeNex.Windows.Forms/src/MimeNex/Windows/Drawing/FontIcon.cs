namespace MimeNex.Windows.Drawing
{
    /// <summary>
    /// The icons that <see cref="FontIconRenderer"/> draws.
    /// </summary>
    public enum FontIcon
    {
        /// <summary>
        /// No icon; nothing is drawn.
        /// </summary>
        None = 0,

        /// <summary>
        /// A check mark.
        /// </summary>
        Check,

        /// <summary>
        /// A cross.
        /// </summary>
        Times,

        /// <summary>
        /// An exclamation mark in a triangle.
        /// </summary>
        ExclamationTriangle,

        /// <summary>
        /// An "i" in a circle.
        /// </summary>
        InfoCircle,

        /// <summary>
        /// A cross in a circle.
        /// </summary>
        TimesCircle
    }
}
