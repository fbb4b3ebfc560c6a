namespace Seagull.Framework.Services
{
    public static class ServiceConstants
    {
        /// <summary>
        /// The TCP port of the suite's services when the app setting ServiceSettings.DefaultPort is
        /// absent.
        /// </summary>
        public const int DefaultServicePort = 5160;
    }
}
