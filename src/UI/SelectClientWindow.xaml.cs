/*
 * Lists the installed clients for the handler type and stores the chosen client's installation
 * folder in InstallationFolder. Selecting a row enables OK, and either OK or a double-click sets
 * the folder and closes the window. If the window is closed without a choice, the folder stays
 * null, which the caller's Closed handler checks before starting a client.
 */
using System;
using System.Windows;
using com.sap.nw.nwbc.urlhandler.Implementation;
using com.sap.nw.nwbc.urlhandler.Util;
using com.sap.nw.nwbc.util.info;
using com.sap.nw.nwbc.translation.api;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;

namespace com.sap.nw.nwbc.urlhandler.UI
{
	/// <summary>
	/// Interaction logic for SelectClientWindow.xaml
	/// </summary>
	public partial class SelectClientWindow : Window
	{
		public SelectClientWindow(HandlerType type)
		{
			InitializeComponent();
			Title = Translation.Get(NwbcTextID.SH_SELECT_NWBC_VERSION);
			_okButton.Content = Translation.Get(NwbcTextID.SH_OK_BUTTON);
			_listView.SelectionChanged += OnSelectionChanged;
			_okButton.Click += OnOkButtonClick;

			InitListView(type);
		}

		public String InstallationFolder { get; private set; }

		private void InitListView(HandlerType type)
		{
			List<InstalledClient> installedClients = InstalledClient.GetInstalledClients(type);
			// Rows are added only when more than one client exists, matching the condition under
			// which OpenSelectionWindow shows this window.
			if (installedClients.Count > 1)
			{
				foreach (InstalledClient installedClient in installedClients)
				{
					int majorVersion = installedClient.VersionNumber;

					String clientType = "NetWeaver Business Client ";
					// Major versions 6 and above get the newer product label.
					if (majorVersion >= 6)
					{
						clientType = "SAP Business Client ";
					}

					ListViewItem item = new ListViewItem
					{
						Content = clientType + installedClient.Version,
						Tag = installedClient
					};
					item.MouseDoubleClick += OnMouseDoubleClick;
					_listView.Items.Add(item);
				}
			}
		}

		private void OnOkButtonClick(Object sender, RoutedEventArgs e)
		{
			e.Handled = true;
			// This relies on a row being selected, which OnSelectionChanged ensures by enabling OK
			// only then.
			ListViewItem selectedListItem = (ListViewItem) _listView.SelectedItem;
			InstalledClient selectedClient = (InstalledClient) selectedListItem.Tag;
			// Debug builds use the running program's base directory instead of the selected
			// folder; the double-click path below does not.
			if (BasicSystemInformation.IsDebugBuild)
			{
				InstallationFolder = AppDomain.CurrentDomain.BaseDirectory;
			}
			else
			{
				InstallationFolder = selectedClient.InstallationFolder;
			}
			Close();
		}

		private void OnSelectionChanged(Object sender, EventArgs e)
		{
			_okButton.IsEnabled = ((ListView) sender).SelectedItem != null;
		}

		private void OnMouseDoubleClick(Object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			ListViewItem selectedListItem = (ListViewItem)sender;
			InstalledClient selectedClient = (InstalledClient)selectedListItem.Tag;
			InstallationFolder = selectedClient.InstallationFolder;
			Close();
		}
	}
}
