using UnityEngine;

namespace PC.WorldView.Birds
{
    /// <summary>
    /// The birds flying over the island; the video settings switch them on and off, and with
    /// them the objects under the spawner.
    /// </summary>
    public class PCBirdSpawner : MonoBehaviour
    {
        public bool BirdsEnabled { get; private set; } = true;

        public void VideoSettingBirdsChanged(bool enabled)
        {
            BirdsEnabled = enabled;
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(BirdsEnabled);
            }
        }
    }
}
