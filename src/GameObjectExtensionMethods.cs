using UnityEngine;

/// <summary>
/// Null-safe and shorthand operations on game objects.
/// </summary>
public static class GameObjectExtensionMethods
{
    /// <summary>
    /// Sets the active state only when the object exists and its state differs, so that no
    /// needless OnEnable/OnDisable runs.
    /// </summary>
    public static void TrySetActive(this GameObject gameObject, bool active)
    {
        if (gameObject && gameObject.activeSelf != active)
        {
            gameObject.SetActive(active);
        }
    }

    /// <summary>
    /// Moves the object under <paramref name="parent"/> (to the root for null), keeping its world
    /// position.
    /// </summary>
    public static void SetParent(this GameObject gameObject, Transform parent)
    {
        gameObject.transform.SetParent(parent);
    }

    /// <summary>
    /// Places a newly instantiated UI element under <paramref name="parent"/>, keeping its local
    /// layout values and giving it unit scale.
    /// </summary>
    public static void SetupUI(this GameObject gameObject, Transform parent)
    {
        gameObject.transform.SetParent(parent, false);
        gameObject.transform.localScale = Vector3.one;
    }

    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component ? component : gameObject.AddComponent<T>();
    }
}
