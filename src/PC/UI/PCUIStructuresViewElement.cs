/*
 * A SerializedMonoBehaviour subclass that declares no members of its own.
 */
using Sirenix.OdinInspector;

namespace PC.UI
{
    public class PCUIStructuresViewElement : SerializedMonoBehaviour
    {
    }
}
