/*
 * Instantiates a prefab as a child of this object and activates it. Subclasses override
 * InstantiateGameObject to reuse or configure the instance.
 */
using UnityEngine;

public class PCUIAnimationObjectSpawner : MonoBehaviour
{
    [SerializeField]
    protected GameObject GameObjectToInstantiateAndAnimate;

    public virtual GameObject InstantiateGameObject(GameObject prefab)
    {
        GameObject spawnedObject = Instantiate(prefab, transform);
        // The instance is activated explicitly, so an inactive prefab still spawns active.
        spawnedObject.gameObject.SetActive(true);
        return spawnedObject;
    }
    
    public void ExecuteInstantiateGameObject()
    {
        InstantiateGameObject(GameObjectToInstantiateAndAnimate);
    }
}
