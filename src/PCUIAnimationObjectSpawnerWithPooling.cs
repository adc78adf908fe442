/*
 * Spawns like the base spawner, but first reuses objects handed back through ReturnObjectToPool.
 * It keeps at most MaxUnusedObjectsCount idle objects and destroys any returned beyond that.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PCUIAnimationObjectSpawnerWithPooling : PCUIAnimationObjectSpawner
{
    protected List<GameObject> UnusedObjectsList = new List<GameObject>();
    private int MaxUnusedObjectsCount = 8;

    public override GameObject InstantiateGameObject(GameObject prefab)
    {
        if(UnusedObjectsList.IsNullOrEmpty())
        {
            var instantiatedObject = Instantiate(prefab, transform);
            instantiatedObject.SetActive(true);
            return instantiatedObject;
        }
        else
        {
            // Returned objects are appended, so the one returned earliest is reused first.
            GameObject objectToReuse = UnusedObjectsList.First();
            UnusedObjectsList.Remove(objectToReuse);
            objectToReuse.SetActive(true);
            return objectToReuse;
        }
    }

    public void ReturnObjectToPool(GameObject unusedObject)
    {
        // Example: when 8 idle objects are already stored, a ninth returned object is destroyed
        // instead of kept.
        if (UnusedObjectsList.Count >= MaxUnusedObjectsCount)
        {
            Destroy(unusedObject);
        }
        else
        {
            UnusedObjectsList.Add(unusedObject);
        }
    }
}
