/*
 * Declares a contract that transforms a byte array one way and back again.
 */
namespace Util {
	public interface IEncrypt {
		byte[] Encrypt(byte[] src);
		byte[] Decrypt(byte[] src);
	}
}
