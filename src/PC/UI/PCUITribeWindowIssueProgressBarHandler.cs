/*
 * Rotates a progress bar image about the z axis to a given angle and resets that rotation when the
 * component is disabled.
 */
using PC.Citizens;
using PC.ViewModels;
using UnityEngine;
using UnityEngine.UI;

namespace PC.UI
{
    [RequireComponent(typeof(Image))]
    public class PCUITribeWindowIssueProgressBarHandler : MonoBehaviour
    {
        [SerializeField] private Image ProgressBar;

        /// <summary>
        /// Resets the rotation before rotating, so the value is an absolute angle rather than an
        /// added one: setting 90 twice leaves the bar at 90 degrees, not 180. The world position is
        /// kept.
        /// </summary>
        public float ProgressBarRotation
        {
            set
            {
                ProgressBar.transform.SetPositionAndRotation(ProgressBar.transform.position, Quaternion.identity);
                ProgressBar.transform.Rotate(new Vector3(0, 0, value));
            }
        }


        private void OnDisable()
        {
            ProgressBar.transform.rotation = Quaternion.identity;
        }
    }
}
