/*
 * Takes an identifier from the text box, checks it, and fetches authorization server metadata over
 * HTTPS from the host in TrayPipeServer.AO_domain. On success the parsed result is stored in the
 * static authzServerMetadata before navigating to AuthenticationPage, so it is set whenever that
 * page loads from here. Web failures are logged, reported in a message box and clear the text box;
 * pressing Return in the box runs the same path as the button.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using tray.Commands;

namespace tray.Pages
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page
    {
        /// <summary>
        /// Null until the first successful fetch and shared by all LoginPage instances; each later
        /// success replaces it.
        /// </summary>
        public static AuthzServerMetadata authzServerMetadata { get; set; }


        public LoginPage()
        {
            InitializeComponent();
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            string ztniId = this.ztniTextBox.Text;

            // Allows only letters, digits, underscore and hyphen; because of the * it also matches
            // empty text, so emptiness is checked separately below. Example: "my-net_1" passes,
            // "my net" fails on the space.
            Regex ztniIdRegEx = new Regex(@"^[a-zA-Z0-9_-]*$");
            bool result = ztniIdRegEx.IsMatch(ztniId);
            
            // Lowercasing after the match cannot change the result, since the class covers both
            // cases; the lowered value is what goes into the URL and into ztni_id.
            ztniId = ztniId.ToLower();

            // An empty or invalid entry gets an error box here; a valid entry whose fetch fails
            // stays on this page, since the fetch method has already reported the error.
            if (ztniId != string.Empty && result)
            {
                if (this.GetAuthzServerMetadata(ztniId))
                {
                    Uri uri = new Uri("/Pages/AuthenticationPage.xaml", UriKind.Relative);
            
                    NavigationService.Navigate(uri);
                }

            }
            else
            {
                DisplayError("The Zero Trust Network Identifier entered is invalid. Please check the entry and try again.");  
            }

        }

     

        /// <summary>
        /// Returns true only when request, read and parse all succeed, and false after reporting
        /// any WebException. Other exceptions, such as a missing key in the AuthzServerMetadata
        /// constructor, are not caught and propagate into Login_Click.
        /// </summary>
        private bool GetAuthzServerMetadata(string ztna_id)
        {

            TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, 
                string.Format("Attempting to retrieve ZTNA ID: '{0}' from AO service: {1}",
                    ztna_id, TrayPipeServer.AO_domain));

            try
            {
                // For an entered ID "abc" the path is
                // /api/v1/ncx/network_aliases/abc/.well-known/oauth-authorization-server on the
                // AO_domain host.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(string.Format("https://{0}/api/v1/ncx/network_aliases/{1}/.well-known/oauth-authorization-server",TrayPipeServer.AO_domain, ztna_id));
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "application/json";
                
                string json;

                // Get the response.
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    // Read the content. 
                    json = reader.ReadToEnd();
                    reader.Close();
                }

                TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, string.Format("Found ZTNA ID: {0}",ztna_id));
               

                // Parses the response body as a flat JSON object whose values map to strings.
                var item = JsonConvert.DeserializeObject<Dictionary<string,string>>(json);
                
                // Adds or overwrites ztni_id with the lowercased entered ID, which the
                // AuthzServerMetadata constructor requires.
                item["ztni_id"] = ztna_id;

                

                // Logs every pair, including the ztni_id just added.
                foreach (KeyValuePair<string, string> r in item)
                {
                    TrayCommands.trayLogger(TrayCommands.LOGLEVEL.NOTICE, string.Format("{0}: {1}", r.Key, r.Value));
                }

                // Assigned only after every earlier step succeeds, so a failure leaves any earlier
                // value in place.
                authzServerMetadata = new AuthzServerMetadata(item);

            }
            catch (WebException ex)
            {
                //web exceptions with responses
                if (ex.Response != null)
                {
                    // 403 means the ID is unknown; any other HTTP error is logged with its status.
                    if ((ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Forbidden)
                    {
                        TrayCommands.trayLogger(TrayCommands.LOGLEVEL.ERROR, string.Format("Error: 403 the ZTNA ID: '{0}' was not found.",ztna_id));
                        this.DisplayError("The Zero Trust Network Identifier entered is invalid. Please check the entry and try again.");
                    }
                    else
                    {
                        // Any non-403 status shows the same network message as an unreachable
                        // host; for example a 500 logs "Error: 500 from AO service for ZTNA ID:
                        // 'abc'.".
                        TrayCommands.trayLogger(TrayCommands.LOGLEVEL.ERROR, string.Format("Error: {0} from AO service for ZTNA ID: '{1}'.", (int)(ex.Response as HttpWebResponse).StatusCode, ztna_id));
                        this.DisplayError("Discovery services unreachable, please check your network connection and try again.");
                    }
                }
                else if(ex.Status == WebExceptionStatus.NameResolutionFailure || ex.Status == WebExceptionStatus.ConnectFailure)
                {
                    // A connection failure is also logged with this name-resolution message.
                    TrayCommands.trayLogger(TrayCommands.LOGLEVEL.ERROR, string.Format("Error: Name could not be resolved for: {0}", TrayPipeServer.AO_domain));
                    this.DisplayError("Discovery services unreachable, please check your network connection and try again.");
                }
                else
                {
                    TrayCommands.trayLogger(TrayCommands.LOGLEVEL.ERROR, string.Format("There was an error that wasn't caught: {0}", ex?.Status.ToString()));
                    this.DisplayError("Discovery services unreachable, please check your network connection and try again.");
                }
                // Every WebException path clears the entry before returning false.
                ztniTextBox.Text = "";

                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows an error box with the given message under a fixed caption.
        /// </summary>
        public void DisplayError(string errorMessage)
        {
            string messageBoxText = errorMessage;
            string caption = "ZenviNor Exchange Client";
            MessageBoxButton button = MessageBoxButton.OK;
            MessageBoxImage icon = MessageBoxImage.Error;

            MessageBox.Show(messageBoxText, caption, button, icon, MessageBoxResult.Yes);
        }

        private void ztniTextBox_KeyDown(object sender, KeyEventArgs e)
        {

            // Return reuses the button path; KeyEventArgs is a RoutedEventArgs, so it can be
            // passed on, and other keys are ignored.
            if (e.Key == Key.Return)
            {
                Login_Click(sender, e);
            }

        }



    }
}
