/*
 * Picks the built-in template CodeEngine creates: VB or CSharp.
 */
namespace Seagull.Scripting
{
    public enum CodeLanguage
    {
        VB,
        CSharp,
    }
}
