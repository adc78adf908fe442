/*
 * Deactivates each GameObject from the given index to the list's end, leaving earlier entries
 * untouched.
 */
using System.Collections.Generic;

namespace PC.UI
{
    public class PCUIViewList : PCUIView
    {
        public void ClearList(int index, List<UnityEngine.GameObject> list)
        {
            while (index < list.Count)
            {
                list[index].gameObject.SetActive(false);
                index++;
            }
        }
    }
}
