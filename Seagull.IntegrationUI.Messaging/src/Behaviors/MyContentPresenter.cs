/*
 * A ContentPresenter subclass that adds nothing beyond an empty public constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Seagull.IntegrationUI.Messaging.Behaviors
{
    public class MyContentPresenter : ContentPresenter
    {
        public MyContentPresenter()
        {
        }
    }
}
