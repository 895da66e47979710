/*
 * Lists the selectable RP classes and the kinds of evolution-tree nodes.
 */
namespace PelroNix
{
    public enum RPClassType { None, Warrior, Knight, Thief, Hunter, Sorcerer, Beggar }
    public enum RPEvolutionNodeKind { Root, Passive, Relic, RelicUpgrade, Ultimate }
}
