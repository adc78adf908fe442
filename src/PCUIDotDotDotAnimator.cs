/*
 * Cycles a label from zero up to DotsMaxCount dots while SaveAnimationObject is active. It steps
 * on unscaled time, so it keeps running when the time scale is zero.
 */
using TMPro;
using UnityEngine;

public class PCUIDotDotDotAnimator : MonoBehaviour
{
    [SerializeField] private GameObject SaveAnimationObject;
    [SerializeField] private TextMeshProUGUI Label;
    [SerializeField] private int DotsMaxCount = 3;
    [Range(0.1f, 2f)]
    [SerializeField] private float Speed = 0.2f;
    
    private int TimeUnscaled;
    private int DotsCount = 0;

    private void Update()
    {
        // Time is counted in tenths of a second. With Speed 0.5, (int)(0.5*10) is 5, so a step
        // happens on each tenth divisible by 5, which is twice a second. TimeUnscaled stops a
        // second step within the same tenth.
        int time = (int)(Time.unscaledTime * 10);

        if(!SaveAnimationObject.gameObject.activeSelf || time == TimeUnscaled || time % (int)(Speed * 10) != 0) return;

        TimeUnscaled = time;
        var dots = "";
        
        // With DotsMaxCount 3 the label shows ".", "..", "...", then "" and repeats.
        if (DotsCount < DotsMaxCount)
        {
            DotsCount++;
        }
        else
        {
            DotsCount = 0;
        }

        for (int i = 0; i < DotsCount; i++)
        {
            dots += ".";
        }

        Label.text = dots;
    }
}
