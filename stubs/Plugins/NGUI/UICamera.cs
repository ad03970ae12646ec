// Stand-in for NGUI's UICamera (not NGUI): the touch being handled and THE SCREEN COMMANDS. A player taps; here the
// player types. When a UICamera awakes it registers in PlayerLoop.commands:
//   ui                  every active window with its active widgets, a line each, as paths from the UI root
//   click <path>        a tap: OnClick to the object at the path (a path from '/' names a scene object)
//   press <path>        press and release: OnPress(true), then OnPress(false)
//   type <path> <text>  sets the value of the UIInput at the path, as typing would
// The UI root is the parent of the object carrying the UICamera; the windows are its other active children. Paths
// are object names from the UI root down, separated by '/', e.g. MailBoxUI/UI/mail_list/0/title.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        // the object the touch went down on
        public GameObject pressed;
        // the object under the touch
        public GameObject current;
        // how far the touch moved since it went down, in pixels
        public Vector2 totalDelta;
    }

    // the camera and the touch of the event being handled (null between events)
    public static UICamera current;
    public static MouseOrTouch currentTouch;
    // where in the world the last touch went down
    public static Vector3 lastWorldPosition;

    static readonly List<UICamera> s_cameras = new List<UICamera>();

    void Awake()
    {
        s_cameras.Add(this);
        PlayerLoop.commands["ui"] = ListUI;
        PlayerLoop.commands["click"] = Click;
        PlayerLoop.commands["press"] = Press;
        PlayerLoop.commands["type"] = TypeInto;
    }

    void OnDestroy() { s_cameras.Remove(this); }

    // the object holding this camera's object and the windows
    Transform uiRoot { get { return transform.parent != null ? transform.parent : transform; } }

    static List<UICamera> LiveCameras()
    {
        List<UICamera> live = new List<UICamera>();
        foreach (UICamera cam in s_cameras)
            if (cam != null && cam.gameObject.activeInHierarchy) live.Add(cam);
        return live;
    }

    // ---- ui ----

    static string ListUI(string rest)
    {
        List<UICamera> cameras = LiveCameras();
        if (cameras.Count == 0) return "ui: no UI camera";
        StringBuilder sb = new StringBuilder();
        List<Transform> roots = new List<Transform>();
        foreach (UICamera cam in cameras)
        {
            Transform root = cam.uiRoot;
            if (roots.Contains(root)) continue;
            roots.Add(root);
            for (int i = 0; i < root.childCount; ++i)
            {
                Transform window = root.GetChild(i);
                if (!window.gameObject.activeInHierarchy || window.GetComponent<UICamera>() != null) continue;
                AppendLine(sb, string.Empty, window.name, Facts(window.gameObject));
                ListWidgets(sb, window, window.name);
            }
        }
        return sb.Length == 0 ? "ui: no window open" : sb.ToString().TrimEnd('\n');
    }

    static void ListWidgets(StringBuilder sb, Transform parent, string path)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeInHierarchy) continue;
            string childPath = path + "/" + child.name;
            string facts = Facts(child.gameObject);
            if (facts.Length > 0) AppendLine(sb, "  ", childPath, facts);
            ListWidgets(sb, child, childPath);
        }
    }

    static void AppendLine(StringBuilder sb, string indent, string path, string facts)
    {
        sb.Append(indent).Append(path);
        if (facts.Length > 0) sb.Append(' ').Append(facts);
        sb.Append('\n');
    }

    // what a player sees of the object: label text, input value, button state, slider value, clickable
    static string Facts(GameObject go)
    {
        List<string> facts = new List<string>();
        UILabel label = go.GetComponent<UILabel>();
        if (label != null && label.enabled) facts.Add(Quote(label.text));
        UIInput input = go.GetComponent<UIInput>();
        if (input != null) facts.Add("input " + Quote(input.value));
        UIButton button = go.GetComponent<UIButton>();
        if (button != null) facts.Add(IsDisabled(go) ? "button disabled" : "button enabled");
        UIProgressBar bar = go.GetComponent<UIProgressBar>();
        if (bar != null) facts.Add((bar is UISlider ? "slider " : "progress ") + bar.value.ToString("0.##", CultureInfo.InvariantCulture));
        if (button == null && (go.GetComponent<UIEventListener>() != null || go.GetComponent<UIForwardEvents>() != null)) facts.Add("clickable");
        return string.Join(", ", facts);
    }

    static string Quote(string text) { return "\"" + text.Replace("\r", "").Replace("\n", "\\n") + "\""; }

    // a disabled button, or a switched-off collider, takes no touch
    static bool IsDisabled(GameObject go)
    {
        UIButton button = go.GetComponent<UIButton>();
        if (button != null && (!button.enabled || !button.isEnabled)) return true;
        Collider collider = go.GetComponent<Collider>();
        return collider != null && !collider.enabled;
    }

    // ---- click, press, type ----

    static string Click(string rest)
    {
        string error;
        UICamera cam;
        GameObject go = Find(rest, out cam, out error);
        if (go == null) return "click: " + error;
        if (IsDisabled(go)) return "click: " + rest.Trim() + " is disabled";
        Touch(cam, go, () => go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver));
        return string.Empty;
    }

    static string Press(string rest)
    {
        string error;
        UICamera cam;
        GameObject go = Find(rest, out cam, out error);
        if (go == null) return "press: " + error;
        if (IsDisabled(go)) return "press: " + rest.Trim() + " is disabled";
        Touch(cam, go, () =>
        {
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        });
        return string.Empty;
    }

    static string TypeInto(string rest)
    {
        rest = rest.Trim();
        int space = rest.IndexOf(' ');
        string path = space < 0 ? rest : rest.Substring(0, space);
        string text = space < 0 ? string.Empty : rest.Substring(space + 1);
        string error;
        UICamera cam;
        GameObject go = Find(path, out cam, out error);
        if (go == null) return "type: " + error;
        UIInput input = go.GetComponent<UIInput>();
        if (input == null) return "type: no input at " + path;
        input.value = text;
        return string.Empty;
    }

    // the touch on go, as the event is handled; lastWorldPosition is go's center
    static void Touch(UICamera cam, GameObject go, Action handle)
    {
        UICamera previousCamera = current;
        MouseOrTouch previousTouch = currentTouch;
        current = cam;
        currentTouch = new MouseOrTouch { pressed = go, current = go, totalDelta = Vector2.zero };
        UIWidget widget = go.GetComponent<UIWidget>();
        if (widget != null)
        {
            Vector3[] corners = widget.worldCorners;
            lastWorldPosition = (corners[0] + corners[2]) * 0.5f;
        }
        else
        {
            lastWorldPosition = go.transform.position;
        }
        try
        {
            handle();
        }
        finally
        {
            current = previousCamera;
            currentTouch = previousTouch;
        }
    }

    // the active object at the path under a UI root; a path that starts with '/' is an object of the scene (a tap
    // on the 3D world, e.g. /zhucheng_logic/fuben)
    static GameObject Find(string path, out UICamera camera, out string error)
    {
        camera = null;
        path = path.Trim();
        error = null;
        List<UICamera> cameras = LiveCameras();
        if (cameras.Count == 0) { error = "no UI camera"; return null; }
        if (path.StartsWith("/") && path.Length > 1)
        {
            camera = cameras[0];
            GameObject scene = GameObject.Find(path);
            if (scene == null) error = "no active object at " + path;
            return scene;
        }
        path = path.Trim('/');
        if (path.Length == 0) { error = "no path given"; return null; }
        foreach (UICamera cam in cameras)
        {
            Transform t = cam.uiRoot.Find(path);
            if (t == null) continue;
            if (!t.gameObject.activeInHierarchy) { error = path + " is not active"; continue; }
            camera = cam;
            return t.gameObject;
        }
        if (error == null) error = "no object at " + path;
        return null;
    }
}
