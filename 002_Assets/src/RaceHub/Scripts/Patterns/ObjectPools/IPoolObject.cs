namespace RaceHub.Scripts.Patterns.ObjectPools
{
    /// <summary>
    /// An object that an object pool lends out and takes back.
    /// </summary>
    public interface IPoolObject
    {
        /// <summary>Gives the object back to the pool it came from.</summary>
        void ReturnToPool();
    }
}
