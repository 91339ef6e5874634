// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI (a button reports a press when the host names its label). Not the real engine.
namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        // True when the host pressed the button with this label for this frame's OnGUI pass.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            return text != null && text == EngineHost.PressedGuiButton;
        }

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Space(float pixels) { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
    }

    public static class GUI
    {
        public static bool enabled = true;
        public static Color color = Color.white;
        public static int depth;

        public static bool Button(Rect position, string text) { return GUILayout.Button(text); }
        public static void Label(Rect position, string text) { }
        public static void Box(Rect position, string text) { }
    }
}
