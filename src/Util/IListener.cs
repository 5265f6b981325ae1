/*
 * Declares callback contracts fired either with no argument or with one typed argument.
 */
namespace Util {
	public interface IListener {
		void Fire();
	}
	public interface IListener<T> {
		void Fire(T t);
	}
}
