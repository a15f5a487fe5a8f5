// Plain stand-in of the native product-data core: ScrUtil, the native helper of TorviLix that reads a
// node's properties from the product search into TorviLix's CPropertyItems. It is compiled into the
// TorviLix assembly (as the native part of the mixed-mode original was), since it fills the items
// through their protected internal readNativeItem.
using TorviLix;

public static unsafe class ScrUtil
{
    public static bool getPropertiesInfo(CQpdProductSearch* ps, ref CProductSearchItem node, ref CPropertyItem[] props, bool searchProps)
    {
        if (ps == null || node == null) return false;
        int n;
        fixed (char* id = node.id)
            n = CQpdProductSearch.propertiesOf(ps, id, searchProps);
        if (n < 0) return false;
        props = new CPropertyItem[n];
        for (int i = 0; i < n; i++)
        {
            props[i] = new CPropertyItem();
            props[i].readNativeItem(CQpdProductSearch.property(ps, i));
        }
        return true;
    }
}
