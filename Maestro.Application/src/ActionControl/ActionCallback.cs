/*
 * Defines the callback signature: a computer name plus caller-supplied context data.
 */
namespace Maestro.Application.ActionControl;

internal delegate void ActionCallback(string computerName, object contextInfo);
