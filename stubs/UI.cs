// Stand-in for Unity UI, TextMeshPro, UnityEvents, the event system and scene loading. UI objects
// are screen rectangles: a RectTransform's anchoredPosition is the centre, its sizeDelta the size.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine.Rendering
{
    // Unit.cs names this namespace; a namespace exists only with a type in it.
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    // A screen-space canvas keeps its UI on the screen; UI on a world-space canvas (a health bar)
    // sits in the world and doesn't catch the pointer.
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    // Persistent calls are kept as the editor keeps them (target and method), so a copied prefab
    // calls the copied target.
    [Serializable]
    public class UnityEvent
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void AddPersistentListener(UnityAction call) => m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });

        public void Invoke()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToList())
            {
                call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(call.target, null);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        [SerializeField] float m_FillAmount = 1;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Loading completes at the end of the frame: every object that DontDestroyOnLoad doesn't
        // keep is destroyed. The menu scene isn't part of this project, so nothing is built.
        public static void LoadScene(string sceneName) => EngineHost.sceneToLoad = sceneName;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    // Finds the UI under the pointer, topmost first (later in hierarchy order is on top), and
    // turns a left press and release on the same element into its Button's click.
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        UI.Button pressed;

        internal override void OnEnable() => current = this;

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            List<Transform> order = EngineHost.SceneObjects().Where(g => g.transform.parent is null).SelectMany(g => g.transform.Tree()).ToList();
            for (int i = order.Count - 1; i >= 0; i--)
            {
                GameObject g = order[i].gameObject;
                UI.Graphic graphic = g.GetComponent<UI.Graphic>();
                if (graphic == null || !graphic.raycastTarget || !graphic.isActiveAndEnabled || !(g.transform is RectTransform rt)) continue;
                if (g.GetComponentInParent<Canvas>() is Canvas canvas && canvas.renderMode == RenderMode.WorldSpace) continue;
                Rect r = rt.rect;
                if (new Rect(rt.anchoredPosition.x + r.x, rt.anchoredPosition.y + r.y, r.width, r.height).Contains(eventData.position))
                {
                    raycastResults.Add(new RaycastResult { gameObject = g });
                }
            }
        }

        public bool IsPointerOverGameObject() => Top() != null;

        GameObject Top()
        {
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = Input.mousePosition }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Mouse0)) pressed = Top()?.GetComponentInParent<UI.Button>();
            if (Input.GetKeyUp(KeyCode.Mouse0))
            {
                UI.Button released = Top()?.GetComponentInParent<UI.Button>();
                if (pressed != null && released == pressed && pressed.isActiveAndEnabled) pressed.onClick.Invoke();
                pressed = null;
            }
        }
    }
}
