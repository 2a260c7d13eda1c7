/*
 * Signs a user in to the AlnoVel account and outputs that user's non-archived projects. Each solve
 * first checks whether the shared client holds tokens. If it does, the logged-in path reports the
 * user's name and projects, optionally refreshing the user first. If it does not, a true Login
 * input or the pressed flag starts a blocking authentication and then schedules a second solve
 * that lands on the logged-in path. Plugin update and deprecation events show dialogs on the UI
 * thread, and deprecation also logs out. The context menu offers a confirmed logout that triggers
 * a fresh solve.
 */
using Grasshopper.Kernel;

using Rhino;
using Rhino.UI;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using AlnoVel.Core;
using AlnoVel.Core.Utility;

namespace AlnoVel.Grasshopper.Components
{
    public class MELREZA_Login_Component : GH_Component
    {
        #region Properties
        bool UpdateNotified { get; set; } = false;
        #endregion

        #region Public Methods

        protected override System.Drawing.Bitmap Icon => Helpers.GetBitmap(Core.Properties.Resources.Icon_Login_24x24);
        public override Guid ComponentGuid => new Guid("C65791B8-A596-455D-A1C0-AA614B1EF212");

        private ToolStripMenuItem _logoutMenuItem;
        private ToolStripMenuItem _autoRefreshMenuItem;

        /// <summary>
        /// One-shot trigger read by both solve paths and cleared as soon as it is acted on.
        /// </summary>
        internal bool _buttonPressed = false;
        /// <summary>
        /// When true, every logged-in solve refreshes the current user before outputting projects.
        /// </summary>
        internal bool _autoRefresh = false;

        public MELREZA_Login_Component()
          : base("MELREZA_Login", "Login", "Use this component to login to your AlnoVel account.", "AlnoVel", "01 Account")
        {
            _autoRefreshMenuItem = new ToolStripMenuItem("AutoRefresh", null, OnAutoRefreshMenuItemClicked);
            _logoutMenuItem = new ToolStripMenuItem("Logout", null, this.OnLogoutMenuItemClicked);
        }

        public void OnPluginUpdateAvailable(object sender, EventArgs e) {
            // Marshals the dialog onto Rhino's UI thread, whichever thread raises the event.
            RhinoApp.InvokeOnUiThread(new Action(() => {
                Dialogs.ShowMessage("A New version of AlnoVel is available.", "Update available");
            }));
        }

        public void OnPluginDeprecated(object sender, EventArgs args) {
            RhinoApp.InvokeOnUiThread(new Action(() => {
                Dialogs.ShowMessage("The current version of AlnoVel is deprecated.\nPlease update to continue.", "Update to continue");
                Commands.UserLogout(Client.Instance);
            }));
        }

        public void OnBrowserDownloadingEvent(object sender, EventArgs args) {
            Dialogs.ShowMessage("Downloading Browser. This might take a while.", "AlnoVel");
            // Unsubscribes itself, so the message appears once per subscription.
            Commands.BrowserDownloadingEvent -= OnBrowserDownloadingEvent;
        }

        public override void CreateAttributes()
        {
            m_attributes = new MELREZA_Login_Attributes(this);
        }
        #endregion

        #region Protected functions
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            var button = pManager.AddBooleanParameter("Login", "L", "Launches login webpage", GH_ParamAccess.item, false);
            Params.Input[button].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Projects", "P", "List of projects in your account.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Message = String.Empty;
            // Removing before adding keeps exactly one subscription however often the component
            // solves. A plain += would stack handlers and repeat the dialogs.
            Commands.PluginUpdateAvailable -= OnPluginUpdateAvailable;
            Commands.PluginUpdateAvailable += OnPluginUpdateAvailable;

            Commands.PluginDeprecated -= OnPluginDeprecated;
            Commands.PluginDeprecated += OnPluginDeprecated;

            if (Client.Instance.HasTokens())
            {
                HandleLoggedInUser(DA);
                return;
            }

            UpdateNotified = false;
            HandleLoginAttempt(DA);
        }

        private void HandleLoginAttempt(IGH_DataAccess DA) {
            bool button = false;
            // && binds tighter than ||, so this reads (input fetched and true) or the pressed
            // flag. An unconnected input still lets the flag through.
            if (DA.GetData(0, ref button) && button || _buttonPressed) {
                _buttonPressed = false;
                try {
                    // GetAwaiter().GetResult() blocks until the login flow finishes and rethrows
                    // its exception directly, not wrapped in an AggregateException.
                    Task.Run(async () => {
                        // go to login page
                        await Authenticator.AuthenticateAsync2(Client.Instance, "http://localhost:29365/", 3, 10000);
                    }).GetAwaiter().GetResult();
                    // Re-solves 5 ms after the current solution ends. By then tokens exist, so
                    // SolveInstance takes the logged-in path and outputs projects.
                    OnPingDocument().ScheduleSolution(5, delegate (GH_Document doc) { ExpireSolution(true); });
                }
                catch (Exception ex) {
                    Dialogs.ShowMessage(ex.Message, "AlnoVel Error");
                    Message = "ERROR!";
                    // Logging out means the next solve sees no tokens and starts from the login
                    // path again. The rethrow lets Grasshopper mark the component as failed.
                    Client.Instance.UserLogout();
                    throw;
                }
                return;
            }
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Login to continue.");
        }

        private void HandleLoggedInUser(IGH_DataAccess DA) {
            var user = Client.Instance.CurrentUser;
            // Tokens without a user object count as a failed login, and logging out sends the next
            // solve back to the login path.
            if (user == null) {
                Message = "ERROR!";
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Login Failed!");
                Commands.UserLogout(Client.Instance);
                return;
            }
            if (_autoRefresh || _buttonPressed) {
                _buttonPressed = false;
                try {
                    Task.Run(async () => {
                        Client.Instance.RefreshCurrentUser();
                    }).GetAwaiter().GetResult();
                }
                catch (AggregateException aggregateException) {
                    // Flatten unwraps nested aggregates so each underlying failure becomes its own
                    // runtime error. The solve then continues with the user object it already
                    // holds.
                    foreach (var innerException in aggregateException.Flatten().InnerExceptions) {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Login Error: {innerException.Message}");
                    }
                }
            }
            Message = user.Name;
            // Archived projects are dropped, so an account holding only archived projects outputs
            // an empty list.
            var resultProjects = user.Projects.Where((project) => { return !project.Archived; });
            DA.SetDataList(0, resultProjects);
        }

        public void OnAutoRefreshMenuItemClicked(object sender, EventArgs args) {
            _autoRefresh = !_autoRefresh;
            ExpireSolution(true);
        }
        public void OnLogoutMenuItemClicked(object sender, EventArgs args) {
            // Only a Yes answer logs out. The recompute then finds no tokens and shows the login
            // warning.
            if(Dialogs.ShowMessage("Are you sure you want to Logout?", "AlnoVel: Logout?", Rhino.UI.ShowMessageButton.YesNo, Rhino.UI.ShowMessageIcon.Exclamation) == Rhino.UI.ShowMessageResult.Yes) {
                Client.Instance.UserLogout();
                this.ExpireSolution(true);
            }
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            try {
                menu.Items.Add(_logoutMenuItem);
                // Logout is greyed out when there are no tokens to drop.
                _logoutMenuItem.Enabled = Client.Instance.HasTokens();
            }
            catch (Exception _ex) {
                return;
            }
            finally {
                // Runs even after the early return in catch, so the standard menu items are
                // appended after the logout entry.
                base.AppendAdditionalMenuItems(menu);
            }
        }
        #endregion
    }
}
