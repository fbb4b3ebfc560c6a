/*
 * Fixed lowercase option names exposed as static properties. Each getter returns the same literal
 * on every call, so code that compares them must match the case exactly or compare without regard
 * to case.
 */
namespace Seagull.Administration.Interfaces
{
  public static class GlobalCommandLineOptions
  {
    #region Properties

    public static string Elevated
    {
      get { return "elevated"; }
    }

    public static string StartPage
    {
      get { return "startpage"; }
    }

    public static string Register
    {
      get { return "register"; }
    }

    public static string Unregister
    {
      get { return "unregister"; }
    }

    public static string UnlockSecurity
    {
      get { return "unlocksecurity"; }
    }

    #endregion
  }
}
