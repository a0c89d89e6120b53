/*
 * Holds a value of any type beside a public dirty flag.
 */
namespace UtilsGeneric
{
    public class ItemAndDirtyState<T>
    {
        public T dataItem;
        public bool dirty;
    }
}
