/*
 * Shows the latest selection-status text in a label that fades out. Requests arriving through
 * PCScreenInfo.NewMessageRequested only store the collection and set a flag. LateUpdate then
 * redraws at most once per frame, so several requests in one frame end up showing only the last.
 * OnDestroy removes the handler.
 */
using PC.TerrainGrid;
using TMPro;
using UnityEngine;
using VM;

namespace PC.UI;

public class PCUIScreenInfo : MonoBehaviour
{
    [SerializeField] private float DisplayTime = 1f;
    [SerializeField] private CanvasGroup CanvasGroup;
    [SerializeField] private TextMeshProUGUI InfoLabel;

    private bool NeedRefresh;

    private PCTerrainGridSelectionStatusCollection StatusCollection;

    private void Awake()
    {
        InfoLabel.SetText("");
        PCScreenInfo.NewMessageRequested += RequestRefresh;
    }

    private void RequestRefresh(PCTerrainGridSelectionStatusCollection statusCollection)
    {
        StatusCollection = statusCollection;
        NeedRefresh = true;
    }

    private void RefreshMessage()
    {
        // The flag is cleared even when the collection is null, which leaves the old text in
        // place.
        if (!NeedRefresh) return;
        NeedRefresh = false;

        var message = "";

        if (StatusCollection != null)
        {
            message = StatusCollection.StatusListAsOneString();
            InfoLabel.SetText(message);
            
            // Stops the earlier fade on the same object so it does not compete with the new one.
            LeanTween.cancel(CanvasGroup.gameObject);
            CanvasGroup.alpha = string.IsNullOrEmpty(message) ? 0 : 1;
            // Fades from fully visible to hidden over DisplayTime seconds. Unscaled time keeps the
            // fade running even while timeScale is 0.
            LeanTween.alphaCanvas(CanvasGroup, 0f, DisplayTime)
                .setIgnoreTimeScale(true);
        }
    }

    private void LateUpdate()
    {
        RefreshMessage();
    }

    private void OnDestroy()
    {
        PCScreenInfo.NewMessageRequested -= RequestRefresh;
    }
}
