using System.CodeDom.Compiler;
using System.Text;

namespace Seagull.Scripting
{
    /// <summary>
    /// ICodeTemplate for an arbitrary set of template code.
    /// </summary>
    public interface ICodeTemplate
    {
        CodeTemplateParameters Parameters { get; set; }

        /// <summary>
        /// Compile reads this once per call to obtain the compiler.
        /// </summary>
        CodeDomProvider Provider { get; }

        /// <summary>
        /// Must return complete source whose class name matches Parameters.ClassName, or running
        /// fails with a class-not-found error.
        /// </summary>
        StringBuilder CreateSourceCode();
    }
}
