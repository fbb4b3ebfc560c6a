/*
 * Enumerates three levels: log all playback state, events only, or none.
 */
namespace Seagull.Services.Integration.Server.Logging
{
	public enum IntegrationPlaybackStateLogFrequency
	{
		All,
		EventsOnly,
		None
	}

}
