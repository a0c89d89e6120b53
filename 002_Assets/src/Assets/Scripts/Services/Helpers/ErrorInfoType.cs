/*
 * Kinds of reported information: message, warning, error or exception.
 */
namespace Race_Hub_Scripts.Services {
	public enum ErrorInfoType {
		Message,
		Warning,
		Error,
		Exception
	}
}
