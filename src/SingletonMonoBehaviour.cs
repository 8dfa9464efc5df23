/*
 * Generic singleton base. Instance finds an existing T in the scene, or creates a GameObject
 * carrying a new T. Awake destroys the GameObject of any later duplicate. OnDestroy and
 * OnApplicationQuit clear the reference, so the next access searches again.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
                if (instance == null)
                {
                    var obj = new GameObject(string.Format("Singleton [{0}]", typeof(T).Name));
                    instance = obj.AddComponent<T>();
                }
            }

            return instance;
        }
    }
    protected virtual void Awake()
    {
        if (instance != null)
        {
            if (instance != this)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            instance = this as T;
        }
    }

    protected virtual void OnDestroy()
    {
        instance = null;
    }

    protected virtual void OnApplicationQuit()
    {
        instance = null;
    }
}
