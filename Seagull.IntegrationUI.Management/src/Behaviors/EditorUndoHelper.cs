using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Xpf.Core.Native;

namespace Seagull.IntegrationUI.Management.Behaviors
{
    /// <summary>
    /// Natively, only the TextBoxBase supports the IsUndoEnabled setting.
    /// This attached property sets it for a TextBoxBase; for any other
    /// element it hooks the Undo and Redo commands and passes them on
    /// to the root element of that element.
    /// </summary>
    class EditorUndoHelper
    {
        /// <summary>
        /// IsUndoEnabled dependency property
        /// </summary>
        public static readonly DependencyProperty IsUndoEnabledProperty = DependencyProperty.RegisterAttached("IsUndoEnabled", typeof(bool), typeof(EditorUndoHelper), new PropertyMetadata(true,
            (obj, e) =>
            {
                // Text boxes have their own IsUndoEnabled, so the value is passed straight
                // through.
                var target = obj as TextBoxBase;
                if (target != null)
                {
                    target.IsUndoEnabled = (bool)e.NewValue;
                }
                else
                {
                    // For other elements, false installs preview handlers that send Undo and Redo
                    // to the element's root, and true removes them. The default is true, so
                    // nothing is hooked until the property is set false.
                    var element = obj as FrameworkElement;
                    if (!(bool)e.NewValue)
                    {
                        // Preview handlers see Undo and Redo before the element's own command
                        // bindings. Marking them handled stops them there.
                        CommandManager.AddPreviewCanExecuteHandler(element, PreviewCanExecute);
                        CommandManager.AddPreviewExecutedHandler(element, PreviewExecuteCommand);
                    }
                    else
                    {
                        CommandManager.RemovePreviewCanExecuteHandler(element, PreviewCanExecute);
                        CommandManager.RemovePreviewExecutedHandler(element, PreviewExecuteCommand);
                    }
                }
            }));

        /// <summary>
        /// Gets IsUndoEnabled property
        /// </summary>
        /// <param name="obj">Dependency object</param>
        /// <returns>Property value</returns>
        public static bool GetIsUndoEnabled(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsUndoEnabledProperty);
        }

        /// <summary>
        /// Sets IsUndoEnabled property
        /// </summary>
        /// <param name="obj">Dependency object</param>
        /// <param name="value">Property value</param>
        public static void SetIsUndoEnabled(DependencyObject obj, bool value)
        {
            obj.SetValue(IsUndoEnabledProperty, value);
        }

        //Tells us whether or not a given command can execute.
        private static void PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            var element = (sender as FrameworkElement);
            // When no root is found, Handled stays false and the command routes normally.
            IInputElement target = LayoutHelper.FindRoot(element, false) as IInputElement;
            if (target != null)
            {
                if (e.Command == ApplicationCommands.Undo)
                {
                    // Reports whether the root can undo. Commands other than Undo and Redo are
                    // left to normal routing.
                    e.CanExecute = ApplicationCommands.Undo.CanExecute(null, target);
                    e.Handled = true;
                }
                else if (e.Command == ApplicationCommands.Redo)
                {
                    e.CanExecute = ApplicationCommands.Redo.CanExecute(null, target);
                    e.Handled = true;
                }
            }
        }

        //Executes a given command.
        private static void PreviewExecuteCommand(object sender, ExecutedRoutedEventArgs e)
        {
            var element = (sender as FrameworkElement);
            IInputElement target = LayoutHelper.FindRoot(element, false) as IInputElement;
            // The single-argument CanExecute tests against the element with keyboard focus. Only
            // when it allows the command is it re-sent to the root.
            if (target != null && e.Command.CanExecute(e.Parameter))
            {
                if (e.Command == ApplicationCommands.Undo)
                {
                    // Raised again with the root as target, so it follows a new route starting
                    // from there.
                    ApplicationCommands.Undo.Execute(null, target);
                    e.Handled = true;
                }
                else if (e.Command == ApplicationCommands.Redo)
                {
                    ApplicationCommands.Redo.Execute(null, target);
                    e.Handled = true;
                }
            }
        }
    }

}
