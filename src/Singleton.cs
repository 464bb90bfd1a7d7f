/*
 * Generic base that keeps one persistent instance per type T. The first Awake records the instance
 * and keeps its GameObject across scene loads, and any later Awake destroys its own GameObject.
 * Shared returns the recorded instance and stays null until an Awake has run.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static readonly object lockObject = new object();
    private static T instance;

    protected virtual void Awake()
    {
        lock(lockObject) {
            if (null == instance)
            {
                instance = FindObjectOfType(typeof(T)) as T;
                DontDestroyOnLoad(gameObject);
                instance.name = "(singleton) " + typeof(T);
            }
            else
            {
                Destroy(gameObject);
                gameObject.name = "Destroyed";
            }
        }
    }

    public static T Shared
    {
        get { return instance; }
    }
}
