namespace PC.Citizens
{
    /// <summary>
    /// A comment of a tribe's leader waiting to be shown or shown now.
    /// </summary>
    public class PCCitizenLeadersCommentSnippet
    {
        public PCCitizenTribe Tribe { get; }
        public PCCitizenLeadersCommentsManager.Comment SourceComment { get; }
        public string Text => SourceComment.TextKey.GetTranslationFromId();

        public PCCitizenLeadersCommentSnippet(PCCitizenTribe tribe, PCCitizenLeadersCommentsManager.Comment sourceComment)
        {
            Tribe = tribe;
            SourceComment = sourceComment;
        }
    }
}
