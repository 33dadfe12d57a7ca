// Stand-in for the array helper of DevExpress.XtraPrinting (no registry serves it here).
namespace DevExpress.XtraPrinting.Native
{
    public static class ArrayHelper
    {
        public static bool IsEmpty<T>(this T[] array) => array.Length == 0;
    }
}
