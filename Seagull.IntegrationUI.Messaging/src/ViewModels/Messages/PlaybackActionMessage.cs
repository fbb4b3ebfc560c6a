using System;

namespace Seagull.IntegrationUI.Messaging.ViewModels.Messages
{
    /// <summary>
    /// Playback Action Message
    /// </summary>
    public class PlaybackActionMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PlaybackActionMessage"/> class.
        /// </summary>
        /// <param name="stateXML">The data.</param>
        public PlaybackActionMessage(string stateXML)
        {
            // Carries the state as raw XML text; nothing here parses or checks it.
            this.StateXML = stateXML;
        }

        /// <summary>
        /// Gets or sets the state XML.
        /// </summary>
        /// <value>The state XML.</value>
        public string StateXML { get; set; }
    }
}
