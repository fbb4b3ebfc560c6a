/*
 * Declares an empty class with no members or behaviour.
 */
namespace Seagull.Administration.Modules.WindowsServices
{
  public class RegistrySupport
  {
  }
}
