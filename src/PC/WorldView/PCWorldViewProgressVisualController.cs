using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A part of a building that shows the progress of its production (a filling tank, a
    /// growing field): the parts up to the percent are shown.
    /// </summary>
    public class PCWorldViewProgressVisualController : MonoBehaviour
    {
        public GameObject[] Steps = new GameObject[0];

        public float Percent { get; private set; }

        public void SetPercent(float percent)
        {
            Percent = Mathf.Clamp(percent, 0f, 100f);
            for (int i = 0; i < Steps.Length; i++)
            {
                if (Steps[i])
                {
                    Steps[i].SetActive((i + 1) * 100f / Steps.Length <= Percent);
                }
            }
        }
    }
}
