// A small working replacement of the Keystone mod (a settings-page library that cannot be had here): its own
// behaviour, which opens and closes the pages with the modifier key and K and draws them at the screen's right in a
// view the mouse wheel scrolls, and the helpers it hands out.
using UnityEngine;

namespace Keystone
{
    [KSPAddon(KSPAddon.Startup.Instantly, true)]
    public sealed class Window : MonoBehaviour
    {
        bool open;
        Vector2 scroll;

        void Awake() => DontDestroyOnLoad(gameObject);

        void Update()
        {
            if (GameSettings.MODIFIER_KEY.GetKey() && Input.GetKeyDown(KeyCode.K)) open = !open;
        }

        void OnGUI()
        {
            if (!open) return;
            GUILayout.BeginArea(new Rect(Screen.width - 440, 10, 430, Screen.height - 20));
            scroll = GUILayout.BeginScrollView(scroll);
            foreach (var page in Kit.Pages) page.Draw();
            GUILayout.EndScrollView();
            GUILayout.EndArea();
        }
    }

    public static class Host
    {
        // A label style that reads rich text.
        public static GUIStyle Rich { get; } = new GUIStyle(GUI.skin.label) { richText = true, wordWrap = true };
    }

    public static class Names
    {
        public static bool Is(Camera camera, string name) => camera != null && camera.name == name;
    }
}
