/*
 * Spawns pooled objects and passes the last stored unrest change to a PCUnrestViewModel on the
 * instance, if it has one.
 */
using PC.ViewModels;
using UnityEngine;

public class PCUIAnimationUnrestChangeObjectSpawner : PCUIAnimationObjectSpawnerWithPooling
{
    private int UnrestValueChange;

    public override GameObject InstantiateGameObject(GameObject prefab)
    {
        GameObject prefalInstance = base.InstantiateGameObject(prefab);

        var unrestText = prefalInstance.GetComponent<PCUnrestViewModel>();
        if (unrestText)
        {
            unrestText.Set(UnrestValueChange);
        }
        return prefalInstance;
    }
    
    public void SetUnrestValueChangeAndInstantiateGameObject(int value)
    {
        // The value is stored before spawning because InstantiateGameObject reads the field, not a
        // parameter. ExecuteInstantiateGameObject reuses the last stored value.
        UnrestValueChange = value;
        InstantiateGameObject(GameObjectToInstantiateAndAnimate);
    }
}
