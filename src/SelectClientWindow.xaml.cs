using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using com.sap.nw.nwbc.remoting.implementation;
using com.sap.nw.nwbc.translation.api;
using com.sap.nw.nwbc.urlhandler.Util;
using com.sap.nw.nwbc.util.info;

namespace com.sap.nw.nwbc.urlhandler
{
    /// <summary>
    /// Window to select one of the installed clients.
    /// </summary>
    public partial class SelectClientWindow : Window
    {
        #region ctor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="type">Startup type</param>
        public SelectClientWindow(StartupType type)
        {
            InitializeComponent();
            Title = Translation.Get(NwbcTextID.SH_SELECT_NWBC_VERSION);
            _okButton.Content = Translation.Get(NwbcTextID.SH_OK_BUTTON);
            _listView.SelectionChanged += OnSelectionChanged;
            _okButton.Click += OnOkButtonClick;

            // The handlers are attached before the list is filled. This keeps the OK state in step
            // with any selection made while the items load.
            InitListView(type);
        }

        #endregion

        #region properties

        /// <summary>
        /// The selected instance by the user.
        /// </summary>
        public string InstallationFolder { get; private set; }

        #endregion

        #region methods

        /// <summary>
        /// Initialize list view with information if mulitple NWBC clients are installed
        /// </summary>
        /// <param name="type">Startup type</param>
        private void InitListView(StartupType type)
        {
            List<InstalledClient> installedClients = InstalledClient.GetInstalledClients(type);
            // With one client or none, nothing is listed. The OK button is disabled in XAML, so it
            // never enables, and closing the window leaves InstallationFolder null.
            if (installedClients.Count > 1)
            {
                foreach (InstalledClient client in installedClients)
                {
                    int versionNo = client.VersionNumber;
                    string versionText = "NetWeaver Business Client ";
                    // The product name depends on the major version. For example, "7.70" gives 7,
                    // so the item shows "SAP Business Client 7.70".
                    if (versionNo >= 6)
                    {
                        versionText = "SAP Business Client ";
                    }

                    var item = new ListViewItem
                    {
                        Content = versionText + client.Version,
                        Tag = client
                    };

                    item.MouseDoubleClick += OnMouseDoubleClick;

                    _listView.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Ok button handler. If user clicked on Ok button manually a installation must be select.
        /// </summary>
        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            // OK is enabled only while an item is selected, so SelectedItem is set here. Tag
            // always holds the InstalledClient added in InitListView.
            ListViewItem selectedClient = (ListViewItem)_listView.SelectedItem;
            var client = (InstalledClient)selectedClient.Tag;

            // Debug builds start the client from this executable's own folder instead of the
            // selected installation.
            if (BasicSystemInformation.IsDebugBuild)
            {
                InstallationFolder = System.AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                InstallationFolder = client.InstallationFolder;
            }

            Close();
        }

        /// <summary>
        /// SelectionChanged event handler. The Ok button are enabled if one item from list of clients are selected.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listView = (ListView)sender;
            _okButton.IsEnabled = (listView.SelectedItem != null);
        }

        /// <summary>
        /// Handler for a double click on a client inside list of available clients
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var item = (ListViewItem)sender;

            var client = (InstalledClient)item.Tag;
            // A double-click takes the clicked item directly, without the selection or the OK
            // button.
            InstallationFolder = client.InstallationFolder;

            Close();
        }


        #endregion
    }
}
