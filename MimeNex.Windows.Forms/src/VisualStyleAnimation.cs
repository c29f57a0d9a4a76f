/*
 * Wraps BufferedAnimation with typed states. States are passed to it as ints and converted back to
 * T for the drawing callback. Its durations come from GetTransitionDuration, which asks the theme
 * for the renderer's part after applying any duration reference.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace MimeNex.Windows.Forms
{
    /// <summary>
    /// Animates the transitions between the visual style states of a control, using the transition durations
    /// defined by the current theme. SetDurationReference lets a transition use the duration of another transition.
    /// Frames are drawn by the callback passed to the constructor.
    /// </summary>
    /// <typeparam name="T">The enumeration type of the visual style states.</typeparam>
    public class VisualStyleAnimation<T> : IDisposable where T : struct, IConvertible
    {
        private BufferedAnimation bufferedAnimation;
        private VisualStyleRenderer renderer;
        private Dictionary<ulong, DurationReference> durationReferences;

        public VisualStyleAnimation(Control control, VisualStyleRenderer renderer, T initState, Action<Graphics, T> drawControl)
        {
            if (renderer == null)
                throw new ArgumentNullException("renderer");
            // Only renderer is checked for null; the lambda converts the int state back to T with
            // Enum.ToObject.
            this.bufferedAnimation = new BufferedAnimation(control, initState.ToInt32(null), (graphics, state) => drawControl(graphics, (T)Enum.ToObject(typeof(T), state)), GetTransitionDuration);
            this.renderer = renderer;
            this.durationReferences = new Dictionary<ulong, DurationReference>();
        }

        public void Dispose()
        {
            bufferedAnimation.Dispose();
        }

        public int GetDuration(T oldState, T newState)
        {
            return GetTransitionDuration(oldState.ToInt32(null), newState.ToInt32(null));
        }

        public void SetDurationReference(T oldState, T newState, T referencedOldState, T referencedNewState)
        {
            // The old state fills the high 32 bits of the key and the new state the low 32; the
            // uint cast stops a negative new state from overwriting the high half. Example: states
            // 1 and 3 give 0x0000000100000003. Setting the same pair again replaces its reference.
            var key = ((ulong)oldState.ToInt32(null) << 32) | (uint)newState.ToInt32(null);
            durationReferences[key] = new DurationReference
            {
                OldState = referencedOldState.ToInt32(null),
                NewState = referencedNewState.ToInt32(null)
            };
        }

        private int GetTransitionDuration(int oldState, int newState)
        {
            DurationReference reference;
            // A reference is followed only once: if the referenced pair has its own reference,
            // that one is not applied.
            if(durationReferences.TryGetValue(((ulong)oldState << 32) | (uint)newState, out reference))
            {
                oldState = reference.OldState;
                newState = reference.NewState;
            }
            uint duration;
            // Any nonzero result from the theme call yields a duration of 0.
            if (NativeMethods.GetThemeTransitionDuration(renderer.Handle, renderer.Part, oldState, newState, NativeMethods.TMT_TRANSITIONDURATIONS, out duration) != 0)
                return 0;
            return (int)duration;
        }

        public void DrawFrame(Graphics graphics, T newState)
        {
            bufferedAnimation.DrawFrame(graphics, newState.ToInt32(null));
        }

        private class DurationReference
        {
            public int OldState;
            public int NewState;
        }
    }
}
