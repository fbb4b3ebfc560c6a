/*
 * An empty message type with no data; only its type carries meaning.
 */
namespace Seagull.Administration.Module.SystemDb.Messages
{
    public class SaveSetupDataMessage
    {
    }
}
