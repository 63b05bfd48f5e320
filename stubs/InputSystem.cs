// Stand-in for Unity's Input System, which no registry serves: the keyboard's E key. Press() is the
// host's key press; Engine.Step ends it after one frame.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl eKey { get; } = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        /// True for the one frame after a press.
        public bool wasPressedThisFrame { get; internal set; }
        public void Press() => wasPressedThisFrame = true;
    }
}
