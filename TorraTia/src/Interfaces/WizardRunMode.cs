/*
 * Lists the modes a connection wizard can run in.
 */
namespace TorraTia.Interfaces
{
    public enum WizardRunMode {NewConnection, EditBasicConnectionOnly, EditFullConnection, 
        ReplaceConnection, NewSelectedConnectionOnly }
}
