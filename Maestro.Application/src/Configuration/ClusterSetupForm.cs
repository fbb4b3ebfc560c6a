/*
 * A Windows Forms dialog for choosing a cluster resource group and then creating, removing,
 * starting or stopping a Maestro service resource in it and setting that resource's storage
 * directory. On load it fills the group list, picks a starting group and storage path, and then
 * starts a one-second timer that calls RefreshStatus to keep the status text and buttons in step
 * with the resource state. RefreshStatus and every resource-changing button handler run inside
 * _refreshLock. If a COM call fails during a refresh, the form rebuilds its Cluster connection,
 * and it closes with Cancel if that also fails. OK and Apply share the create-or-update logic, but
 * only OK sets DialogResult and disposes the timer.
 */
using System;
using System.Windows.Forms;
using Maestro.Clustering;

namespace Maestro.Application.Configuration
{
	public class ClusterSetupForm : Seagull.Framework.Controls.FrameworkForm
	{
		public ClusterSetupForm()
		{
			InitializeComponent();

			// All group and resource lookups go through _cluster, and RefreshStatus may replace it
			// after a COM failure.
			_cluster = new Cluster();
		}

		private void ClusterSetupForm_Load(object sender, EventArgs e)
		{
			// The group box caption is used as a format string, so its placeholder receives the
			// product name.
			clusterResourceGroup.Text = string.Format( clusterResourceGroup.Text, Identity.Product.Name );

			foreach ( ClusterResourceGroup group in _cluster.ResourceGroups )
			{
				groupComboBox.Items.Add( group.Name );
			}

			// On a DropDownList combo, setting Text selects the item with that name, and that
			// selection is what CurrentGroup indexes by.
			groupComboBox.Text = InitializeGroup();
			// Refreshing here, before the timer starts, makes the buttons correct from the first
			// paint rather than one tick later.
			RefreshStatus();
			InitializeStorageDirectory();

			_refreshTimer = new Timer();
			_refreshTimer.Tick += new EventHandler( OnRefreshTimer );

			_refreshTimer.Interval = 1000;
			_refreshTimer.Start();
		}

		private ClusterResourceGroup CurrentGroup
		{
			get
			{
				// This relies on the combo items having been added in the same order as
				// _cluster.ResourceGroups, so a combo index is also a group index.
				return _cluster.ResourceGroups[ groupComboBox.SelectedIndex ];
			}
		}

		private void OnRefreshTimer( object o, EventArgs eventArgs )
		{
			RefreshStatus();
		}

		private void RefreshStatus()
		{
			lock( _refreshLock )
			{
				try
				{
					MaestroServiceResource maestroService = CurrentGroup.MaestroServiceResource;

					if( maestroService != null )
					{
						createButton.Enabled = false;
						removeButton.Enabled = true;

						ClusterResourceState state = maestroService.State;

						// OnlinePending counts as online, so Online cannot be pressed again while
						// the resource is still starting.
						if( state == ClusterResourceState.Online || state == ClusterResourceState.OnlinePending )
						{
							statusText.Text = "Online";
							onlineButton.Enabled = false;
							offlineButton.Enabled = true;
						}
						else
						{
							statusText.Text = "Offline";
							onlineButton.Enabled = true;
							offlineButton.Enabled = false;
						}
					}
					else
					{
						statusText.Text = "Not Created";
						createButton.Enabled = true;
						removeButton.Enabled = false;
						onlineButton.Enabled = false;
						offlineButton.Enabled = false;
					}
				}
				catch ( System.Runtime.InteropServices.COMException )
				{
					/*
					There's been a cluster failover or a shutdown or something.
					Lost the cluster connection somehow.  Re-initialize.
					*/

					try
					{
						// The timer is stopped so that no tick refreshes against the connection
						// while it is being rebuilt.
						_refreshTimer.Stop();
						_cluster = new Cluster();

						// Only the selection is reapplied, by name; the combo items are still the
						// names loaded when the form opened.
						groupComboBox.Text = InitializeGroup();
						InitializeStorageDirectory();

						_refreshTimer.Start();
					}
					catch ( Exception )
					{
						// If reconnecting also fails, the dialog gives up and closes with Cancel.
						_refreshTimer.Dispose();
						DialogResult = DialogResult.Cancel;
						Close();
					}
				}
				catch ( Exception )
				{
					// silently ignore exceptions thrown while checking the status
				}
			}
		}

		/// <summary>
		/// Chooses the starting group in priority order: a group with a Maestro resource, then one
		/// with a print spooler, then the first group. For example, with groups A (disk only), B
		/// (spooler) and C (spooler), the result is B.
		/// </summary>
		private string InitializeGroup()
		{
			/*
			We have to remember which group has a Maestro resource,
			because once we start making changes we won't necessarily
			be able to determine this at a later time.
			*/

			// Try to find one with Maestro first

			foreach ( ClusterResourceGroup group in _cluster.ResourceGroups )
			{
				MaestroServiceResource maestroService = group.MaestroServiceResource;

				if( maestroService != null )
				{
					return group.Name;
				}
			}

			// Now and find one with a print spooler...
			foreach ( ClusterResourceGroup group in _cluster.ResourceGroups )
			{
				PrintSpoolerResource printSpoolerResource = group.PrintSpoolerResource;

				if( printSpoolerResource != null )
				{
					return group.Name;
				}
			}

			// This fallback assumes the cluster has at least one resource group.
			return _cluster.ResourceGroups[ 0 ].Name;
		}

		private void InitializeStorageDirectory()
		{
			// The group is found by the name shown in the combo, not by its index.
			ClusterResourceGroup resourceGroup = _cluster.FindGroup( groupComboBox.Text );

			if( resourceGroup != null )
			{
				MaestroServiceResource maestroService = resourceGroup.MaestroServiceResource;
				PrintSpoolerResource printSpoolerResource = resourceGroup.PrintSpoolerResource;

				if( maestroService != null )
				{
					storageDirectoryText.Text = maestroService.StorageDirectory;
				}
				else if ( printSpoolerResource != null )
				{
					// show maestro service defualt path based on the print spooler path
					string printSpoolerDiectory = printSpoolerResource.DefaultSpoolDirectory;

					// For example, a spool directory "Q:\Spool\Printers" splits into "Q" and
					// "Spool\Printers", which gives "Q:\" followed by the product short name. If
					// the path has no ":\", s[0] is the whole string.
					string[] s = printSpoolerDiectory.Split( new string[] { ":\\" }, StringSplitOptions.None );
					storageDirectoryText.Text = s[ 0 ] + @":\" + Identity.Product.ShortName;
				}
				else
				{
					// look for alphabetically first partition 
					foreach ( ClusterResource resource in resourceGroup.Resources )
					{
						// Every disk that has partitions overwrites the text, so the value left is
						// the first partition of the last such disk in Resources order.
						if( resource is PhysicalDiskResource )
						{
							PhysicalDiskResource physicalDiskResource = resource as PhysicalDiskResource;

							if( physicalDiskResource.Partitions.Count > 0)
							{
								storageDirectoryText.Text = physicalDiskResource.Partitions[ 0 ].DeviceName
									+ "\\" + Identity.Product.ShortName;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns false if the path is empty, if the spooler dialog is cancelled, or if the path
		/// is not on a partition of one of the group's physical disks. Otherwise it creates the
		/// Maestro resource when none exists and returns true. An existing resource is left
		/// unchanged.
		/// </summary>
		private bool CreateResource()
		{
			if( !string.IsNullOrEmpty( storageDirectoryText.Text ) )
			{
				ClusterResourceGroup group = CurrentGroup;

				// If no print spooler resource is found
				//  Force the user to enter service information for the printer
				PrintSpoolerResource printSpoolerResource = group.PrintSpoolerResource;

				// The group must have a print spooler before the Maestro resource is created, so
				// the sub-form is given this group to add one to.
				if ( printSpoolerResource == null )
				{
					CreatePrintSpoolerResourceForm printSpoolerServiceForm = new CreatePrintSpoolerResourceForm();
					printSpoolerServiceForm.CurrentGroup = group;

					if( printSpoolerServiceForm.ShowDialog( this ) == DialogResult.Cancel )
					{
						return false;
					}
				}

				MaestroServiceResource maestroService = group.MaestroServiceResource;
				string storagePath = storageDirectoryText.Text;

				if ( maestroService == null )
				{
					// Make sure there's a partition there.
					bool foundPartition = false;

					// check all disks for partition
					foreach( PhysicalDiskResource resource in group.PhysicalDiskResources )
					{
						// FindPartition checks that the storage path lies on a partition of a disk
						// in this group.
						if( resource.FindPartition( storagePath ) != null )
						{
							foundPartition = true;
							break;
						}
					}
		
					if( !foundPartition )
					{
						MessageUtility.Error( Properties.Resources.clusterErrorNoPhysicalDisk );
						return false;
					}

					group.CreateMaestroServiceResource( storagePath );

					return true;
				}
				return true;
			}
			// An empty path is reported with the same no-disk message.
			MessageUtility.Error( Properties.Resources.clusterErrorNoPhysicalDisk );
			return false;
		}

		private void createButton_Click( object sender, EventArgs e )
		{
			lock( _refreshLock )
			{
				CreateResource();
			}
		}

		private void removeButton_Click( object sender, EventArgs e )
		{
			lock( _refreshLock )
			{
				MaestroServiceResource maestroService = CurrentGroup.MaestroServiceResource;

				if( maestroService != null )
				{
					if (
						( maestroService.State == ClusterResourceState.Online )
						|| ( maestroService.State == ClusterResourceState.OnlinePending )
						)
					{
						// A running or starting resource is taken offline before it is deleted by
						// name.
						maestroService.Offline( 1000 );
					}

					CurrentGroup.DeleteResource( maestroService.Name );
				}
			}
		}

		private void onlineButton_Click( object sender, EventArgs e )
		{
			lock( _refreshLock )
			{
				MaestroServiceResource maestroService = CurrentGroup.MaestroServiceResource;

				if( maestroService != null )
				{
					maestroService.Online( 10000 );
				}
			}
		}

		private void offlineButton_Click( object sender, EventArgs e )
		{
			lock( _refreshLock )
			{
				MaestroServiceResource maestroService = CurrentGroup.MaestroServiceResource;

				if( maestroService != null )
				{
					maestroService.Offline( 10000 );
				}
			}
		}

		private void okButton_Click( object sender, EventArgs e )
		{
			lock( _refreshLock )
			{
				// Setting DialogResult to None on a modal form keeps it open, which lets the user
				// correct a failed create or update.
				DialogResult result = DialogResult.OK;

				MaestroServiceResource maestroService = CurrentGroup.MaestroServiceResource;
	
				if( maestroService == null )
				{
					// Creation happens only if the user confirms. Declining leaves result as OK,
					// so the dialog still closes.
					if( MessageUtility.Confirm( string.Format( Properties.Resources.clusterCreateResourceConfirmation, Identity.Product.Name), MessageID.CreateClusterResource ) )
					{
						if ( !CreateResource() )
						{
							result = DialogResult.None;
						}
					}
				}
				else
				{
					// TextChanged also fires when InitializeStorageDirectory fills the box, and
					// this form never clears the flag.
					if( storageDirectoryChanged )
					{
						if( !UpdateStorageDirectory( storageDirectoryText.Text ) )
						{
							result = DialogResult.None;
						} 
					}
				}

				_refreshTimer.Dispose();
				DialogResult = result;
			}
		}

		private void applyButton_Click( object sender, EventArgs e )
		{
			// NOTE: This is identical to the OK button save that
			// the dialog is not closed.  Be sure to update both
			// if you make any changes here.

			lock( _refreshLock )
			{
				MaestroServiceResource maestroService = CurrentGroup.MaestroServiceResource;
	
				if( maestroService == null )
				{
					if( MessageUtility.Confirm( string.Format( Properties.Resources.clusterCreateResourceConfirmation, Identity.Product.Name ), MessageID.CreateClusterResource ) )
					{
						// Apply ignores the return value, because CreateResource already shows its
						// own errors.
						CreateResource();
					}
				}
				else
				{
					if( storageDirectoryChanged )
					{
						UpdateStorageDirectory( storageDirectoryText.Text );
					}
				}
			}
		}

		private void cancelButton_Click( object sender, EventArgs e )
		{
			// cancelButton has DialogResult Cancel, so the form closes by itself; this handler
			// only disposes the timer.
			_refreshTimer.Dispose();
		}

		private void groupComboBox_SelectedIndexChanged( object sender, EventArgs e )
		{
			// Changing the group recomputes the storage path, which replaces any text the user
			// typed.
			RefreshStatus();
			InitializeStorageDirectory();
		}

		private void storageDirectoryText_TextChanged( object sender, EventArgs e )
		{
			storageDirectoryChanged = true;
		}

		/// <summary>
		/// Sets StorageDirectory only when the path is on a partition of one of the current group's
		/// physical disks, and returns true only in that case. Otherwise it shows an error and
		/// returns false.
		/// </summary>
		private bool UpdateStorageDirectory(string storagePath )
		{
			bool result = false;

			if( CurrentGroup.MaestroServiceResource != null )
			{
				if( !string.IsNullOrEmpty( storagePath ) )
				{
					bool foundPartition = false;

					foreach( PhysicalDiskResource resource in CurrentGroup.PhysicalDiskResources )
					{
						if( resource.FindPartition( storagePath ) != null )
						{
							foundPartition = true;
							CurrentGroup.MaestroServiceResource.StorageDirectory = storagePath;

							result = true;
							break;
						}
					}

					if( !foundPartition )
					{
						MessageUtility.Error( Properties.Resources.clusterErrorNoPhysicalDisk );
					}
				}
				else
				{
					MessageUtility.Error( Properties.Resources.clusterErrorNoPhysicalDisk );
				}
			}
			else
			{
				MessageUtility.Error( string.Format( Properties.Resources.clusterErrorResourceDoesNotExist, Identity.Product.Name ) );
			}

			return result;
		}

		private void helpButton_Click( object sender, EventArgs e )
		{
			// The Help button raises the same HelpRequested event as F1, so both go through
			// ClusterSetupForm_HelpRequested.
			OnHelpRequested( new HelpEventArgs( Control.MousePosition ) );
		}

		private void ClusterSetupForm_HelpRequested( object sender, HelpEventArgs hlpevent )
		{
			HelpUtility.ShowTopic( "ClusterSetupForm.html" );
			// Marking the event handled stops it from passing on to parent controls.
			hlpevent.Handled = true;
		}

		#region Component Designer generated code
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.IContainer components; // Required designer variable.

		/// <summary>
		/// Serializes status refreshes with the create, remove, online, offline, OK and Apply
		/// actions.
		/// </summary>
		private object _refreshLock = new object();

		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ClusterSetupForm ) );
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.createButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.onlineButton = new System.Windows.Forms.Button();
            this.offlineButton = new System.Windows.Forms.Button();
            this.groupLabel = new System.Windows.Forms.Label();
            this.storageDirectoryLabel = new System.Windows.Forms.Label();
            this.statusLabel = new System.Windows.Forms.Label();
            this.groupComboBox = new System.Windows.Forms.ComboBox();
            this.storageDirectoryText = new System.Windows.Forms.TextBox();
            this.statusText = new System.Windows.Forms.TextBox();
            this.layoutDialogButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.helpButton = new System.Windows.Forms.Button();
            this.applyButton = new System.Windows.Forms.Button();
            this.layoutResourceButtons = new System.Windows.Forms.TableLayoutPanel();
            this.layoutResourceControls = new System.Windows.Forms.TableLayoutPanel();
            this.clusterResourceGroup = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.layoutDialogButtons.SuspendLayout();
            this.layoutResourceButtons.SuspendLayout();
            this.layoutResourceControls.SuspendLayout();
            this.clusterResourceGroup.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            resources.ApplyResources( this.okButton, "okButton" );
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler( this.okButton_Click );
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            resources.ApplyResources( this.cancelButton, "cancelButton" );
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            this.cancelButton.Click += new System.EventHandler( this.cancelButton_Click );
            // 
            // createButton
            // 
            resources.ApplyResources( this.createButton, "createButton" );
            this.createButton.Name = "createButton";
            this.createButton.UseVisualStyleBackColor = true;
            this.createButton.Click += new System.EventHandler( this.createButton_Click );
            // 
            // removeButton
            // 
            resources.ApplyResources( this.removeButton, "removeButton" );
            this.removeButton.Name = "removeButton";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler( this.removeButton_Click );
            // 
            // onlineButton
            // 
            resources.ApplyResources( this.onlineButton, "onlineButton" );
            this.onlineButton.Name = "onlineButton";
            this.onlineButton.UseVisualStyleBackColor = true;
            this.onlineButton.Click += new System.EventHandler( this.onlineButton_Click );
            // 
            // offlineButton
            // 
            resources.ApplyResources( this.offlineButton, "offlineButton" );
            this.offlineButton.Name = "offlineButton";
            this.offlineButton.UseVisualStyleBackColor = true;
            this.offlineButton.Click += new System.EventHandler( this.offlineButton_Click );
            // 
            // groupLabel
            // 
            resources.ApplyResources( this.groupLabel, "groupLabel" );
            this.groupLabel.Name = "groupLabel";
            // 
            // storageDirectoryLabel
            // 
            resources.ApplyResources( this.storageDirectoryLabel, "storageDirectoryLabel" );
            this.storageDirectoryLabel.Name = "storageDirectoryLabel";
            // 
            // statusLabel
            // 
            resources.ApplyResources( this.statusLabel, "statusLabel" );
            this.statusLabel.Name = "statusLabel";
            // 
            // groupComboBox
            // 
            resources.ApplyResources( this.groupComboBox, "groupComboBox" );
            this.groupComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.groupComboBox.FormattingEnabled = true;
            this.groupComboBox.Name = "groupComboBox";
            this.groupComboBox.SelectedIndexChanged += new System.EventHandler( this.groupComboBox_SelectedIndexChanged );
            // 
            // storageDirectoryText
            // 
            resources.ApplyResources( this.storageDirectoryText, "storageDirectoryText" );
            this.storageDirectoryText.Name = "storageDirectoryText";
            this.storageDirectoryText.TextChanged += new System.EventHandler( this.storageDirectoryText_TextChanged );
            // 
            // statusText
            // 
            resources.ApplyResources( this.statusText, "statusText" );
            this.statusText.Name = "statusText";
            this.statusText.ReadOnly = true;
            // 
            // layoutDialogButtons
            // 
            resources.ApplyResources( this.layoutDialogButtons, "layoutDialogButtons" );
            this.tableLayoutPanel1.SetColumnSpan( this.layoutDialogButtons, 2 );
            this.layoutDialogButtons.Controls.Add( this.helpButton );
            this.layoutDialogButtons.Controls.Add( this.applyButton );
            this.layoutDialogButtons.Controls.Add( this.cancelButton );
            this.layoutDialogButtons.Controls.Add( this.okButton );
            this.layoutDialogButtons.Name = "layoutDialogButtons";
            // 
            // helpButton
            // 
            resources.ApplyResources( this.helpButton, "helpButton" );
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler( this.helpButton_Click );
            // 
            // applyButton
            // 
            resources.ApplyResources( this.applyButton, "applyButton" );
            this.applyButton.Name = "applyButton";
            this.applyButton.UseVisualStyleBackColor = true;
            this.applyButton.Click += new System.EventHandler( this.applyButton_Click );
            // 
            // layoutResourceButtons
            // 
            resources.ApplyResources( this.layoutResourceButtons, "layoutResourceButtons" );
            this.layoutResourceControls.SetColumnSpan( this.layoutResourceButtons, 2 );
            this.layoutResourceButtons.Controls.Add( this.createButton, 0, 0 );
            this.layoutResourceButtons.Controls.Add( this.removeButton, 1, 0 );
            this.layoutResourceButtons.Controls.Add( this.onlineButton, 2, 0 );
            this.layoutResourceButtons.Controls.Add( this.offlineButton, 3, 0 );
            this.layoutResourceButtons.Name = "layoutResourceButtons";
            // 
            // layoutResourceControls
            // 
            resources.ApplyResources( this.layoutResourceControls, "layoutResourceControls" );
            this.layoutResourceControls.Controls.Add( this.storageDirectoryText, 1, 1 );
            this.layoutResourceControls.Controls.Add( this.layoutResourceButtons, 0, 2 );
            this.layoutResourceControls.Controls.Add( this.statusText, 1, 0 );
            this.layoutResourceControls.Controls.Add( this.statusLabel, 0, 0 );
            this.layoutResourceControls.Controls.Add( this.storageDirectoryLabel, 0, 1 );
            this.layoutResourceControls.Name = "layoutResourceControls";
            // 
            // clusterResourceGroup
            // 
            resources.ApplyResources( this.clusterResourceGroup, "clusterResourceGroup" );
            this.tableLayoutPanel1.SetColumnSpan( this.clusterResourceGroup, 2 );
            this.clusterResourceGroup.Controls.Add( this.layoutResourceControls );
            this.clusterResourceGroup.Name = "clusterResourceGroup";
            this.clusterResourceGroup.TabStop = false;
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources( this.tableLayoutPanel1, "tableLayoutPanel1" );
            this.tableLayoutPanel1.Controls.Add( this.groupLabel, 0, 0 );
            this.tableLayoutPanel1.Controls.Add( this.clusterResourceGroup, 0, 1 );
            this.tableLayoutPanel1.Controls.Add( this.groupComboBox, 1, 0 );
            this.tableLayoutPanel1.Controls.Add( this.layoutDialogButtons, 0, 2 );
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // ClusterSetupForm
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources( this, "$this" );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add( this.tableLayoutPanel1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ClusterSetupForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler( this.ClusterSetupForm_Load );
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler( this.ClusterSetupForm_HelpRequested );
            this.layoutDialogButtons.ResumeLayout( false );
            this.layoutResourceButtons.ResumeLayout( false );
            this.layoutResourceControls.ResumeLayout( false );
            this.layoutResourceControls.PerformLayout();
            this.clusterResourceGroup.ResumeLayout( false );
            this.clusterResourceGroup.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout( false );
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout( false );
            this.PerformLayout();

		}

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button createButton;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button onlineButton;
		private System.Windows.Forms.Button offlineButton;
		private System.Windows.Forms.Label groupLabel;
		private System.Windows.Forms.Label storageDirectoryLabel;
		private System.Windows.Forms.Label statusLabel;
		private System.Windows.Forms.ComboBox groupComboBox;
		private System.Windows.Forms.TextBox storageDirectoryText;
		private System.Windows.Forms.TextBox statusText;
		private System.Windows.Forms.FlowLayoutPanel layoutDialogButtons;
		private System.Windows.Forms.Button helpButton;
		private System.Windows.Forms.Button applyButton;
		private System.Windows.Forms.TableLayoutPanel layoutResourceButtons;
		private System.Windows.Forms.TableLayoutPanel layoutResourceControls;
		private System.Windows.Forms.GroupBox clusterResourceGroup;

		#endregion
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		private Cluster _cluster;

		private Timer _refreshTimer;
		/// <summary>
		/// Decides whether OK and Apply call UpdateStorageDirectory when a Maestro resource already
		/// exists.
		/// </summary>
		private bool storageDirectoryChanged;
	}
}
