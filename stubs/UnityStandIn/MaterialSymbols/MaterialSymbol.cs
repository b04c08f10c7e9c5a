// Stand-in of com.convalise.UnityMaterialSymbols: MaterialSymbol, a UI graphic showing one Material Symbols icon.
using UnityEngine.UI;

namespace com.convalise.UnityMaterialSymbols
{
    public partial class MaterialSymbol : MaskableGraphic
    {
    }
}
