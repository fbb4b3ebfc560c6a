/*
 * Navigation messages the connection wizard exchanges: previous, next, finish, cancel.
 */
namespace TorraTia.Wizard.Model
{
    public enum DbConnectionWizardMessageType { MovePrevious, MoveNext, Finish, Cancel }
}
