/*
 * Animates a TextMeshPro label counting from its current integer to a new target whenever
 * TextValueToSet is assigned, over the base class's AnimationTime.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

public class PCUIDOTweenValueTextAnimator : PCUIDOTweenCustomBase
{
    private int _CurrentTextValue;
    private int _TextValueToSet;
    
    [SerializeField]
    private TextMeshProUGUI TextMeshProComponent;
    
    public int TextValueToSet
    {
        get => _TextValueToSet;
        set
        {
            _TextValueToSet = value;
            Animate();
        }
    }
    
    private void Animate()
    {
        // The getter reads _CurrentTextValue, which each step updates. A target assigned
        // mid-animation therefore continues from the value last shown; for example, 0 to 100 shows
        // the integers in between.
        Tweener tweener = DOTween.To(() => _CurrentTextValue, x => 
        { 
            _CurrentTextValue = x; 
            TextMeshProComponent.text = _CurrentTextValue.ToString(); 
        }, _TextValueToSet, AnimationTime);
        
        StartAnimation(tweener);        
    }
}
