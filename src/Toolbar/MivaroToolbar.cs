/*
 * Hosts an Internet Explorer band toolbar that offers a site search box with a search-type
 * selector, menus for viewing and adding to the user's stacks, and an optional partner menu. The
 * constructor builds every item synchronously and fetches the search-type settings, partner feed
 * and version number over HTTP, so the band appears only after those requests finish or fail. Once
 * the browser attaches, each completed page load runs a one-time welcome check. Both stack menus
 * rebuild themselves on every opening from a stack list fetched with a key. That key comes from
 * the site's StacKey cookie via InternetGetCookie, with a copy saved to a local file as a
 * fallback. Every click ends in Explorer.Navigate or an HTTP GET whose failures are swallowed or
 * reported in a message box.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Xml;
using System.Net;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BandObjectsLib;
using System.Web;
using SHDocVw;
using mshtml;
using System.Text.RegularExpressions;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;


namespace Toolbar
{
    [Guid("4D02E7E6-5930-4b51-B9B0-9F21B3789400"),
    BandObject("Mivaro Toolbar", BandObjectStyle.Horizontal | BandObjectStyle.ExplorerToolbar | BandObjectStyle.TaskbarToolBar,
    HelpText = "Mivaro Toolbar")]
    public partial class MivaroToolbar : BandObject
    {
        #region Constructors
        
        #region Reporting Variables 
        /// <summary>
        /// Sent as the s= query parameter on every search URL that the logo button and submitSearch
        /// build.
        /// </summary>
        string reportingSource = "ietbspdl";
        /// <summary>
        /// Read only by GetPartnerXML. If it is empty, the request creation throws and is caught,
        /// validPartnerXML stays false, and the partner drop-down is never added.
        /// </summary>
        string partnerXMLUrl = "http://www.mivaro.example/svc/tools/featured_stacks_sm.php";
        string newVersionUrl = "http://www.mivaro.example/tools/toolbar/spigot";
        string welcomeUrl = "http://www.mivaro.example/svc/tools/post-install.php?s=ietbsp";
        /// <summary>
        /// CheckVersion compares this value as a decimal with the settings feed's v element. For
        /// example, a remote "4.1" is greater than "4.0", so the update button is shown; a remote
        /// "4.10" is not greater than "4.9", because decimals do not compare like version numbers.
        /// </summary>
        string toolbarVersion = "4.0";
        /// <summary>
        /// Fetched twice during construction: getSettingsXml reads the t elements from it and
        /// CheckVersion reads the v element.
        /// </summary>
        string settingsXMLUrl = "http://www.mivaro.example/searchTypes.xml"; //these are the categories for the drop down
        #endregion

        /// <summary>
        /// searchOptions holds the labels and searchParams holds the vs values as parallel lists,
        /// so the label at index i maps to the value at the same index. Every writer adds to both
        /// together to keep the indices aligned.
        /// </summary>
        ArrayList searchOptions = new ArrayList(); 
        ArrayList searchParams = new ArrayList(); 
        /// <summary>
        /// Set from CheckVersion during construction; when true, the update button is appended to
        /// the strip.
        /// </summary>
        Boolean newVersionAvail = false;
        /// <summary>
        /// Cleared by ShowWelcomePage only after the marker file is written, so this instance opens
        /// the welcome page at most once.
        /// </summary>
        bool first = true;
        /// <summary>
        /// Becomes true only when GetPartnerXML parsed at least one label. It controls both whether
        /// the partner drop-down is wired and whether it is added to the strip.
        /// </summary>
        private bool validPartnerXML = false;
        double unixTime = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalMilliseconds;
        /// <summary>
        /// Filled by GetPartnerXML from the logo element and the first url element.
        /// </summary>
        string partnerLogoImage = "";
        string partnerLogoURL = "";

        private System.Windows.Forms.ToolStripButton toolbarMivaroLogo;
        private System.Windows.Forms.ToolStripButton newVersionAvailButton;
        private System.Windows.Forms.ToolStripTextBox toolbarSearchBox;
        private System.Windows.Forms.ToolStripButton xmlPartnerButton;
        private System.Windows.Forms.ToolStrip mivaroToolStrip;
        private System.Windows.Forms.ToolStripComboBox toolbarSearchTypeSelector;
        private System.Windows.Forms.ToolStripButton searchGoButton;
        private System.Windows.Forms.ToolStripSeparator toolbarSeparator;
        private System.Windows.Forms.ToolStripSeparator toolbarSeparator2;
        private System.Windows.Forms.ToolStripDropDownButton addToStacksMenu;
        private System.Windows.Forms.ToolStripDropDownButton viewStacksMenu;
        private System.Windows.Forms.ToolStripDropDownButton mixxButton;
        private System.Windows.Forms.ToolStripDropDownButton xmlPartnerDropDownButton;
        private System.Windows.Forms.ToolStripDropDownButton featuredStacksButton;
        private System.Windows.Forms.ToolStripMenuItem createStackMenuText;
        private System.Windows.Forms.ToolStripButton createStackButton;
        private System.Windows.Forms.ToolStripTextBox createStackTextBox;
        private System.Windows.Forms.ToolStripSeparator createStackSeparator;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Built once during construction. The partner drop-down re-adds these same item objects
        /// every time it opens and clears them when it closes.
        /// </summary>
        private System.Windows.Forms.ToolStripItem[] partnerXmlItems;

        #region Constructor
        /// <summary>
        /// All construction work, including the network calls for settings, partner feed, partner
        /// logo and version, runs on the calling thread before the band is usable.
        /// </summary>
        public MivaroToolbar()
        {
            InitializeComponent();
        }
        #endregion
        #endregion

        #region Initialization

        #region InitializeComponent
        /// <summary>
        /// Order matters here: getSettingsXml must run before the selector is filled from
        /// searchOptions, and GetPartnerXML must run before validPartnerXML is tested. The logo
        /// button adds q and vs only when the search box has text. The selector starts with the
        /// text "Web" whether or not that label was loaded. The add and view stack menus clear
        /// their items when closed and call getStacks on every opening, so each opening makes a
        /// fresh request. The add menu first puts back the create-stack box, button and separator
        /// above the list.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MivaroToolbar));
            this.SuspendLayout();

            this.toolbarMivaroLogo = new System.Windows.Forms.ToolStripButton();
            this.toolbarMivaroLogo.Image = ((System.Drawing.Image)(resources.GetObject("toolbarMivaroLogo.Image")));
            this.toolbarMivaroLogo.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolbarMivaroLogo.Name = "toolStripLabel1";
            this.toolbarMivaroLogo.Size = new System.Drawing.Size(138, 26);
            this.toolbarMivaroLogo.Click += delegate {
                try
                {
                    string theNewUrl = "http://www.mivaro.example?s=" + reportingSource;
                    if (toolbarSearchBox.Text != "")
                    {
                        theNewUrl += "&q=" + HttpUtility.UrlEncode(toolbarSearchBox.Text);
                        for (int i = 0; i < searchOptions.Count; i++)
                        {
                            if (((string)searchOptions[i]).ToLower() == toolbarSearchTypeSelector.Text.ToLower())
                            {
                                theNewUrl += "&vs=" + searchParams[i];
                                break;
                            }
                        }
                    }
                    object flags = 0;
                    object empty = "";

                    Explorer.Navigate(theNewUrl, ref flags, ref empty, ref empty, ref empty);
                }
                catch
                {
                }
            };

            this.newVersionAvailButton = new System.Windows.Forms.ToolStripButton();
            this.newVersionAvailButton.Image = ((System.Drawing.Image)(resources.GetObject("newVersionAvailButton.Image")));
            this.newVersionAvailButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.newVersionAvailButton.Click += delegate {
                try
                {
                    object flags = 0;
                    object empty = "";

                    Explorer.Navigate(newVersionUrl, ref flags, ref empty, ref empty, ref empty);
                }
                catch
                {
                }
            };
            
            this.toolbarSearchBox = new System.Windows.Forms.ToolStripTextBox();
            this.toolbarSearchBox.ForeColor = System.Drawing.SystemColors.InfoText;            
            this.toolbarSearchBox.BorderStyle = BorderStyle.FixedSingle;
            this.toolbarSearchBox.Margin = new Padding(5, 0, 1, 0);
            this.toolbarSearchBox.Name = "toolStripTextBox1";
            this.toolbarSearchBox.Size = new System.Drawing.Size(150, 26);
            this.toolbarSearchBox.TextBox.MinimumSize = new System.Drawing.Size(150, 0);
            this.toolbarSearchBox.TextBox.TabStop = true;
            this.toolbarSearchBox.ToolTipText = "enter query text";
            this.toolbarSearchBox.GotFocus += new System.EventHandler(this.toolbarSearchBox_GotFocus);
       
            getSettingsXml();

            this.toolbarSearchTypeSelector = new System.Windows.Forms.ToolStripComboBox();
            this.toolbarSearchTypeSelector.AutoSize = false;
            this.toolbarSearchTypeSelector.Items.AddRange(searchOptions.ToArray());
            this.toolbarSearchTypeSelector.Margin = new Padding(10, 0, 2, 0);
            this.toolbarSearchTypeSelector.MaxDropDownItems = 3;
            this.toolbarSearchTypeSelector.Name = "toolStripComboBox1";
            this.toolbarSearchTypeSelector.Size = new System.Drawing.Size(90, 22);
            this.toolbarSearchTypeSelector.Text = "Web";
            this.toolbarSearchTypeSelector.ToolTipText = "Select Search Type";
            this.toolbarSearchTypeSelector.ComboBox.TabStop = true;
            
            this.searchGoButton = new System.Windows.Forms.ToolStripButton();
            this.searchGoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.searchGoButton.Image = ((System.Drawing.Image)(resources.GetObject("searchGoButton.Image")));
            this.searchGoButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.searchGoButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.searchGoButton.Name = "toolStripButton2";
            this.searchGoButton.Size = new System.Drawing.Size(42, 26);
            this.searchGoButton.Text = "toolStripButton2";
            this.searchGoButton.Click += new System.EventHandler(this.searchGoButton_Click);
            
            //add to stacks menu
            this.addToStacksMenu = new System.Windows.Forms.ToolStripDropDownButton();
            this.addToStacksMenu.Image = ((System.Drawing.Image)(resources.GetObject("addToStacksMenu.Image")));
            this.addToStacksMenu.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.addToStacksMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addToStacksMenu.Name = "toolStripDropDownButton3";
            this.addToStacksMenu.Size = new System.Drawing.Size(122, 26);
            this.addToStacksMenu.Text = "add to stack";
            this.addToStacksMenu.ToolTipText = "add to stacks";
            this.addToStacksMenu.DropDown.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.addToStacksMenu.DropDownClosed += delegate {
                addToStacksMenu.DropDownItems.Clear();
            };
            this.addToStacksMenu.DropDownOpening += delegate {
                addToStacksMenu.DropDownItems.Clear();
                addToStacksMenu.DropDownItems.AddRange(new ToolStripItem[] { createStackMenuText,
                createStackTextBox, createStackButton, createStackSeparator});
                addToStacksMenu.DropDownItems.AddRange(getStacks(true));
            };

            //create stack textbox
            this.createStackMenuText = new System.Windows.Forms.ToolStripMenuItem();
            this.createStackMenuText.Name = "create stack menu text";
            this.createStackMenuText.Text = "create new stack:";
            this.createStackMenuText.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.createStackMenuText.Height = 32;

            this.createStackTextBox = new System.Windows.Forms.ToolStripTextBox();
            this.createStackTextBox.BorderStyle = BorderStyle.FixedSingle;
            this.createStackTextBox.Name = "createStackTextBox";
            this.createStackTextBox.Size = new System.Drawing.Size(100, 21);
            this.createStackTextBox.TextBox.MinimumSize = new System.Drawing.Size(100, 0);
            //adds support for the "enter" key on the create stack box
            this.createStackTextBox.KeyPress += new KeyPressEventHandler(CreateStack_Enter);
            
            this.createStackButton = new System.Windows.Forms.ToolStripButton();
            this.createStackButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.createStackButton.Image = ((System.Drawing.Image)(resources.GetObject("createStackButton.Image")));
            this.createStackButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.createStackButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.createStackButton.Margin = new Padding(0, 0, 15, 0);
            this.createStackButton.Name = "createStackButton";
            this.createStackButton.Size = new System.Drawing.Size(41, 29);
            this.createStackButton.Tag = "";
            this.createStackButton.Text = "Go";
            this.createStackButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.createStackButton.Click += delegate {
                CreateStack();
            };
            
            this.createStackSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.createStackSeparator.Name = "toolStripSeparator2";
            this.createStackSeparator.Size = new System.Drawing.Size(176, 6);
            
            //view stack button
            this.viewStacksMenu = new ToolStripDropDownButton();
            this.viewStacksMenu.Image = ((System.Drawing.Image)(resources.GetObject("viewStacksMenu.Image")));
            this.viewStacksMenu.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.viewStacksMenu.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.viewStacksMenu.Name = "toolStripDropDownButton4";
            this.viewStacksMenu.Size = new System.Drawing.Size(112, 26);
            this.viewStacksMenu.Text = "view stacks";
            this.viewStacksMenu.DropDown.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.viewStacksMenu.DropDown.MaximumSize = new System.Drawing.Size(300, 500);
            this.viewStacksMenu.DropDownClosed += delegate {
                viewStacksMenu.DropDownItems.Clear();
            };
            this.viewStacksMenu.DropDownOpening += delegate {
                viewStacksMenu.DropDownItems.AddRange(getStacks(false)); 
            };

            this.toolbarSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolbarSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mixxButton = new System.Windows.Forms.ToolStripDropDownButton();
            this.featuredStacksButton = new System.Windows.Forms.ToolStripDropDownButton();

            //partner XML button
            this.xmlPartnerButton = new ToolStripButton();
            this.xmlPartnerDropDownButton = new ToolStripDropDownButton();
            partnerXmlItems = GetPartnerXML();
            if (validPartnerXML)
            {
                this.xmlPartnerButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.xmlPartnerButton.Image = getImage(partnerLogoImage);
                this.xmlPartnerButton.Click += delegate
                {
                    try
                    {
                        object flags = 0;
                        object empty = "";

                        Explorer.Navigate(partnerLogoURL, ref flags, ref empty, ref empty, ref empty);
                    }
                    catch
                    {
                    }
                };

                this.xmlPartnerDropDownButton.Size = new System.Drawing.Size(126, 26);
                this.xmlPartnerDropDownButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
                this.xmlPartnerDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("featuredStacks.Image")));
                this.xmlPartnerDropDownButton.Text = "";
                this.xmlPartnerDropDownButton.DropDown.ImageScalingSize = new System.Drawing.Size(32, 32);
                this.xmlPartnerDropDownButton.DropDown.MaximumSize = new System.Drawing.Size(300, 500);                
                this.xmlPartnerDropDownButton.DropDownClosed += delegate
                {
                    this.xmlPartnerDropDownButton.DropDownItems.Clear();
                };
                this.xmlPartnerDropDownButton.DropDownOpening += delegate
                {
                    this.xmlPartnerDropDownButton.DropDownItems.AddRange(partnerXmlItems);
                    this.xmlPartnerDropDownButton.DropDownItems.Add(xmlPartnerButton);
                    
                };
            }
            
            //main toolbar configuration
            this.mivaroToolStrip = new System.Windows.Forms.ToolStrip();
            this.mivaroToolStrip.SuspendLayout();
            this.mivaroToolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.mivaroToolStrip.Height = 60;
            this.mivaroToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.mivaroToolStrip.ImageScalingSize = new System.Drawing.Size(45, 45);
            this.mivaroToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolbarMivaroLogo, this.toolbarSearchBox, this.toolbarSearchTypeSelector, 
            this.searchGoButton, this.toolbarSeparator, 
            this.addToStacksMenu, this.viewStacksMenu});
            
            if (partnerXMLUrl != "" && validPartnerXML)
            {
                this.mivaroToolStrip.Items.AddRange(new ToolStripItem[] { this.toolbarSeparator2, xmlPartnerDropDownButton});
            }

            this.newVersionAvail = CheckVersion();
            if (this.newVersionAvail)
            {
                this.mivaroToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.newVersionAvailButton});             
            }
            
            this.mivaroToolStrip.Location = new System.Drawing.Point(0, 0);
            this.mivaroToolStrip.Name = "toolStrip1";
            this.mivaroToolStrip.Size = new System.Drawing.Size(200, 90);
            this.mivaroToolStrip.TabIndex = 1;
            this.mivaroToolStrip.Text = "toolStrip1";
                        
            this.ExplorerAttached += new EventHandler(MivaroToolbar_ExplorerAttached);
            this.Controls.Add(this.mivaroToolStrip);
            this.Name = "Mivaro Toolbar";
            this.Size = new System.Drawing.Size(200, 90);
            this.mivaroToolStrip.ResumeLayout(false);
            this.mivaroToolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Disposes the components container only when disposing is true and it is set, then lets
        /// the base class release the band itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
        #endregion

        #region Cookie methods
        // Declare the P/Invoke signature for InternetGetCookie
        // We use this call to read the StacKey cookie
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetGetCookie(
            string lpszUrlName,
            string lpszCookieName,
            StringBuilder lpszCookieData,
            [MarshalAs(UnmanagedType.U4)] ref int lpdwSize);
        #endregion

        #region Keyboard handling
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Used by TranslateAcceleratorIO, together with DispatchMessage, to deliver key messages
        /// to the band's own controls.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int TranslateMessage(ref MSG lpMsg);

        [DllImport("user32")]
        private static extern bool DispatchMessage(ref MSG msg);

        /// <summary>
        /// The standard Windows key-down message identifier. Only messages of this type are handled
        /// in TranslateAcceleratorIO.
        /// </summary>
        private const int WM_KEYDOWN = 0x100;

        // Routes keystrokes to the toolbar: Enter submits the search (outside the create-stack box), Tab and F6 move the focus
        public override int TranslateAcceleratorIO(ref MSG msg)
        {
            // The return values follow the COM convention: 0 (S_OK) means the band handled the
            // key, and 1 (S_FALSE) hands it back to the browser. Every message that is not a
            // key-down returns 1.
            if (msg.message == WM_KEYDOWN)
            {
                int key = (int)msg.wParam;
                // Enter submits the search unless the create-stack box has focus; that box handles
                // Enter itself through CreateStack_Enter. After a submit, Enter still falls into
                // the else branch below and is dispatched.
                if (key == (int)Keys.Enter && !createStackTextBox.Focused)
                {
                    searchGoButton_Enter();
                }
                // The direction is forward unless Shift alone is held. If no other control can
                // take focus, the method returns 1, which lets the host move focus out of the
                // band.
                if (key == (int)Keys.Tab || key == (int)Keys.F6)
                {
                    if (this.SelectNextControl(this.ActiveControl, Control.ModifierKeys != Keys.Shift, true, true, false))
                    {
                        return 0;
                    }
                }
                else
                {
                    // Every other key-down is translated and dispatched here, so typed characters
                    // reach the focused toolbar control, and 0 reports the key as handled.
                    TranslateMessage(ref msg);
                    DispatchMessage(ref msg);
                    return 0;
                }
            }
            return 1;
        }
        #endregion

        #region Event handlers
        // The browser has handed itself to the band: follow its page loads.
        private void MivaroToolbar_ExplorerAttached(object sender, EventArgs e)
        {
            // From this point, every completed page in the attached browser runs
            // Explorer_DocumentComplete.
            Explorer.DocumentComplete += new DWebBrowserEvents2_DocumentCompleteEventHandler(Explorer_DocumentComplete);
        }

        #region Explorer_DocumentComplete 
        private void Explorer_DocumentComplete(object pDisp, ref object URL)
        {
            // Attempt to read the StacKey cookie
            int cookieInfoSize = 1024;
            // InternetGetCookie returns false when the cookie data does not fit in the buffer size
            // passed by reference, and that ends this handler early.
            StringBuilder cookieInfo = new StringBuilder(cookieInfoSize);
            // The saved key is read here but its result is not used by this handler.
            GetStackKeyFile();
            // Runs before the cookie read, so the welcome check happens on every page load whether
            // or not a cookie exists.
            ShowWelcomePage();
        
            // A null cookie name asks for all cookies for the site, returned as one "name=value;
            // name=value" string.
            if (!InternetGetCookie("http://www.mivaro.example", null, cookieInfo, ref cookieInfoSize))
            {
                return;
            }
            string cookieInfoString = cookieInfo.ToString();
            // The dot matches any one character, normally "=". With "StacKey=" followed by 32 hex
            // digits, Substring(8, 32) skips the 8 characters of "StacKey=" and takes the key. If
            // there is no match or the key is shorter than 32 digits, Substring throws and the
            // empty catch ignores it.
            Regex cookieregex = new Regex("StacKey.[0-9a-f]+");
            Match match = cookieregex.Match(cookieInfoString);
            try
            {
                string stacKey;
                stacKey = match.Groups[0].Value.Substring(8, 32);
            }
            catch
            {
            }

        }
        #endregion

        #region CreateStack_Enter
        /// <summary>
        /// KeyChar '\r' is what Enter produces. The drop-down is hidden first, which also clears
        /// its items through DropDownClosed, before CreateStack makes its request and shows a
        /// message box.
        /// </summary>
        void CreateStack_Enter(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                this.addToStacksMenu.HideDropDown();
                CreateStack();
            }
        }


        #endregion 

        #region TabStuff
        //Returns the url of the document shown in the tab at the given location.

        public static string GetTabUrl(string theUrl)
        {

            // Walks every shell window and keeps the document URL of each one whose LocationURL
            // equals the argument. The last match wins, and the result is "" if none match.
            SHDocVw.ShellWindows sw = new SHDocVw.ShellWindowsClass();
            string documentUrl = "";

            foreach (SHDocVw.WebBrowser xpl in sw)
            {
                if (theUrl == xpl.LocationURL)
                {
                    mshtml.HTMLDocument doc = xpl.Document as mshtml.HTMLDocument;
                    documentUrl = doc.url;
                }
            }

            return documentUrl;
        }

        public static string GetTabReferrer(string theUrl)
        {

            // Same walk as GetTabUrl, but returns the matching document's referrer, again keeping
            // the last match and returning "" when none match.
            SHDocVw.ShellWindows sw = new SHDocVw.ShellWindowsClass();
            string referrer = "";

            foreach (SHDocVw.WebBrowser xpl in sw)
            {
                if (theUrl == xpl.LocationURL)
                {
                    mshtml.HTMLDocument doc = xpl.Document as mshtml.HTMLDocument;
                    referrer = doc.referrer;
                }
            }

            return referrer;

        }
        #endregion

        private void toolbarSearchBox_GotFocus(object sender, EventArgs e)
        {
            // Raises the band's own GotFocus whenever the search text box gains focus.
            OnGotFocus(e);
        }
        
        #endregion

        #region Methods
        #region CheckVersion
        /// <summary>
        /// Downloads the settings feed and keeps the trimmed text of the last v element seen. A
        /// missing v leaves "", which makes Convert.ToDecimal throw. That failure, like any network
        /// or parse error, returns false, so no update button is shown.
        /// </summary>
        private bool CheckVersion()
        {
            try {
                string remoteToolbarVersion = "";
                HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(settingsXMLUrl);
                wreq.Method = "GET";
                HttpWebResponse wresp = (HttpWebResponse)wreq.GetResponse();
                Stream mystream = wresp.GetResponseStream();
                StreamReader reader = new StreamReader(mystream);
                XmlTextReader xmlReader = new XmlTextReader(reader);
                // A null resolver stops the reader from fetching external DTDs or entities named
                // in the downloaded XML.
                xmlReader.XmlResolver = null;

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "v")
                        {
                            // Moves from the start tag to its first child, which is expected to be
                            // the text node that holds the version.
                            xmlReader.Read();
                            remoteToolbarVersion = xmlReader.Value.Trim();

                        }
                    }

                }
                mystream.Close();
                reader.Close();
                wresp.Close();
                // InvariantCulture keeps "." as the decimal separator, so "4.0" parses the same
                // under any user locale.
                decimal theRemoteVersion = Convert.ToDecimal(remoteToolbarVersion, System.Globalization.CultureInfo.InvariantCulture);
                decimal thisToolbarVersion = Convert.ToDecimal(toolbarVersion, System.Globalization.CultureInfo.InvariantCulture);

                if (theRemoteVersion > thisToolbarVersion) {
                    return true;
                }
                
                return false;
            }
            catch {
                return false;
            }
        }
        #endregion
     
        #region GetPartnerXML
        /// <summary>
        /// Parses the partner feed into three parallel lists: label, icon and url. The first url is
        /// the logo link, and it is removed so the remaining urls line up with the labels. For
        /// example, urls [L, a, b] and labels [A, B] give partnerLogoURL L, with A opening a and B
        /// opening b. Any failure, including a feed with no url, returns an empty array and leaves
        /// validPartnerXML false.
        /// </summary>
        private ToolStripItem[] GetPartnerXML()
        {
            /////Get XML File
            // Create the web request  
            try
            {
                ArrayList content = new ArrayList();
                ArrayList url = new ArrayList();
                ArrayList icon = new ArrayList();

                HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(partnerXMLUrl);
                wreq.Method = "GET";
                HttpWebResponse wresp = (HttpWebResponse)wreq.GetResponse();
                Stream mystream = wresp.GetResponseStream();
                StreamReader reader = new StreamReader(mystream);
                XmlTextReader xmlReader = new XmlTextReader(reader);
                // Turns off external entity and DTD resolution for the downloaded partner feed.
                xmlReader.XmlResolver = null;

                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "logo")
                        {
                            // The logo value is read two nodes past the logo start tag, one step
                            // deeper than the other fields, which are read from the next node.
                            xmlReader.Read();
                            xmlReader.Read();
                            partnerLogoImage = xmlReader.Value; 
                        }
                        if (xmlReader.Name == "label")
                        {
                            xmlReader.Read();
                            content.Add(xmlReader.Value.Trim());
                        }

                        if (xmlReader.Name == "icon")
                        {
                            xmlReader.Read();
                            icon.Add(xmlReader.Value.Trim());
                        }

                        if (xmlReader.Name == "url")
                        {
                            xmlReader.Read();
                            url.Add(xmlReader.Value.Trim());

                        }
                        
                    }
                }

                // Throws when the feed has no url element, which sends control to the catch and
                // the empty result.
                partnerLogoURL = (string)url[0];
                url.RemoveAt(0);
               
                mystream.Close();
                reader.Close();
                wresp.Close();
                content.TrimToSize();

                // One label is enough to enable the partner menu, even though the logo fields are
                // used without their own check.
                if (content.Count > 0)
                {
                    validPartnerXML = true;
                }

                //handling STACKs created from other sites
                ToolStripItem[] stackNames = new ToolStripItem[content.Count];
                for (int i = 0; i < content.Count; i++)
                {
                    stackNames[i] = new ToolStripMenuItem();
                    stackNames[i].Text = (string)content[i];
                    stackNames[i].Size = new System.Drawing.Size(153, 22);
                    // Loaded synchronously during construction. Each label needs an icon and a url
                    // at the same index; a shorter list throws, and the catch returns an empty
                    // array.
                    stackNames[i].Image = getImage((string)icon[i]);
                    // Copied into a local variable in each iteration, so each click delegate keeps
                    // its own URL instead of sharing the loop's variable.
                    string partnerURL = (string)url[i];
                    stackNames[i].Click += delegate {
                        try
                        {
                            object flags = 0;
                            object empty = "";
                            
                            Explorer.Navigate(partnerURL, ref flags, ref empty, ref empty, ref empty);
                        }
                        catch
                        {
                        }
                    };

                }
                return stackNames;
            }
            catch
            {
                return new ToolStripItem[0];
            }
        }
        #endregion

        #region getSettingsXml
        /// <summary>
        /// Fills the parallel search lists from the label and value attributes of each node named
        /// t. The pairs are added together so that label i always matches value i.
        /// </summary>
        private void getSettingsXml()
        {
            //Get XML File
            // Create the web request  
            try{
                HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create(settingsXMLUrl);
                wreq.Method = "GET";
                HttpWebResponse wresp = (HttpWebResponse)wreq.GetResponse();
                Stream mystream = wresp.GetResponseStream();
                StreamReader reader = new StreamReader(mystream);
                XmlTextReader xmlReader = new XmlTextReader(reader);
                // Turns off external entity and DTD resolution for the settings feed.
                xmlReader.XmlResolver = null;
               
                while (xmlReader.Read())
                {
                    // Unlike the other parsers, this loop does not check NodeType, so any node
                    // named t adds a pair.
                    if (xmlReader.Name == "t")
                    {
                        searchOptions.Add(xmlReader.GetAttribute("label"));
                        searchParams.Add(xmlReader.GetAttribute("value"));
                    }
                }
                mystream.Close();
                reader.Close();
                wresp.Close();
                searchOptions.TrimToSize();

            }
            catch
            {
                //add default search types in case the toolbar remote XML settings are not found
                searchOptions.Add("Images");
                searchOptions.Add("Video");
                searchOptions.Add("Web");

                // These line up by index with the three default labels: Images uses flickrState,
                // Video uses youTubeState and Web uses searchState.
                searchParams.Add("flickrState");
                searchParams.Add("youTubeState");
                searchParams.Add("searchState");

                searchOptions.TrimToSize();
            }
        }
        #endregion

        #region searchGo
        /// <summary>
        /// submit search on submit button click
        /// </summary>
        public void searchGoButton_Click(object sender, EventArgs e)
        {
            // A Go-button click and Enter in TranslateAcceleratorIO both lead to the same
            // submitSearch.
            submitSearch();
        }


        #endregion

        #region submitSearch
        /// <summary>
        /// submit search on enter
        /// </summary>
        public void searchGoButton_Enter()
        {
            submitSearch();
        }

        /// <summary>
        /// Builds the search URL from the query and the selector text and navigates the attached
        /// browser to it. An empty query only shows a prompt.
        /// </summary>
        private void submitSearch()
        {
            string theUrl = "";
            if (this.toolbarSearchBox.Text == "")
            {
                System.Windows.Forms.MessageBox.Show("Please enter a search query.");
                return;
            }
            // The selector text is matched without regard to case. For example, with options
            // [Images, Video, Web] and the text "web", the match is at index 2 and vs=searchState
            // is added. A typed type that is in no label leaves the URL from the last non-matching
            // pass, which has no vs. With no options at all, the URL stays "".
            for (int i = 0; i < searchOptions.Count; i++)
            {
                if (((string)searchOptions[i]).ToLower() == toolbarSearchTypeSelector.Text.ToLower())
                {
                    // HttpUtility.UrlEncode turns spaces into "+", so the query "red car" becomes
                    // q=red+car.
                    theUrl = "http://www.mivaro.example/?s=" + reportingSource + "&vs=" + searchParams[i] + "&q=" + HttpUtility.UrlEncode(toolbarSearchBox.Text);
                    break;
                }
                else
                {
                    theUrl = "http://www.mivaro.example/?s=" + reportingSource + "&q=" + HttpUtility.UrlEncode(toolbarSearchBox.Text);
                }
            }
            try
            {
                object flags = 0;
                object empty = "";

                Explorer.Navigate(theUrl, ref flags, ref empty, ref empty, ref empty);
            }
            catch
            {
            }
        }
        #endregion

        #region getImage as ToolStripItem
        /// <summary>
        /// Starts the image request and returns at once, so menu items show up first and get their
        /// icons later. The callback runs off the UI thread, so the Image is assigned back on the
        /// control's thread through BeginInvoke. Any error leaves the item without an image, and
        /// the stream and response are closed in every case.
        /// </summary>
        private void getImage(string url, ToolStripItem partnerMenuItem)
        {
            HttpWebRequest wreq = null;
            HttpWebResponse wresp = null;
            
            Stream mystream = null; 
            Image bmp = null;
            
            wreq = (HttpWebRequest)WebRequest.Create(url);
            wreq.BeginGetResponse(
                new AsyncCallback(
                delegate(IAsyncResult ar)
                {
                    try
                    {
                        wreq.AllowWriteStreamBuffering = true;
                        wresp = (HttpWebResponse)wreq.EndGetResponse(ar);

                        if ((mystream = wresp.GetResponseStream()) != null)
                        {
                            bmp = Image.FromStream(mystream);
                        }

                        // The image is set on the toolbar's own thread.
                        BeginInvoke(new MethodInvoker(delegate { partnerMenuItem.Image = bmp; }));
                    }
                    catch (WebException) { }
                    catch { }
                    finally
                    {
                        if (mystream != null) mystream.Close();
                        if (wresp != null) wresp.Close();
                    }

                }), null);
            
        }

        /// <summary>
        /// Blocks the caller until the image has downloaded. It returns null after a WebException,
        /// while other errors, such as a bad URL or data that is not an image, reach the caller. In
        /// GetPartnerXML such an error ends the whole partner list.
        /// </summary>
        private Image getImage(string url)
        {
            HttpWebRequest wreq;
            HttpWebResponse wresp = null;
            Stream mystream = null;
            Image bmp = null;

            wreq = (HttpWebRequest)WebRequest.Create(url);

            try
            {
                wreq.AllowWriteStreamBuffering = true;
                wresp = (HttpWebResponse)wreq.GetResponse();

                if ((mystream = wresp.GetResponseStream()) != null)
                {
                    bmp = Image.FromStream(mystream);
                }

            }
            catch (WebException) { }
            finally
            {
                if (mystream != null) mystream.Close();
                if (wresp != null) wresp.Close();
            }

            return bmp;

        }
        #endregion
        #region ShowWelcomePage
        /// <summary>
        /// Uses the marker file Settings3.txt in the roaming AppData folder; this is a different
        /// folder from the one that holds the key file. When the marker is missing, the welcome
        /// page is opened and the marker is written, so later page loads and later browser sessions
        /// skip it. Any IO failure shows a message box instead.
        /// </summary>
        private void ShowWelcomePage()
        {
            try
            {
                string settingsFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string settingsFilePath = settingsFolderPath + "\\MivaroToolbar\\Settings3.txt";
                DirectoryInfo settingsFolder = new DirectoryInfo(settingsFolderPath);
                
                if (!File.Exists(settingsFilePath) && first)
                {
                    // CreateSubdirectory does nothing harmful when the folder already exists, so
                    // repeated calls are allowed.
                    settingsFolder.CreateSubdirectory("MivaroToolbar");
                    object flags = 0;
                    object empty = "";

                    //display welcome / thank you page
                    Explorer.Navigate(welcomeUrl, ref flags, ref empty, ref empty, ref empty); 
                    
                    // The marker file only needs to exist; its content does not matter.
                    TextWriter tw = new StreamWriter(settingsFilePath);
                    tw.WriteLine("X");
                    tw.Close();
                   
                    first = false;
                }
            }
            catch
            {
                MessageBox.Show("Cannot Write To File"); 
            }
         
        }    

        #endregion

        #region read and write files
        /// <summary>
        /// Reads the first line of Settings.txt in the local AppData folder, the key saved by
        /// WriteStackKeyFile. A missing or unreadable file returns "".
        /// </summary>
        private string GetStackKeyFile()
        {
            try
            {                
                string keyId = "";
                string appFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string settingsFilePath = appFolderPath + "\\MivaroToolbar\\Settings.txt";
                
                TextReader tr = new StreamReader(settingsFilePath);
                keyId = tr.ReadLine();
                tr.Close();

                return keyId;
            
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// An empty key is never written. The folder is created if needed, the file is overwritten
        /// with the new key, and errors are ignored.
        /// </summary>
        private void WriteStackKeyFile(string key)
        {
            if (key != "")
            {
                try
                {
                    string appFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    string settingsFilePath = appFolderPath + "\\MivaroToolbar\\Settings.txt";
                    Directory.CreateDirectory(appFolderPath + "\\MivaroToolbar");

                    TextWriter tw = new StreamWriter(settingsFilePath);
                    tw.WriteLine(key);
                    tw.Close();
                }
                catch
                {
                }
            }
        }
        #endregion
        #region createStack

        /// <summary>
        /// Gets the key from the cookie if InternetGetCookie succeeds, and otherwise from the saved
        /// file. With neither, it asks the user to visit the site and stops. A key found in the
        /// cookie is saved for later use. The stack name is then sent in a GET request, and any
        /// failure is reported in a message box.
        /// </summary>
        private void CreateStack()
        {
            // Attempt to read the StacKey cookie
            int cookieInfoSize = 1024;
            StringBuilder cookieInfo = new StringBuilder(cookieInfoSize);
            string key ="";
            
            if (! InternetGetCookie("http://www.mivaro.example", null, cookieInfo, ref cookieInfoSize))
            {
                if (GetStackKeyFile() != "")
                {
                    try
                    {
                        key = GetStackKeyFile();
                    }
                    catch
                    {
                        MessageBox.Show("Please visit www.Mivaro.example to synchronize the stack list.");
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Please visit www.Mivaro.example to synchronize the stack list.");
                    return;
                }
            }
            else
            {
                //get stackKey and write to file if cookie has a value
                string cookieInfoString = cookieInfo.ToString();
                Regex cookieregex = new Regex("StacKey.[0-9a-f]+");
                Match match = cookieregex.Match(cookieInfoString);

                try
                {
                    // A cookie string with no valid StacKey makes Substring throw, and that is
                    // reported as the restart message.
                    key = match.Groups[0].Value.Substring(8, 32);
                }
                catch
                {
                    MessageBox.Show("Please restart your browser before using the Mivaro toolbar.");
                    return;
                }

                try
                {
                    // Saving the key lets later calls work when the cookie cannot be read.
                    WriteStackKeyFile(key);
                }
                catch
                {

                }
            }

            try
            {
                // CDataSection keeps markup in the name from breaking the XML. For example,
                // "Recipes" becomes <stack><stackName><![CDATA[Recipes]]></stackName></stack>,
                // which is then escaped into the query string.
                string stackData = "<stack><stackName>" + CDataSection(createStackTextBox.Text) + "</stackName></stack>";
                HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create("http://www.mivaro.example/svc/stacks/create?key=" + Uri.EscapeDataString(key) + "&data=" + Uri.EscapeDataString(stackData));
                wreq.Method = "GET";
                HttpWebResponse wresp = (HttpWebResponse)wreq.GetResponse();
                Stream mystream = wresp.GetResponseStream();
                StreamReader reader = new StreamReader(mystream);

                // The response body is read and ignored; only an exception counts as failure.
                // HttpWebRequest throws WebException for error status codes.
                reader.ReadToEnd();
                
                mystream.Close();
                reader.Close();
                wresp.Close();

                MessageBox.Show(createStackTextBox.Text + " stack created. To add items to this stack, click the \"Add to Stack\" button on the Mivaro toolbar.");
            }
            catch
            {
                MessageBox.Show(createStackTextBox.Text + " stack could not be created. Please try again later.");
            }


        }
        #endregion

        #region getStacks
        /// <summary>
        /// Returns one menu item per stack id for either menu. It gets the key the same way
        /// CreateStack does, fetches the user's stack list, and pairs the id and name elements by
        /// their position in the document. Early exits and a WebException return an empty array,
        /// which leaves the menu empty.
        /// </summary>
        private ToolStripItem[] getStacks(bool addToStack)
        {
            // Attempt to read the StacKey cookie
            int cookieInfoSize = 1024;
            ArrayList stackIds = new ArrayList(); 
            ArrayList stackNames = new ArrayList(); 
            StringBuilder cookieInfo = new StringBuilder(cookieInfoSize);
            string key = "";

            if (!InternetGetCookie("http://www.mivaro.example", null, cookieInfo, ref cookieInfoSize))
            {
                if (GetStackKeyFile() != "")
                {
                    try
                    {
                        key = GetStackKeyFile();
                    }
                    catch
                    {
                        MessageBox.Show("Please visit www.Mivaro.example to synchronize the stack list.");
                        return new ToolStripItem[0];
                    }
                }
                else
                {
                    MessageBox.Show("Please visit www.Mivaro.example to synchronize the stack list.");
                    return new ToolStripItem[0];
                }
            }
            else
            {
                //get stackKey and write to file if cookie has a value
                string cookieInfoString = cookieInfo.ToString();
                Regex cookieregex = new Regex("StacKey.[0-9a-f]+");
                Match match = cookieregex.Match(cookieInfoString);

                try
                {
                    key = match.Groups[0].Value.Substring(8, 32);
                }
                catch
                {
                    MessageBox.Show("Please restart your browser before using the Mivaro toolbar.");
                    return new ToolStripItem[0];
                }
                WriteStackKeyFile(key);
            }
            //get list of stacks
            HttpWebRequest wreq = (HttpWebRequest)WebRequest.Create("http://www.mivaro.example/svc/stacks/listmine/?nocookiecheck&key=" + key);
            wreq.Method = "GET";
            HttpWebResponse wresp;
            // Only WebException is caught here; other failures from GetResponse reach the menu's
            // opening handler.
            try { wresp = (HttpWebResponse)wreq.GetResponse(); }
            catch (WebException) { return new ToolStripItem[0]; }
            Stream mystream = wresp.GetResponseStream();
            StreamReader reader = new StreamReader(mystream);
            XmlTextReader xmlReader = new XmlTextReader(reader);
            // Turns off external entity and DTD resolution for the downloaded stack list.
            xmlReader.XmlResolver = null;

            try
            {
                // A parse error stops reading, but the ids and names collected so far are still
                // used.
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "id")
                        {
                            xmlReader.Read();
                            stackIds.Add(xmlReader.Value);
                        }
                        if (xmlReader.Name == "name")
                        {
                            xmlReader.Read();
                            stackNames.Add(xmlReader.Value);
                        }
                    }
                }
            }
            catch
            {

            }
            mystream.Close();
            reader.Close();
            wresp.Close();

            // The menu size follows the number of ids, and names are read at the same index, so
            // each id is expected to have a name.
            ToolStripItem[] stackSubMenu = new ToolStripItem[stackIds.Count];
            
            for (int i = 0; i < stackIds.Count; i++)
            {
                stackSubMenu[i] = new ToolStripMenuItem();
                // stackId is a local copy for each iteration, so each click delegate keeps its own
                // id; key and addToStack are captured the same way.
                string stackId = (string)stackIds[i];
                stackSubMenu[i].Text = (string)stackNames[i];
                stackSubMenu[i].Size = new System.Drawing.Size(153, 32);
                stackSubMenu[i].Height = 32; 
                // The icon loads asynchronously through the callback overload of getImage, so the
                // menu opens without waiting for it.
                getImage("http://www.mivaro.example/svc/stacks/icon/"+ stackId, stackSubMenu[i]);

                stackSubMenu[i].Click += delegate {
                    // The add menu posts the browser's current URL into the clicked stack, and the
                    // view menu opens that stack's page.
                    if (addToStack)
                    {
                        // Read when the item is clicked, so the page that is added is the one
                        // showing at that moment.
                        string theNewUrl = Explorer.LocationURL;
                       try
                        {
                            System.Windows.Forms.MessageBox.Show("Adding " + theNewUrl + " to stack");
                            // The URL is used as both title and url, and each is wrapped by
                            // CDataSection before the whole XML is escaped into the query string.
                            string resultData = "<stack><result><recordType>sm</recordType><title>" + CDataSection(theNewUrl) + "</title><url>" + CDataSection(theNewUrl) + "</url></result></stack>";
                            HttpWebRequest wreq2 = (HttpWebRequest)WebRequest.Create("http://www.mivaro.example/svc/stacks/add/?id=" + Uri.EscapeDataString(stackId) + "&key=" + Uri.EscapeDataString(key) + "&data=" + Uri.EscapeDataString(resultData));
                            wreq2.Method = "GET";
                            HttpWebResponse wresp2 = (HttpWebResponse)wreq2.GetResponse();
                            Stream mystream2 = wresp2.GetResponseStream();
                            StreamReader reader2 = new StreamReader(mystream2);

                            reader2.ReadToEnd();

                            mystream2.Close();
                            reader2.Close();
                            wresp2.Close();
                        }
                        catch
                        {
                            System.Windows.Forms.MessageBox.Show(theNewUrl + " could not be added to the stack. Please try again later.");
                        }

                    } //end if
                    else
                    {
                            try
                            {
                                object flags = 0;
                                object empty = "";

                                string theNewUrl = "http://www.mivaro.example/stack/" + stackId;
                                Explorer.Navigate(theNewUrl, ref flags, ref empty, ref empty, ref empty);
                            }
                            catch
                            {
                            }
                    }
                };
            }
            return stackSubMenu;
        }
        #endregion 

        #region CDataSection
        // Wraps text in a CDATA section, splitting any "]]>" it contains
        private static string CDataSection(string text)
        {
            // Splits each "]]>" across two CDATA sections so the text cannot close the section
            // early. For example, "a]]>b" becomes <![CDATA[a]]]]><![CDATA[>b]]>, which reads back
            // as a]]>b. A null input gives an empty section.
            return "<![CDATA[" + (text ?? "").Replace("]]>", "]]]]><![CDATA[>") + "]]>";
        }
        #endregion

        #region Base64Encode
        // Returns a base64-encoded string
        string Base64Encode(string data)
        {
            // Encodes the text as UTF-8 and returns those bytes as Base64. For example, "hi" gives
            // the bytes 0x68 and 0x69, which encode to "aGk=".
            byte[] encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
            return Convert.ToBase64String(encData_byte);
        }
        #endregion  
        #endregion
    }
}
