/*
 * Lazily creates one persistent component of T for each type argument on the first read of
 * Singleton, and caches the component's GameObject lookup.
 */
using UnityEngine;

/// <summary>
/// Created on first use on a GameObject named after T, kept across scenes.
/// </summary>
public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T mInstance;
    private GameObject mCachedGameObject;

    public static T Singleton
    {
        get
        {
            // Unity's == treats a destroyed component as null, so a destroyed instance is created
            // again on the next read; an instance of T placed in a scene is not picked up, because
            // only this getter assigns mInstance.
            if (mInstance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(go);
                mInstance = go.AddComponent<T>();
            }
            return mInstance;
        }
    }

    public GameObject cachedGameObject
    {
        get
        {
            if (mCachedGameObject == null)
            {
                mCachedGameObject = gameObject;
            }
            return mCachedGameObject;
        }
    }
}
