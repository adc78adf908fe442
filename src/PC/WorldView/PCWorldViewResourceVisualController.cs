using UnityEngine;

namespace PC.WorldView
{
    /// <summary>
    /// A part of a deposit that shows what is left of it: the parts up to the percent left are shown.
    /// </summary>
    public class PCWorldViewResourceVisualController : MonoBehaviour
    {
        public GameObject[] Steps = new GameObject[0];

        public int Percent { get; private set; } = 100;

        public void SetPercent(int percent)
        {
            Percent = Mathf.Clamp(percent, 0, 100);
            for (int i = 0; i < Steps.Length; i++)
            {
                if (Steps[i])
                {
                    Steps[i].SetActive(i * 100 / Steps.Length < Percent);
                }
            }
        }
    }
}
