// Stand-in for DoozyUI: notifications made from prefabs, UI elements' show/hide events, UI buttons and the scene loader.
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace DoozyUI
{
    public class UIManager : MonoBehaviour
    {
        // Resources/<path> under the "DoozyUI" canvas, tagged "Notif"; lifetime > 0 hides it after so many unscaled seconds.
        public static UINotification ShowNotification(string path, float lifetime = -1)
        {
            var canvas = GameObject.Find("DoozyUI");
            var go = Instantiate(Resources.Load<GameObject>(path), canvas != null ? canvas.transform : null);
            go.tag = "Notif";
            var note = go.GetComponent<UINotification>() ?? go.AddComponent<UINotification>();
            Engine.Print("[ui] notification " + path.Substring(path.LastIndexOf('/') + 1));
            if (lifetime > 0) note.StartCoroutine(note.HideAfter(lifetime));
            return note;
        }
    }

    public class UINotification : MonoBehaviour
    {
        public UnityEvent onHide = new UnityEvent();

        public void Hide()
        {
            Engine.Print("[ui] notification " + name.Replace("(Clone)", "") + " hidden");
            onHide.Invoke();
            Destroy(gameObject);
        }

        internal IEnumerator HideAfter(float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            Hide();
        }
    }

    public class UIElement : MonoBehaviour
    {
        public UnityEvent OnInAnimationsStart = new UnityEvent();
        public UnityEvent OnOutAnimationsFinish = new UnityEvent();

        public void Show()
        {
            gameObject.SetActive(true);
            OnInAnimationsStart.Invoke();
        }

        public void Hide()
        {
            // OnOutAnimationsFinish fires at once with no animation played, whereas DoozyUI fires
            // it only after the hide animations end.
            OnOutAnimationsFinish.Invoke();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The class is empty here, whereas DoozyUI's button handles clicks and raises its own events.
    /// </summary>
    public class UIButton : MonoBehaviour
    {
    }

    public class SceneLoader : MonoBehaviour
    {
        static SceneLoader theInstance;

        public static SceneLoader Instance
        {
            get
            {
                if (theInstance == null)
                {
                    var go = new GameObject("SceneLoader");
                    DontDestroyOnLoad(go);
                    theInstance = go.AddComponent<SceneLoader>();
                }
                return theInstance;
            }
        }

        public void LoadSceneAsync(string sceneName)
        {
            Engine.Print("[scene] loading " + sceneName);
            Engine.LoadSceneAtEndOfFrame(sceneName);
        }
    }
}
