using PC.GameEvents;

namespace PC
{
    /// <summary>
    /// A game event together with one of its choices, as the event window passes them to the
    /// leaders' comments.
    /// </summary>
    public class PCEventWithChoiceAsset
    {
        public PCGameEventInstance EventInstance { get; }
        public PCGameEventChoiceAsset ChoiceAsset { get; }

        public PCEventWithChoiceAsset(PCGameEventInstance eventInstance, PCGameEventChoiceAsset choiceAsset)
        {
            EventInstance = eventInstance;
            ChoiceAsset = choiceAsset;
        }
    }
}
