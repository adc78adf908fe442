using UnityEngine;

namespace VM
{
    /// <summary>
    /// The panel of one tooltip: a child of its <see cref="VMFixedTooltip"/> that holds the content
    /// and is active while the tooltip is shown with something to show.
    /// </summary>
    public class VMFixedTooltipView : MonoBehaviour
    {
        public bool IsOpen => gameObject.activeSelf;

        public void Open()
        {
            if (!IsOpen)
            {
                transform.SetAsLastSibling();
                gameObject.SetActive(true);
            }
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}
