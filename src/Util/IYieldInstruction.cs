/*
 * Declares one read-only done flag that an implementing instruction exposes.
 */
namespace Util {
	public interface IYieldInstruction {
		bool done { get; }
	}
}
