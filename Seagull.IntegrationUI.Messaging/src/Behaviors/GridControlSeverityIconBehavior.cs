using System;
using System.Windows;
using DevExpress.Xpf.Editors.ExpressionEditor;
using Seagull.IntegrationUI.Messaging.Models;
using Seagull.IntegrationUI.Messaging.ViewModels;
using Seagull.IntegrationUI.Messaging.ViewModels.Messages;
using Seagull.Wpf.Interactivity.Behaviors;
using DevExpress.Xpf.Grid;
using System.Windows.Media.Imaging;

namespace Seagull.IntegrationUI.Messaging.Behaviors
{
    /// <summary>
    /// Responsible for adding severity icons to the messaging grid. This includes error, information, etc.
    /// </summary>
    public class GridControlSeverityIconBehavior : BehaviorBase<GridControl>
    {
        /// <summary>
        /// The error image property.
        /// </summary>
        public static readonly DependencyProperty ErrorImageProperty =
            DependencyProperty.Register("ErrorImage", typeof(BitmapImage), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The warning image property.
        /// </summary>
        public static readonly DependencyProperty WarningImageProperty =
            DependencyProperty.Register("WarningImage", typeof(BitmapImage), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The information image property.
        /// </summary>
        public static readonly DependencyProperty InformationImageProperty =
            DependencyProperty.Register("InformationImage", typeof(BitmapImage), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The trace image property.
        /// </summary>
        public static readonly DependencyProperty TraceImageProperty =
            DependencyProperty.Register("TraceImage", typeof(BitmapImage), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The integration event image property.
        /// </summary>
        public static readonly DependencyProperty IntegrationEventImageProperty =
            DependencyProperty.Register("IntegrationEventImage", typeof(BitmapImage), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The action event image property.
        /// </summary>
        public static readonly DependencyProperty ActionEventImageProperty =
            DependencyProperty.Register("ActionEventImage", typeof(BitmapImage), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The error image value property.
        /// </summary>
        public static readonly DependencyProperty ErrorImageValueProperty =
            DependencyProperty.Register("ErrorImageValue", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The warning image value property.
        /// </summary>
        public static readonly DependencyProperty WarningImageValueProperty =
            DependencyProperty.Register("WarningImageValue", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The information image value property.
        /// </summary>
        public static readonly DependencyProperty InformationImageValueProperty =
            DependencyProperty.Register("InformationImageValue", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The trace image value property.
        /// </summary>
        public static readonly DependencyProperty TraceImageValueProperty =
            DependencyProperty.Register("TraceImageValue", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The integration event image value property.
        /// </summary>
        public static readonly DependencyProperty IntegrationEventImageValueProperty =
            DependencyProperty.Register("IntegrationEventImageValue", typeof(int), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(3));

        /// <summary>
        /// The action event image value property.
        /// </summary>
        public static readonly DependencyProperty ActionEventImageValueProperty =
            DependencyProperty.Register("ActionEventImageValue", typeof(int), typeof(GridControlSeverityIconBehavior), new PropertyMetadata(2));

        /// <summary>
        /// The field name property. This is the name of the field of the integration message that contains the severity level.
        /// </summary>
        public static readonly DependencyProperty FieldNameProperty =
            DependencyProperty.Register("FieldName", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata("Severity"));

        /// <summary>
        /// The event field name property. This is the name of the field of the integration message that contains the event type, either action event or integration event.
        /// </summary>
        public static readonly DependencyProperty EventFieldNameProperty =
            DependencyProperty.Register("EventFieldName", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata("MessageType"));

        /// <summary>
        /// The icon field name property.
        /// </summary>
        public static readonly DependencyProperty IconFieldNameProperty =
            DependencyProperty.Register("IconFieldName", typeof(string), typeof(GridControlSeverityIconBehavior), new PropertyMetadata("SeverityIcon"));
        /// <summary>
        /// The handler is kept in a field so it can be unhooked from the same grid later, but
        /// OnDisconnectHandlers does not currently remove it.
        /// </summary>
        private GridControl _gridControl;
        private GridColumnDataEventHandler _eventHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControlSeverityIconBehavior" /> class.
        /// </summary>
        public GridControlSeverityIconBehavior()
        {
        }

        /// <summary>
        /// Gets or sets the error image.
        /// </summary>
        /// <value>
        /// The error image.
        /// </value>
        public BitmapImage ErrorImage
        {
            get
            {
                return (BitmapImage)this.GetValue(ErrorImageProperty);
            }

            set
            {
                this.SetValue(ErrorImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the warning image.
        /// </summary>
        /// <value>
        /// The warning image.
        /// </value>
        public BitmapImage WarningImage
        {
            get
            {
                return (BitmapImage)this.GetValue(WarningImageProperty);
            }

            set
            {
                this.SetValue(WarningImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the information image.
        /// </summary>
        /// <value>
        /// The information image.
        /// </value>
        public BitmapImage InformationImage
        {
            get
            {
                return (BitmapImage)this.GetValue(InformationImageProperty);
            }

            set
            {
                this.SetValue(InformationImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the trace image.
        /// </summary>
        /// <value>
        /// The trace image.
        /// </value>
        public BitmapImage TraceImage
        {
            get
            {
                return (BitmapImage)this.GetValue(TraceImageProperty);
            }

            set
            {
                this.SetValue(TraceImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the integration event image.
        /// </summary>
        /// <value>
        /// The integration event image.
        /// </value>
        public BitmapImage IntegrationEventImage
        {
            get
            {
                return (BitmapImage)this.GetValue(IntegrationEventImageProperty);
            }

            set
            {
                this.SetValue(IntegrationEventImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the action event image.
        /// </summary>
        /// <value>
        /// The action event image.
        /// </value>
        public BitmapImage ActionEventImage
        {
            get
            {
                return (BitmapImage)this.GetValue(ActionEventImageProperty);
            }

            set
            {
                this.SetValue(ActionEventImageProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the error image value.
        /// </summary>
        /// <value>
        /// The error image value.
        /// </value>
        public string ErrorImageValue
        {
            get
            {
                return (string)this.GetValue(ErrorImageValueProperty);
            }

            set
            {
                this.SetValue(ErrorImageValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the warning image value.
        /// </summary>
        /// <value>
        /// The warning image value.
        /// </value>
        public string WarningImageValue
        {
            get
            {
                return (string)this.GetValue(WarningImageValueProperty);
            }

            set
            {
                this.SetValue(WarningImageValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the information image value.
        /// </summary>
        /// <value>
        /// The information image value.
        /// </value>
        public string InformationImageValue
        {
            get
            {
                return (string)this.GetValue(InformationImageValueProperty);
            }

            set
            {
                this.SetValue(InformationImageValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the trace image value.
        /// </summary>
        /// <value>
        /// The trace image value.
        /// </value>
        public string TraceImageValue
        {
            get
            {
                return (string)this.GetValue(TraceImageValueProperty);
            }

            set
            {
                this.SetValue(TraceImageValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the integration event image value.
        /// </summary>
        /// <value>
        /// The integration event image value.
        /// </value>
        public int IntegrationEventImageValue
        {
            get
            {
                return (int)this.GetValue(IntegrationEventImageValueProperty);
            }

            set
            {
                this.SetValue(IntegrationEventImageValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the action event image value.
        /// </summary>
        /// <value>
        /// The action event image value.
        /// </value>
        public int ActionEventImageValue
        {
            get
            {
                return (int)this.GetValue(ActionEventImageValueProperty);
            }

            set
            {
                this.SetValue(ActionEventImageValueProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the field to look up in order to locate the value of the cell being displayed.
        /// </summary>
        /// <value>
        /// The name of the field.
        /// </value>
        public string FieldName
        {
            get
            {
                return (string)this.GetValue(FieldNameProperty);
            }

            set
            {
                this.SetValue(FieldNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the event field.
        /// </summary>
        /// <value>
        /// The name of the event field.
        /// </value>
        public string EventFieldName
        {
            get
            {
                return (string)this.GetValue(EventFieldNameProperty);
            }

            set
            {
                this.SetValue(EventFieldNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the icon field. This field is where the icon is placed in the grid.
        /// </summary>
        /// <value>
        /// The name of the icon field.
        /// </value>
        public string IconFieldName
        {
            get
            {
                return (string)this.GetValue(IconFieldNameProperty);
            }

            set
            {
                this.SetValue(IconFieldNameProperty, value);
            }
        }

        /// <summary>
        /// Called when [attached].
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            if (this.AssociatedObject != null)
            {
                this._gridControl = this.AssociatedObject;

                if (this._gridControl != null)
                {
                    this._eventHandler = new GridColumnDataEventHandler(this.GridControl_CustomUnboundColumnData);
                    this._gridControl.CustomUnboundColumnData += this._eventHandler;
                }
            }
        }

        public override void OnDisconnectHandlers()
        {
            base.OnDisconnectHandlers();
        }

        private void GridControl_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            if (e.Column.FieldName == this.IconFieldName)
            {
                // The severity value is read before the IsGetData check, but it is only used when
                // data is being fetched for display.
                string severity = e.GetListSourceFieldValue(this.FieldName) as string;
                if (e.IsGetData)
                {
                    // first check if this is an event, if so apply the appropriate image, otherwise display the severity image
                    object eventLevel = e.GetListSourceFieldValue(this.EventFieldName);
                    if (eventLevel != null)
                    {
                        try
                        {
                            // Unboxing throws if the stored field is not exactly that enum type.
                            // The empty catch then falls through to the severity icon.
                            IntegrationMessageType eventType = (IntegrationMessageType)eventLevel;
                            BitmapImage image = GetEventImage(eventType);
                            if (image != null)
                            {
                                e.Value = image;
                                return;
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Rows with no severity and no event image leave the cell value unset.
                    if (!string.IsNullOrEmpty(severity))
                    {
                        e.Value = GetSeverityImage(severity);
                    }
                }
            }
        }

        /// <summary>
        /// The match is a case-insensitive substring test of the row's level inside the configured
        /// value. For example, level "warn" matches a WarningImageValue of "Warning". Checks run in
        /// order Error, Warning, Information, Trace, and the first match wins.
        /// </summary>
        private BitmapImage GetSeverityImage(string level)
        {
            // The level is not empty here, because the caller checks it before calling. A property
            // set to null would throw here.
            string lowerLevel = level.ToLower();
            if (this.ErrorImageValue.ToLower().Contains(lowerLevel))
            {
                return this.ErrorImage;
            }

            if (this.WarningImageValue.ToLower().Contains(lowerLevel))
            {
                return this.WarningImage;
            }

            if (this.InformationImageValue.ToLower().Contains(lowerLevel))
            {
                return this.InformationImage;
            }

            if (this.TraceImageValue.ToLower().Contains(lowerLevel))
            {
                return this.TraceImage;
            }

            return null;
        }

        private BitmapImage GetEventImage(IntegrationMessageType messageType)
        {
            switch (messageType)
            {
                case IntegrationMessageType.ActionEvent:
                    return this.ActionEventImage;
                case IntegrationMessageType.IntegrationEvent:
                    return this.IntegrationEventImage;
                default:
                    return null;
            }
        }
    }
}
