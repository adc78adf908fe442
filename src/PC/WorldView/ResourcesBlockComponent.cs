namespace PC.WorldView
{
    /// <summary>
    /// A deposit the map places: its structure gets a deposit of the block's kind.
    /// </summary>
    public class ResourcesBlockComponent : StructureBlockComponent
    {
        public PCResourceDepositAsset DepositAsset;

        public override void PrepareForGame()
        {
            base.PrepareForGame();
            var manager = Building ? Building.Manager : null;
            if (RelatedStructure && DepositAsset && manager && manager.DepositManager)
            {
                manager.DepositManager.CreateDeposit(DepositAsset, RelatedStructure);
            }
        }
    }
}
