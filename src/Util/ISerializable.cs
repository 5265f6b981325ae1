/*
 * Declares writing an object to an OutStream and reading it back from an InStream.
 */
namespace Util {
	public interface ISerializable {
		OutStream Marsh(OutStream os);
		InStream Unmarsh(InStream os);
	}
}
