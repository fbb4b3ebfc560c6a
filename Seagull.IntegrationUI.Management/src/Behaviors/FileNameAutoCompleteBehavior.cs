/*
 * Adds path auto-completion to a DevExpress ComboBoxEdit by filling its dropdown with folder and
 * file paths as the user types. On each key release, if the text before the caret ends in a
 * separator and differs from the last listed directory, a background task lists that directory (or
 * the share names of a UNC server root) and then, on the UI thread, sets the items and opens the
 * popup. Otherwise the current items are narrowed by prefix. One cancellation token source is
 * shared between refreshes: each new listing cancels the previous one, and cancelled results are
 * dropped. Auto-completion is enabled for local and librarian file systems, and when no file
 * system is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using Seagull.Framework.Logging;
using Seagull.Framework.Utility;
using Seagull.Repository;
using Seagull.Repository.FileTargets;
using Seagull.Wpf.Interactivity.Behaviors;
using Path = System.IO.Path;

namespace Seagull.IntegrationUI.Management.Behaviors
{
	class FileNameAutoCompleteBehavior : BehaviorBase<ComboBoxEdit>
	{

		#region Dependency Properties and CLR Property Wrappers

		/// <summary>
		/// FileSystem
		/// </summary>
		public static readonly DependencyProperty FileSystemProperty =
			DependencyProperty.Register("FileSystem", typeof(FileSystem), typeof(FileNameAutoCompleteBehavior), new PropertyMetadata(null));

		public FileSystem FileSystem
		{
			get { return (FileSystem)GetValue(FileSystemProperty); }
			set { SetValue(FileSystemProperty, value); }
		}

		/// <summary>
		/// FoldersOnly
		/// </summary>
		public static readonly DependencyProperty FoldersOnlyProperty =
			DependencyProperty.Register("FoldersOnly", typeof(bool), typeof(FileNameAutoCompleteBehavior),
			 new PropertyMetadata(false));

		public bool FoldersOnly
		{
			get { return (bool)GetValue(FoldersOnlyProperty); }
			set { SetValue(FoldersOnlyProperty, value); }
		}

		#endregion

		/// <summary>
		/// Last directory that was listed, so the same folder is not listed again on every key. It
		/// is reset when the text is cleared or the list is narrowed, so the next separator lists
		/// the folder again.
		/// </summary>
		private string _currentDirectory = string.Empty;
		private CancellationTokenSource _tokenSource;
		private Task _findFilesTask;

		#region Properties

		private ComboBoxEdit AssociatedComboBox
		{
			get { return AssociatedObject; }
		}

		/// <summary>
		/// Created on demand. RefreshFileNames disposes and nulls the source when it cancels, so
		/// the next read creates a fresh, uncancelled token.
		/// </summary>
		private CancellationToken CancelToken
		{
			get
			{
				if (_tokenSource == null) _tokenSource = new CancellationTokenSource();
				return _tokenSource.Token;
			}
		}

		private RepositorySettings RepositorySettings
		{
			get
			{
				if (FileSystem == null) return null;
				return FileSystem.Settings;
			}
		}

		#endregion

		public override void OnConnectHandlers()
		{
			base.OnConnectHandlers();

			if (AssociatedComboBox == null)
			{
				throw new InvalidOperationException(
					"This behavior only works for DevExpress.Xpf.Editors.ComboBoxEdit");

			}
			AssociatedComboBox.ImmediatePopup = true;
			AssociatedComboBox.KeyUp += OnKeyUp;
			AssociatedComboBox.PopupContentSelectionChanged += OnPopupContentSelectionChanged;
			AssociatedComboBox.PopupClosed += OnPopupClosed;
		}

		/// <summary>
		/// Left empty; the handlers are removed in OnDetaching instead.
		/// </summary>
		public override void OnDisconnectHandlers()
		{ }

		protected override void OnDetaching()
		{
			AssociatedComboBox.PopupClosed -= OnPopupClosed;
			AssociatedComboBox.PopupContentSelectionChanged -= OnPopupContentSelectionChanged;
			AssociatedComboBox.KeyUp -= OnKeyUp;
			base.OnDetaching();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == FileSystemProperty)
			{
				// Stale items from the previous file system are cleared. AutoComplete stays on
				// only for a supported file system or null.
				AssociatedComboBox.AutoComplete = IsValidFileSystem(e.NewValue as FileSystem);
				AssociatedComboBox.ItemsSource = null;
			}
		}

		#region Event Handlers

		private void OnPopupContentSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (e.AddedItems != null && e.AddedItems.Count > 0)
				AssociatedComboBox.SelectedItem = e.AddedItems[0];
		}

		/// <summary>
		/// Clears any selection and puts the caret at the end, so typing continues after the chosen
		/// path.
		/// </summary>
		private void OnPopupClosed(object sender, ClosePopupEventArgs e)
		{
			AssociatedComboBox.Select(0, 0);
			AssociatedComboBox.CaretIndex = AssociatedComboBox.Text.Length;
		}

		private void OnKeyUp(object sender, KeyEventArgs e)
		{

			if (!IsValidFileSystem(FileSystem))
			{
				return;
			}

			// Navigation keys, including PageUp and PageDown (Prior and Next), are ignored so that
			// moving through the popup does not filter or refresh it.
			if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Prior ||
				e.Key == Key.Next)
			{
				return;
			}

			if (String.IsNullOrEmpty(AssociatedComboBox.Text))
			{
				AssociatedComboBox.ItemsSource = null;
				AssociatedComboBox.ClosePopup();
				_currentDirectory = String.Empty;
				return;
			}

			// Only the text left of the selection start counts, so a selected trailing part is
			// ignored.
			string currentPath = AssociatedComboBox.Text.Substring(0, AssociatedComboBox.SelectionStart);
			// With no file system or a local one this is the backslash on Windows; other file
			// systems use '/'.
			string separator = (FileSystem != null && (!(FileSystem is LocalFileSystem))) ? Path.AltDirectorySeparatorChar.ToString() : Path.DirectorySeparatorChar.ToString();

			if (currentPath.EndsWith(separator))
			{
				if (FileSystem is LibrarianFileSystem)
				{
					if (!Seagull.Repository.Path.HasLibPrefix(currentPath) &&
						!"lib://".StartsWith(currentPath, StringComparison.CurrentCultureIgnoreCase))
						currentPath = String.Format("lib://{0}", currentPath.TrimStart(new char[] { '/' }));
				}

				if (!currentPath.Equals(_currentDirectory))
				{
					RefreshFileNames(currentPath);
					_currentDirectory = currentPath;
				}
			}
			else
			{
				var items = AssociatedComboBox.ItemsSource as IEnumerable<string>;
				if (items != null)
				{
					// The list is replaced only when the match count lies strictly between 0 and
					// the full count. No match keeps the old list, and a full match leaves it
					// unchanged. For example, with "C:\a\x1" and "C:\a\y1", typing "C:\a\x" leaves
					// one item.
					var list = items.Where(item => item.StartsWith(currentPath, StringComparison.CurrentCultureIgnoreCase))
						.OrderBy(item => item);
					var count = list.Count();
					if (list != null && count > 0 && count < items.Count())
					{
						AssociatedComboBox.ItemsSource = list;
						_currentDirectory = String.Empty;
					}
				}
			}
		}

		#endregion

		private void RefreshFileNames(string directoryPath)
		{
			// Returns unless the path ends in a separator and IsValidPath accepts it. With no
			// FileSystem set, IsValidPath is false, so nothing is listed.
			if (!directoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
				!directoryPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				return;
			}

			if (!IsValidPath(directoryPath))
			{
				return;
			}

			// Cancels the previous listing, waits at most 10 ms for it, then discards its source
			// so CancelToken makes a new one.
			if (_tokenSource != null && _findFilesTask != null)
			{
				_tokenSource.Cancel();
				_findFilesTask.Wait(10);
				_tokenSource.Dispose();
				_tokenSource = null;
			}

			// These values are read here, on the UI thread, because dependency properties cannot
			// be read from the worker task.
			var settings = RepositorySettings;

			bool isFoldersOnly = FoldersOnly;
			var token = CancelToken;
			_findFilesTask = Task.Factory.StartNew(() =>
			{
				// Any exception, such as a malformed Uri or an unreadable folder, is swallowed,
				// and the existing items stay as they are.
				try
				{
					IEnumerable<string> fileNames = null;

					if (directoryPath.StartsWith("file://"))
						directoryPath = directoryPath.Substring("file://".Length);

					var uri = new Uri(directoryPath);
					// For a UNC server root such as \\server\, AbsolutePath is "/", so share names
					// are listed instead of folder contents.
					if (uri.IsUnc && uri.AbsolutePath == "/")
					{
						fileNames = NetworkShareUtility.EnumerateShareNames(directoryPath, NetworkShareUtility.ShareType.Disk).OrderBy(str => str);
					}
					else
					{
						var repository = Repository.Repository.CreateInstance(uri.OriginalString, settings);
						if (isFoldersOnly)
						{
							fileNames = repository.GetFolders(CancelToken).Select(item => item.FullName);
						}
						else
						{
							fileNames =
								repository.GetFolders(CancelToken).Select(item => item.FullName).
								Concat(repository.GetFiles(CancelToken).Select(item => item.FullName)).OrderBy(str => str);
						}
					}
					// Switches back to the UI thread. The token check drops results from a listing
					// that a newer refresh has cancelled.
					Dispatcher.Invoke(new Action(() =>
					{
						if (token.IsCancellationRequested) return;
						AssociatedComboBox.ItemsSource = fileNames;
						AssociatedComboBox.ShowPopup();
					}));

				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// A null file system counts as valid, so the key handler still runs when none is set.
		/// </summary>
		private bool IsValidFileSystem(FileSystem fileSystem)
		{
			return fileSystem == null ||
				fileSystem is LocalFileSystem ||
				fileSystem is LibrarianFileSystem;
		}

		private bool IsValidPath(string path)
		{
			if (FileSystem is LocalFileSystem)
			{
				return true;
			}
			if (FileSystem is LibrarianFileSystem)
			{
				return Seagull.Repository.Path.HasLibPrefix(path);
			}
			return false;
		}
	}
}
