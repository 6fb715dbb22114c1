/*
 * Creates message signer instances.
 */
namespace NorreTo.Messaging
{
	public interface IMessageSignerFactory
	{
		IMessageSigner CreateInstance();
	}
}
