// The namespace named by a using line of PrintSchedulerTaskCollection.cs; nothing else declares it.
namespace Seagull.Framework.FrameworkException
{
}
