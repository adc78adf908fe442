using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// Objects of a structure shown only while it is specially shown (picked from a list, in a
    /// tutorial step).
    /// </summary>
    public class PCWorldViewSpecialVisibilityController : MonoBehaviour
    {
        public GameObject[] Objects = new GameObject[0];

        public bool IsActive { get; private set; }

        public void Activate() => SetActive(true);

        public void Deactivate() => SetActive(false);

        private void SetActive(bool active)
        {
            IsActive = active;
            foreach (var item in Objects)
            {
                if (item)
                {
                    item.SetActive(active);
                }
            }
        }
    }
}
