namespace Seagull.Administration.Messages
{
    /// <summary>
    /// Base for requests that end the console; subclasses set the confirmation flag once in their
    /// constructor.
    /// </summary>
    public abstract class RequestMessage
    {
        /// <summary>
        /// When false, the request is carried out without asking the user; OK and Cancel in the
        /// console always send false.
        /// </summary>
        public bool AllowUserToConfirm { get; protected set; }
    }

/// <summary>
/// Message to close the administration application.
/// </summary>
public class CloseRequestMessage : RequestMessage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CloseRequestMessage"/> class.
    /// </summary>
    public CloseRequestMessage(bool allowUserToConfirm)
    {
        AllowUserToConfirm = allowUserToConfirm;
    }
}

/// <summary>
/// Message to cancel all changes an close the administration application.
/// </summary>
public class CancelRequestMessage : RequestMessage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CancelRequestMessage"/> class.
    /// </summary>
    public CancelRequestMessage(bool allowUserToConfirm)
    {
        AllowUserToConfirm = allowUserToConfirm;
    }
}
}
