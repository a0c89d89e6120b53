/*
 * Names three setting value kinds, stored as a byte: int, float and bool.
 */
namespace Race_Hub_Scripts.DataGraph {
    public enum SourceSettingKind : System.Byte {
        Int,
        Float,
        Bool,
    }
}
