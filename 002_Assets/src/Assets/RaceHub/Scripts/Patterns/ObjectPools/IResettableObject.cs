/*
 * Declares a single parameterless Reset method, with no return value, for implementing types.
 */
namespace RaceHub.Scripts.Patterns.ObjectPools
{
    public interface IResettableObject
    {
        void Reset();
    }
}
