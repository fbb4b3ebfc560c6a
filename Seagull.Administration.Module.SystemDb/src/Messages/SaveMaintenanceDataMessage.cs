/*
 * Defines a message class that carries no data, only a parameterless constructor.
 */
namespace Seagull.Administration.Module.SystemDb.Messages
{
    public class SaveMaintenanceDataMessage
    {
        public SaveMaintenanceDataMessage()
        {
        }
    }
}
