namespace Seagull.CloudStorage
{
	public abstract class CloudClientBase
	{
	}
}
