/*
 * Builds signer factories from an app secret, optionally with a proof key.
 */
namespace NorreTo.Messaging
{
	public interface IMessageSignerService
	{
		IMessageSignerFactory Create(byte[] appSecret);
		IMessageSignerFactory Create(byte[] appSecret, byte[] proofKey);
	}
}
