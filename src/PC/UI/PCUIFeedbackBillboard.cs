/*
 * Billboard for short-lived feedback. When its data sets an auto-destroy time, it fades out and
 * slides its pivot over that time, then hides and releases itself; otherwise it behaves like the
 * base billboard.
 */
using PC.WorldView;
using UnityEngine;

namespace PC.UI
{
    public class PCUIFeedbackBillboard : PCUIBillboard
    {
        public PCFeedbackBillboardData FeedbackBillboardData => BillboardData as PCFeedbackBillboardData;

        public override void Setup(PCBillboardData feedbackBillboardData)
        {
            // This is a reference comparison, so passing the same data object again skips
            // base.Setup entirely.
            if (FeedbackBillboardData == feedbackBillboardData)
            {
                // Same value as before, do nothing;
                return;
            }

            base.Setup(feedbackBillboardData);
        }

        protected override void OnLateUpdate()
        {
            base.OnLateUpdate();

            if (FeedbackBillboardData != null && FeedbackBillboardData.AutoDestroyAfterTime > 0)
            {
                // The elapsed fraction is clamped to 0–1. For example, a counter of 1.5 against a
                // limit of 3 gives 0.5, so alpha is 0.5 and the pivot's y is −0.5.
                var change = Mathf.Clamp(FeedbackBillboardData.AutoDestroyTimeCounter / FeedbackBillboardData.AutoDestroyAfterTime, 0, 1);
                MyCanvasGroup.alpha = 1 - change;
                (transform as RectTransform).pivot = new Vector2(0.5f, 0.5f - (change * 2));

                // Once the counter reaches the limit, the billboard is hidden and released.
                if (change >= 1)
                {
                    HideAndRelease();
                }
            }
        }

        public override bool Refresh(bool force = false)
        {
            if (base.Refresh(force))
            {
                return true;
            }

            return false;
        }
    }
}
