/*
 * Injects an Esc key press into the system input stream through keybd_event.
 */
namespace VersaAIPlusBackground.Utils
{
    public static class KeyboardSimulator
    {
        /// <summary>
        /// Presses and releases Esc.
        /// </summary>
        public static void SimulateEsc()
        {
            NativeMethods.keybd_event(NativeMethods.VK_ESCAPE, 0, 0, 0);
            // The key-up is needed so Esc is not left held down.
            NativeMethods.keybd_event(NativeMethods.VK_ESCAPE, 0, NativeMethods.KEYEVENTF_KEYUP, 0);
        }
    }
}
