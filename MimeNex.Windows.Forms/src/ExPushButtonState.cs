namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// The visual states of an <see cref="ExButton"/>. The values match
    /// <see cref="System.Windows.Forms.VisualStyles.PushButtonState"/>, plus the second phase of the
    /// pulsing default look.
    /// </summary>
    public enum ExPushButtonState
    {
        Normal = 1,
        Hot = 2,
        Pressed = 3,
        Disabled = 4,
        Defaulted = 5,
        DefaultedAnimating = 6
    }
}
