/*
 * Settings for one deployment: a source path or XML content, plus test and overwrite flags.
 */
namespace Seagull.Services.Integration.Management
{
  public class DeploySettings
    {
        /// <summary>
        /// Strings start empty rather than null; IsTest and Overwrite start false.
        /// </summary>
        public DeploySettings ()
        {
            SourcePath = string.Empty;
            XMLContent = string.Empty;
            Overwrite = false;
        }
        public string SourcePath { get; set; }
        public string XMLContent { get; set; }
        public bool IsTest { get; set; }
        public bool Overwrite { get; set; }
    }
}
