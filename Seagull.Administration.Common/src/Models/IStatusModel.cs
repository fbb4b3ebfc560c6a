using System.ComponentModel;
using System.Threading.Tasks;

namespace Seagull.Administration.Common.Models
{
    /// <summary>
    /// Interface that defines the asynchronous data binding supports for a UI element 
    /// that needs to provide status updates dynamically.
    /// </summary>
    public interface IStatusModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts timer to periodically update status; does nothing if an update is
        /// currently in progress
        /// </summary>
        Task Start();

        /// <summary>
        /// Cancels status update if one is currently in progress
        /// </summary>
        void Cancel();
    }
}
