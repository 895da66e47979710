// Replacement for Jotunn's GUI namespace, which src/ only imports: it holds one small type.
namespace Jotunn.GUI
{
    public partial class ColorPicker
    {
    }
}
