// Replacement for Jotunn's Extensions namespace, which src/ only imports: it holds one empty type.
namespace Jotunn.Extensions
{
    public static partial class GameObjectExtensions
    {
    }
}
