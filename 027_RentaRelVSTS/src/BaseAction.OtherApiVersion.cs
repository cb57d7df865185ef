/*
 * Authenticates an HTTP client for a work-item service call and hands it to the concrete action.
 * Execute first resolves the personal access token, either from the shared VSTS Work Items options
 * or, when overrideCredentials is set, from the action's own Token property. It then resolves the
 * server from the options default or the action's serverName. Finally it builds a Basic-auth
 * client with that base address and returns whatever ExecuteHttpRequest returns. Validate checks
 * the token setting at design time.
 */
using System;


using System.Linq;

using System.Text;


using RentaRel.CustomActionApi;

using RentaRel.CustomActionApi.Interop;

using RentaRel.VSTS.StringConverters;



using System.Net.Http;


using System.ServiceModel.Channels;

using System.ServiceModel;

using System.Net.Http.Headers;

using Newtonsoft.Json;



namespace RentaRel.VSTS

{
    public abstract partial class BaseAction : StandardAction

    {
        public BaseAction()

        {

        }



        public override bool Execute()

        {
            // Shared options store, which supplies the token and the default server whenever the
            // action does not override them.
            IPropertyStore _propertyStore = Context.GetOptionsObject("Other", "VSTS Work Items").Properties;



            // harvest credentials

            string credentials;

            // A failure here is rethrown as EWorkItemException instead of being reported, so it
            // leaves Execute rather than returning false.
            try
            {

                if (Properties.PropertyAsBoolean["overrideCredentials"] == false)
                {

                    SendMessage("Using credentials from Options.", MessageType.Detail);

                    credentials = Context.ExpandExpression(Context.DecryptString(_propertyStore["Token"]), false);

                }

                else
                {

                    credentials = Context.ExpandExpression(Context.DecryptString(Properties["Token"]), false);
                    SendMessage("Using credentials from Action.", MessageType.Detail);
                }
            }

            catch(Exception ex) 
            {

                                throw new RentaRel.VSTS.EWorkItemException(String.Concat("Credentials could not be expanded : ", ex.Message));

            }



            // An empty token from either source stops the action before any request is made.
            if (string.IsNullOrEmpty(credentials))

            {

                SendMessage("Personal Access Token is required", MessageType.Error);

                return false;

            }



            // harvest basic information
            String server;

            try

            {

                if (Properties.PropertyAsBoolean["useDefaultServer"])
                {

                    server = Context.ExpandExpression(_propertyStore["defaultServer"], true);

                }

                else
                {

                    server = Context.ExpandExpression(Properties["serverName"], true);

                }



                if (!server.EndsWith("/"))

                {

                    server += "/";

                }

            }

            catch (Exception ex)

            {

                SendMessage("The server name could not be expanded: " + ex.Message, MessageType.Error);

                return false;

            }



            // Try the actions HTTP Request


            try
            {
                using (HttpClient client = new HttpClient())
                {

                    // The user-name part is left empty and the token goes after the colon: token
                    // abc becomes :abc, encoded as OmFiYw==.
                    String authenticationKey = Convert.ToBase64String(ASCIIEncoding.ASCII.GetBytes(string.Format("{0}:{1}", "", credentials)));

                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authenticationKey);

                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    client.BaseAddress = new Uri(server);

                    // The client is disposed when the override returns. Any exception it throws,
                    // including EWorkItemException and HTTP status errors, is caught below and
                    // becomes a false result.
                    return ExecuteHttpRequest(client);
                }
            }           

            catch (Exception ex)
            {
                SendMessage("Error executing request : " + ex.Message, MessageType.Error);
                //General exception, show more of the details. The REST call sometimes replies with friendly readbale error messages that we want to catch, but also
                // Sometimes we get casting errors which are entirely unfriendly. The below will show the message AND the inner exception to diagnose things.
                if (ex.InnerException != null)
                {
                    SendMessage(ex.InnerException.Message, MessageType.Error);
                }
                return false;
            }

        }



        /// <summary>
        /// Only sends a validation message; it changes no property and does not block Execute.
        /// </summary>
        public override void Validate()

        {

            // The action's own Token is needed only with overrideCredentials; the double negation
            // is true exactly when it is empty.
            if (Properties.PropertyAsBoolean["overrideCredentials"] && !string.IsNullOrEmpty(Properties["Token"]) == false) 

            {

                ValidateContext.SendValidationErrorMessage("Personal Access Token", "Property cannot be empty");

            }

        }
    }
}
