/*
 * Declares an empty ManagedBehaviour subclass with no members of its own.
 */
namespace BeastFight
{
    public class BeastAnimatedPortrait : ManagedBehaviour
    {
        
    }
}
