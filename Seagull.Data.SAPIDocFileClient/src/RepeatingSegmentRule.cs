/*
 * Abstract cloneable base for rule types such as SimpleRule.
 */
namespace Seagull.Data.SAPIDocFileClient
{
    public abstract class RepeatingSegmentRule : System.ICloneable
    {
        public abstract object Clone();
    }
}
