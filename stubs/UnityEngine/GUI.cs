// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI (a button reports a press when the host names its label). Not the real engine.
namespace UnityEngine
{
    public static class GUILayout
    {
        // True when the host pressed the button with this label for this frame's OnGUI pass.
        public static bool Button(string text)
        {
            return text != null && text == EngineHost.PressedGuiButton;
        }

        public static void BeginVertical() { }
        public static void EndVertical() { }
    }
}
