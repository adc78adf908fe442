namespace PC.Citizens.Needs
{
    /// <summary>
    /// An activity a citizen is doing now: it runs for the activity's ticks, then fulfills its need.
    /// </summary>
    public class PCCitizenNeedActivityExecutionData
    {
        /// <summary>
        /// The time an activity runs and the time it has left, in ticks.
        /// </summary>
        public class FinalizationEvent
        {
            public float FullTime;
            public float TimeLeft;
        }

        public PCCitizenActivityInstance ActivityInstance { get; }
        public PCCitizenFulfillmentInstance GetFulfillmentInstance { get; }
        public FinalizationEvent GetActivityFinalizationEvent { get; }

        public bool IsFinished => GetActivityFinalizationEvent.TimeLeft <= 0f;

        public PCCitizenNeedActivityExecutionData(PCCitizenActivityInstance activityInstance, PCCitizenFulfillmentInstance fulfillmentInstance)
        {
            ActivityInstance = activityInstance;
            GetFulfillmentInstance = fulfillmentInstance;
            float duration = activityInstance.Asset.Data.DurationTicks;
            GetActivityFinalizationEvent = new FinalizationEvent { FullTime = duration, TimeLeft = duration };
        }

        public void Tick() => GetActivityFinalizationEvent.TimeLeft--;
    }
}
