/*
 * Contract for building a profile snapshot from whatever setup is current.
 */
namespace ProfileManagement
{
	public interface IProfileBuilder<T, K> where T : class where K : class
	{
		ProfileManagerProfile<T, K> BuildProfileFromCurrentSetup();
	}
}
