using UnityEngine;

/// <summary>
/// The one component of type T: found in the scene, or made on a new GameObject.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (!_instance)
            {
                _instance = FindObjectOfType<T>();
                if (!_instance)
                {
                    _instance = new GameObject("(singleton) " + typeof(T)).AddComponent<T>();
                }
            }
            return _instance;
        }
    }
}
