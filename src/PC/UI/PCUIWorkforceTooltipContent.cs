/*
 * Adds no members; it only gives the base tooltip content a type in PC.UI.
 */
using VM;

namespace PC.UI
{ 
    public class PCUIWorkforceTooltipContent : VMDescriptiveTooltipContent
    {
    }
}
