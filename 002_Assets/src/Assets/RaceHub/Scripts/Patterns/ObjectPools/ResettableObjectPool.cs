/*
 * Resets each item as it is returned, so the next Get hands out a cleared object.
 */
namespace RaceHub.Scripts.Patterns.ObjectPools
{
    public class ResettableObjectPool<T> : ObjectPool<T> where T : IResettableObject
    {
        public override void Return(T item)
        {
            item.Reset();
            base.Return(item);
        }

        public override void Return(object item)
        {
            Return((T)item);
        }
    }
}
