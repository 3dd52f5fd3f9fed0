/*
 * Code-behind for the main window of an Ember+ viewer. It keeps a list of endpoints that are shown
 * as the roots of a tree. Each endpoint is opened at startup, and a 5-second timer reopens closed
 * ones and sends keep-alives. Expanding a tree node requests its directory, and collapsing a node
 * unsubscribes it. Detail handlers set parameter values, toggle subscriptions and invoke
 * functions, using dialogs. Window layout, endpoints and toggle states are read from
 * ApplicationSettings in the constructor and written back in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using EmberPlusView.Dialogs;
using EmberPlusView.Extensions;
using EmberPlusView.Model;
using EmberPlusView.Model.Serialization;
using EmberPlusView.Remote;
using EmberPlusView.Settings;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Gui.Wpf;
using Lanrotor.Common.Gui.Wpf.Extensions;
using Lanrotor.Common.Types;

namespace EmberPlusView
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Newest entry first, capped at MaximumNotificationAmount by PushNotification, and bound
		/// to notificationList.
		/// </summary>
		private readonly ObservableCollection<UserNotification> _notifications;
		/// <summary>
		/// Bound as glowTree's ItemsSource, walked by the timer and by the global toggles, and
		/// written back to settings when the window closes.
		/// </summary>
		private readonly ObservableCollection<Endpoint> _endpoints;
		/// <summary>
		/// Fires ConnectTimer_Tick every 5 seconds on the dispatcher, at background priority.
		/// </summary>
		private readonly DispatcherTimerTick _connectTimer;
		/// <summary>
		/// Holds the current search results; SearchTreeItem rebuilds its candidate roots only when
		/// IsModified is set.
		/// </summary>
		private readonly SearchState _searchState;

		/// <summary>
		/// Argument strings from the last confirmed invoke dialog. They are offered again only if
		/// no invocation is selected and the next function has the same argument count.
		/// </summary>
		private readonly List<string> _cachedInvocationArguments = new List<string>();
		/// <summary>
		/// Directory field mask given to every endpoint made by CreateEndpoint and pushed to
		/// existing endpoints when a property-flag radio changes.
		/// </summary>
		private Ember.Dtd.Glow.DirFieldMask _queryProperties = Ember.Dtd.Glow.DirFieldMask.All;

		/// <summary>
		/// Tracked by the tree's selected and unselected events; its DataContext is either an
		/// Endpoint or an ElementBase.
		/// </summary>
		private TreeViewItem _selectedTreeItem;
		/// <summary>
		/// Invocation picked in the invocations tree; its argument values take priority as the
		/// invoke dialog's defaults.
		/// </summary>
		private Invocation _selectedInvocation;
		
		private const int MaximumNotificationAmount = 100;

		public MainWindow()
		{
			InitializeComponent();

			var assemblyVersion = GetType().Assembly.GetName().Version;

			var settings = ApplicationSettings.Instance;
			Title = $@"Ember+ Viewer v{assemblyVersion} - GlowDTD v2.40";
			
			// Must exist before the first PushNotification call below.
			_notifications = new ObservableCollection<UserNotification>();
			_connectTimer = new DispatcherTimerTick(this, TimeSpan.FromSeconds(5), ConnectTimer_Tick, DispatcherPriority.Background, true);

			_searchState = new SearchState(this);
			
			// Each saved host and port goes through CreateEndpoint, so it gets the current query
			// mask and the saved sort order.
			_endpoints = new ObservableCollection<Endpoint>(settings.Endpoints.Select(endPoint => 
				CreateEndpoint(endPoint.HostName, endPoint.Port)));

			PushNotification(new UserNotification($"EmberPlusView v{assemblyVersion} started", UserNotificationKind.Info));

			foreach (var endpoint in _endpoints)
			{
				endpoint.Open();
			}

			PushNotification(new UserNotification($"{_endpoints.Count} EndPoints created", UserNotificationKind.Info));

			glowTree.ItemsSource = _endpoints;
			notificationList.ItemsSource = _notifications;

			keepAliveButton.IsChecked = settings.IsKeepAliveEnabled;
			showDescriptionButton.IsChecked = settings.IsDescriptionShownInTree;
			clearTreeButton.IsChecked = settings.IsTreeClearedOnDisconnect;

			// A saved sort order that passes IsVisible is reselected; otherwise the first combo
			// entry is used.
			if (settings.SortOrder.IsVisible())
			{
				orderComboBox.SelectedItem = settings.SortOrder;
			}
			else
			{
				orderComboBox.SelectedIndex = 0;
			}

			// Restore the main window size and position.
			Left = settings.MainWindowLeft;
			Top = settings.MainWindowTop;
			Width = settings.MainWindowWidth;
			Height = settings.MainWindowHeight;
			// The state is stored as an int and cast back to the enum.
			WindowState = (WindowState)settings.MainWindowState;

			var mainWindowColumnWidths = settings.MainWindowColumnWidths;
			var mainWindowRowHeights = settings.MainWindowRowHeights;

			leftColumn.Width = mainWindowColumnWidths.Item1;
			rightColumn.Width = mainWindowColumnWidths.Item2;
			topRow.Height = mainWindowRowHeights.Item1;
			bottomRow.Height = mainWindowRowHeights.Item2;

			KeyDown += MainWindow_KeyDown;
			findTextBox.KeyDown += FindTextBox_KeyDown;
		}

		/// <summary>
		/// The base call runs first so that Closing handlers can cancel; settings are saved only
		/// when the close goes ahead.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			if (!e.Cancel)
			{
				// Save application settings.
				var settings = ApplicationSettings.Instance;

				var endpointSettings = _endpoints.Select(endpoint => 
					new EndpointSettings { HostName = endpoint.Host, Port = endpoint.Port });

				// Clearing first replaces the saved list instead of appending to it; the lazy
				// Select reads _endpoints, not the list being cleared.
				settings.Endpoints.Clear();
				settings.Endpoints.AddRange(endpointSettings);

				// Save the main window size and position.
				var currentWindowState = WindowState;

				// A minimized state is not stored, so the previously saved state is kept for the
				// next start.
				if (currentWindowState != WindowState.Minimized)
				{
					settings.MainWindowState = (int)currentWindowState;
				}

				// Bounds are stored only in the normal state, so closing while maximized or
				// minimized keeps the last normal position and size.
				if (currentWindowState == WindowState.Normal)
				{
					settings.MainWindowLeft = Left;
					settings.MainWindowTop = Top;
					settings.MainWindowWidth = Width;
					settings.MainWindowHeight = Height;
				}

				settings.MainWindowColumnWidths = Tuple.Create(leftColumn.Width, rightColumn.Width);
				settings.MainWindowRowHeights = Tuple.Create(topRow.Height, bottomRow.Height);
			}
		}

		private void PushNotification(UserNotification notification)
		{
			// The newest notification goes to index 0. Only one is added per call, so removing the
			// last (oldest) item holds the count at 100: the 101st insert drops index 100.
			_notifications.Insert(0, notification);

			if (_notifications.Count > MaximumNotificationAmount)
			{
				_notifications.RemoveAt(_notifications.Count - 1);
			}
		}

		private Endpoint CreateEndpoint(string hostName, int port)
		{
			// Endpoint traffic is logged to the console only when the volatile console-log setting
			// is on; otherwise null is passed.
			var consoleLogger = ApplicationSettings.Volatile.IsConsoleLogEnabled ? Console.Out : null;

			var endpoint = new Endpoint(hostName, port, Dispatcher, consoleLogger);
			endpoint.QueryProperties = _queryProperties;

			endpoint.Root.SortOrder = SortOrder.Parse(ApplicationSettings.Instance.SortOrder);

			return endpoint;
		}

		/// <summary>
		/// The selection may be an element or an endpoint; an endpoint exports its Root. With
		/// nothing exportable selected, no dialog is shown. Only IOException is caught and shown;
		/// other exceptions from the export propagate.
		/// </summary>
		private void ExportGlowTree(Action<ElementBase, Stream> export, string fileExtension)
		{
			ElementBase element = null;

			if (glowTree.SelectedItem is ElementBase)
			{
				element = glowTree.SelectedItem as ElementBase;
			}
			else
			{
				var endpoint = glowTree.SelectedItem as Endpoint;
				element = endpoint?.Root;
			}

			if (element != null)
			{
				var dialog = new Microsoft.Win32.SaveFileDialog
				{
					FileName = element.Endpoint.Host,
					DefaultExt = fileExtension,
					Filter = $@"*.{fileExtension}|*.{fileExtension}"
				};

				if (dialog.ShowDialog(this) == true)
				{
					try
					{
						using (var stream = dialog.OpenFile())
						{
							export(element, stream);
						}
					}
					catch (IOException ex)
					{
						MessageBox.Show(ex.Message);
					}
				}
			}
		}
		
		/// <summary>
		/// Candidates are rebuilt only after the search was modified. With no tree item selected,
		/// all endpoint roots are searched; otherwise only the root of the selected item's endpoint
		/// is. A DataContext that is neither type leaves the list empty.
		/// </summary>
		private void SearchTreeItem(bool searchNext)
		{
			if (_searchState.IsModified)
			{
				var searchElements = new List<ElementBase>();

				if (_selectedTreeItem == null)
				{
					searchElements.AddRange(_endpoints.Select(endpoint => endpoint.Root));
				}
				else
				{
					var endpoint = _selectedTreeItem.DataContext as Endpoint;

					if (endpoint != null)
					{
						searchElements.Add(endpoint.Root);
					}
					else
					{
						var element = _selectedTreeItem.DataContext as ElementBase;

						if (element != null)
						{
							searchElements.Add(element.Endpoint.Root);
						}
					}
				}

				_searchState.SearchFor(searchElements);
			}

			// Selecting a match needs its endpoint and every ancestor expanded, or the node would
			// stay hidden in a collapsed branch.
			Action<ElementBase> selectFound = found =>
			{
				found.Endpoint.IsExpanded = true;
				found.IsSelected = true;

				ExpandPath(found);
			};

			if (searchNext)
			{
				_searchState.GetNext(selectFound);
			}
			else
			{
				_searchState.GetPrevious(selectFound);
			}
		}

		/// <summary>
		/// Walks Parent links up to null, expanding the starting node itself as well as each
		/// ancestor.
		/// </summary>
		private void ExpandPath(ElementBase node)
		{
			while (node != null)
			{
				node.IsExpanded = true;
				node = node.Parent;
			}
		}
		
		/// <summary>
		/// Closed or errored endpoints are reopened on every tick. Connected or valid endpoints get
		/// a keep-alive request when enabled and at least 4000 ms have passed since their last
		/// traffic. For example, traffic 4500 ms ago sends one, but 3000 ms ago does not. Any other
		/// port state is left alone.
		/// </summary>
		private void ConnectTimer_Tick(object sender, EventArgs e)
		{
			var tickCount = Environment.TickCount;

			// Try to reconnect if not connected - eg if the server is restarted or if a cable is connected after a while.
			foreach (var endpoint in _endpoints)
			{
				var portState = endpoint.PortState;
				
				if (portState == PortState.Closed || portState == PortState.Error)
				{
					endpoint.Open();
				}
				else if (portState == PortState.Connected || portState == PortState.Valid)
				{
					var settings = ApplicationSettings.Instance;

					if (settings.IsKeepAliveEnabled)
					{
						// There has not been any traffic recently...
						var tick = tickCount - endpoint.LastTrafficTicks;

						if (tick >= 4000)
						{
							endpoint.RequestKeepAliveRequest();
						}
					}
				}
			}
		}

		private void PropertyFlagsRadio_Checked(object sender, RoutedEventArgs e)
		{
			// A sender matching none of the four radios leaves the mask unchanged but still pushes
			// it to the endpoints.
			if (sender == propertyFlagsAllRadio)
			{
				_queryProperties = Ember.Dtd.Glow.DirFieldMask.All;
			}
			else if (sender == propertyFlagsIdentRadio)
			{
				_queryProperties = Ember.Dtd.Glow.DirFieldMask.Identifier;
			}
			else if (sender == propertyFlagsValueRadio)
			{
				_queryProperties = Ember.Dtd.Glow.DirFieldMask.Value;
			}
			else if (sender == propertyFlagsSparseRadio)
			{
				_queryProperties = Ember.Dtd.Glow.DirFieldMask.Sparse;
			}

			// Radios set in XAML can raise Checked during InitializeComponent, before _endpoints
			// is assigned.
			if (_endpoints != null)
			{
				foreach (var endpoint in _endpoints)
				{
					endpoint.QueryProperties = _queryProperties;
				}
			}
		}
		
		private void ClearTreeButton_Checked(object sender, RoutedEventArgs e)
		{
			var settings = ApplicationSettings.Instance;
			// A null IsChecked (indeterminate) is stored as false; the same applies to the two
			// handlers below.
			settings.IsTreeClearedOnDisconnect = clearTreeButton.IsChecked ?? false;
		}

		private void ShowDescriptionButton_Checked(object sender, RoutedEventArgs e)
		{
			var settings = ApplicationSettings.Instance;
			settings.IsDescriptionShownInTree = showDescriptionButton.IsChecked ?? false;
		}

		private void KeepAliveButton_Checked(object sender, RoutedEventArgs e)
		{
			var settings = ApplicationSettings.Instance;
			settings.IsKeepAliveEnabled = keepAliveButton.IsChecked ?? false;
		}
		
		private void AutoQueryDirectoryButton_Checked(object sender, RoutedEventArgs e)
		{
			// Applied to the endpoints that exist now; CreateEndpoint does not set
			// AutoQueryDirectory.
			var isChecked = autoQueryDirectoryButton.IsChecked ?? false;

			foreach (var endpoint in _endpoints)
			{
				endpoint.AutoQueryDirectory = isChecked;
			}
		}

		private void CreateEndPointMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var endPointDialog = new EndPointDialog { Owner = this };

			if (endPointDialog.ShowDialog() == true)
			{
				var endpoint = CreateEndpoint(endPointDialog.HostName, endPointDialog.Port);

				_endpoints.Add(endpoint);
				// Opened immediately rather than waiting for the next timer tick.
				endpoint.Open();

				var message = $"Endpoint {endPointDialog.HostName}:{endPointDialog.Port} created";
				PushNotification(new UserNotification(message, UserNotificationKind.Info));
			}
		}

		#region Glow Tree Events
		/// <summary>
		/// OriginalSource is the item actually expanded, since the routed event also passes through
		/// its ancestors. Elements request their own directory unless they are templates; endpoint
		/// items request the root directory.
		/// </summary>
		private void GlowTree_TreeItemExpanded(object sender, RoutedEventArgs e)
		{
			var item = e.OriginalSource as TreeViewItem;

			if (item != null)
			{
				var element = item.DataContext as ElementBase;
				var endpoint = element != null ? element.Endpoint : item.DataContext as Endpoint;

				if (element != null)
				{
					if (!element.IsTemplate)
					{
						element.RequestGetDirectory(endpoint);
					}
				}
				else
				{
					endpoint?.RequestGetDirectory();
				}
			}
		}

		/// <summary>
		/// Only non-template, non-parameter elements are unsubscribed by path; endpoint items and
		/// parameters are left subscribed.
		/// </summary>
		private void GlowTree_TreeItemCollapsed(object sender, RoutedEventArgs e)
		{
			var item = e.OriginalSource as TreeViewItem;

			if (item != null)
			{
				var element = item.DataContext as ElementBase;
				var endpoint = element != null ? element.Endpoint : item.DataContext as Endpoint;

				if (endpoint != null && element != null && !element.IsTemplate && !(element is Parameter))
				{
					// Unsubscribe to parameters on collapsed tree nodes.
					endpoint.RequestUnsubscribe(element.Path);
				}
			}
		}

		private void GlowTree_TreeItemSelected(object sender, RoutedEventArgs e)
		{
			_selectedTreeItem = e.OriginalSource as TreeViewItem;
		}

		private void GlowTree_TreeItemUnselected(object sender, RoutedEventArgs e)
		{
			_selectedTreeItem = null;
		}

		/// <summary>
		/// Selects the tree item under the pointer, so the context menu acts on the clicked node
		/// rather than on the previous selection.
		/// </summary>
		private void GlowTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Select node on right mouse click.
			var visual = e.OriginalSource as Visual;
			var item = visual.FindVisualParent<TreeViewItem>();

			if (item != null)
			{
				item.IsSelected = true;
			}
		}

		/// <summary>
		/// Remove and disconnect apply only to endpoints, and copy only to parameters.
		/// </summary>
		private void GlowTree_ContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			var selectedItem = glowTree.SelectedItem;
			var isEndpoint = selectedItem is Endpoint;

			removeEndpointMenuItem.IsEnabled = isEndpoint;
			disconnectEndpointTreeMenuItem.IsEnabled = isEndpoint;

			copyValueMenuTreeItem.IsEnabled = selectedItem is Parameter;
		}

		private void ClearEndPointTreeMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (_selectedTreeItem != null)
			{
				var endpoint = _selectedTreeItem.DataContext as Endpoint;
				// For an endpoint item its Root is cleared; for an element, the element itself.
				var element = endpoint != null ? endpoint.Root : _selectedTreeItem.DataContext as ElementBase;

				if (element != null)
				{
					// The item is collapsed before its subnodes are dropped.
					_selectedTreeItem.IsExpanded = false;
					element.ClearSubnodes();
				}
			}
		}

		private void ExportTreeMenuItemAsBER_Click(object sender, RoutedEventArgs e)
		{
			ExportGlowTree((element, stream) => GlowBerExporter.ToBer(element, stream), "EmBER");
		}

		private void ExportTreeMenuItemAsXML_Click(object sender, RoutedEventArgs e)
		{
			ExportGlowTree((element, stream) => GlowXmlExporter.ToXml(element, stream), "xml");
		}

		private void DisconnectEndPointTreeMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (glowTree.SelectedItem is Endpoint)
			{
				var endpoint = glowTree.SelectedItem as Endpoint;
				endpoint.Close();
				
				PushNotification(new UserNotification($"Endpoint {endpoint.PathAsString} closed", UserNotificationKind.Info));
			}
		}

		private void RemoveEndPointMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (glowTree.SelectedItem is Endpoint)
			{
				var endpoint = glowTree.SelectedItem as Endpoint;

				// Closed before removal; leaving _endpoints also stops the timer from reopening it
				// and drops it from the settings saved on close.
				endpoint.Close();
				_endpoints.Remove(endpoint);

				PushNotification(new UserNotification($"EndPoint {endpoint.PathAsString} removed", UserNotificationKind.Info));
			}
		}

		private void CopyValueItem_Click(object sender, RoutedEventArgs e)
		{
			var parameter = glowTree.SelectedItem as Parameter;

			// Copies only when the parameter's display value passes IsVisible.
			if (parameter != null && parameter.DisplayValue.IsVisible())
			{
				Clipboard.SetText(parameter.DisplayValue);
			}
		}
		#endregion

		#region Detail Events
		/// <summary>
		/// Only the first added entry counts. It must have an integer type; its string value is
		/// parsed as a long, for example "3" becomes Variant(3), and sent as the new value of the
		/// selected parameter.
		/// </summary>
		private void EnumerationListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Change parameter value on enumeration selection.
			if (e.AddedItems?.Count > 0)
			{
				var selectedItem = e.AddedItems[0] as ElementProperty;

				if (selectedItem != null && selectedItem.Type.HasValue && selectedItem.Type.Value.IsInteger())
				{
					var parameter = _selectedTreeItem.DataContext as Parameter;
						
					if (parameter != null)
					{
						var variant = new Variant(long.Parse(selectedItem.ValueAsString));
						parameter.Endpoint.RequestSetParameter(parameter.Path, variant);
					}
				}
			}
		}

		/// <summary>
		/// The dialog is seeded with the parameter's identifier and current value; a parameter with
		/// a null Value opens no dialog.
		/// </summary>
		private void ChangeValueButton_Click(object sender, RoutedEventArgs e)
		{
			var parameter = glowTree.SelectedItem as Parameter;

			if (parameter != null)
			{
				var value = parameter.Value;

				if (value != null)
				{
					var valueDialog = new ValueDialog
					{
						Owner = this,
						Argument = new ArgumentItem(parameter.Identifier, parameter.Value)
					};

					if (valueDialog.ShowDialog() == true)
					{
						parameter.Endpoint.RequestSetParameter(parameter.Path, valueDialog.Argument.AsVariant());
					}
				}
			}
		}
		
		/// <summary>
		/// The local flag is flipped before the request is sent, so the UI reflects the new state
		/// at once.
		/// </summary>
		private void SubscribeButton_Click(object sender, RoutedEventArgs e)
		{
			// Invert subscription state.
			var parameter = glowTree.SelectedItem as Parameter;

			if (parameter != null)
			{
				if (parameter.IsSubscribed)
				{
					parameter.IsSubscribed = false;
					parameter.Endpoint.RequestUnsubscribe(parameter.Path);
				}
				else
				{
					parameter.IsSubscribed = true;
					parameter.Endpoint.RequestSubscribe(parameter.Path);
				}
			}
		}
		
		/// <summary>
		/// A function with no arguments is invoked with null arguments and no dialog, and
		/// cancelling the dialog skips the invoke. If the argument count does not match the cache,
		/// the cache is cleared and the dialog opens without defaults.
		/// </summary>
		private void InvokeButton_Click(object sender, RoutedEventArgs e)
		{
			var function = glowTree.SelectedItem as Function;

			if (function != null)
			{
				var success = true;
				Variant[] arguments = null;

				if (!function.Arguments.IsNullOrEmpty())
				{
					var cachedValues = new List<string>();

					// Get the last used arguments for this function.
					if (_selectedInvocation != null)
					{
						cachedValues.AddRange(_selectedInvocation.Arguments.Select(argument => argument.ValueAsString));
					}
					else if (function.Arguments.Count() == _cachedInvocationArguments.Count)
					{
						cachedValues.AddRange(_cachedInvocationArguments);
					}
					else
					{
						_cachedInvocationArguments.Clear();
					}

					var invokeDialog = new InvokeDialog(function.Arguments, cachedValues.ToArray()) { Owner = this };

					// Get new arguments.
					success = invokeDialog.ShowDialog() == true;

					if (success)
					{
						arguments = invokeDialog.GetArgumentValues();

						// Cache this function invocation for next time.
						_cachedInvocationArguments.Clear();
						// Null argument values are left out, so the cache can end up shorter than
						// the argument list; the next invoke then sees a count mismatch and clears
						// it.
						_cachedInvocationArguments.AddRange(arguments.Where(argument => argument != null).Select(argument => argument.ToString()));
					}
				}

				if (success)
				{
					function.Invoke(arguments);
				}
			}
		}

		/// <summary>
		/// Selecting a result resolves its invocation by matching id among the selected function's
		/// invocations; any other item clears the selection.
		/// </summary>
		private void InvocationsTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			var treeView = e.OriginalSource as TreeView;

			if (treeView != null)
			{
				var item = treeView.SelectedItem;

				if (item is Invocation)
				{
					_selectedInvocation = item as Invocation;
				}
				else if (item is InvocationResult)
				{
					var invocationId = (item as InvocationResult).Identifier;
					
					var function = glowTree.SelectedItem as Function;
					_selectedInvocation = function?.Invocations.FirstOrDefault(invocation => invocation.InvocationId == invocationId);
				}
				else
				{
					_selectedInvocation = null;
				}
			}
		}
		#endregion

		#region Search
		private void MainWindow_KeyDown(object sender, KeyEventArgs e)
		{
			// F3 - Find next/previous.
			if (e.Key == Key.F3)
			{
				// Shift+F3 searches backwards and plain F3 forwards.
				if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
				{
					SearchTreeItem(false);
				}
				else
				{
					SearchTreeItem(true);
				}
			}
		}

		private void FindTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			// Return in the find box searches forwards.
			if (e.Key == Key.Return)
			{
				SearchTreeItem(true);
			}
		}

		private void FindNextButton_Click(object sender, RoutedEventArgs e)
		{
			SearchTreeItem(true);
		}

		private void FindPreviusButton_Click(object sender, RoutedEventArgs e)
		{
			SearchTreeItem(false);
		}
		#endregion

		private void OrderComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems?.Count > 0)
			{
				var selectedItem = e.AddedItems[0] as string;
				
				var previousOrder = selectedItem;
				var settings = ApplicationSettings.Instance;

				// The order is saved and re-parsed for each endpoint root only when the choice
				// differs from the saved sort order.
				if (settings.SortOrder != previousOrder)
				{
					settings.SortOrder = selectedItem;

					foreach (var endpoint in _endpoints)
					{
						endpoint.Root.SortOrder = SortOrder.Parse(selectedItem);
					}
				}
			}
		}

		private void ValueTextShowHideButton_Click(object sender, RoutedEventArgs e)
		{
			var button = sender as Button;

			if (button != null)
			{
				var label = button.Content as string;

				// Only the two known labels are swapped; any other content is left as it is.
				switch (label)
				{
					case "Hide Contents":
						button.Content = "Show Contents";
						break;

					case "Show Contents":
						button.Content = "Hide Contents";
						break;
				}
			}
		}
	}
}
