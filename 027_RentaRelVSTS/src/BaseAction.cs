/*
 * Base for actions that call the service over HTTP. Execute resolves a personal access token and a
 * server address, taking each from either the shared "VSTS Work Items" options or the action's own
 * properties. It then builds an HttpClient that sends Basic auth and accepts JSON, and hands it to
 * the subclass's ExecuteHttpRequest. Exceptions from that call are reported as error messages and
 * become a false result. Validate checks only the action-level token.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Net.Http;
using RentaRel.CustomActionApi;
using System.Net;

namespace RentaRel.VSTS
{
	public abstract class BaseAction : StandardAction
  {
    protected const string apiVersion = "3.0";

    public BaseAction()
		{
		}

    public override bool Execute()
    {
      RentaRel.CustomActionApi.Interop.IPropertyStore optsProps = this.Context.GetOptionsObject("Other", "VSTS Work Items").Properties;

      string token;
      string server;
      try
      {
        // When overrideCredentials is false, the encrypted Token from the options object is
        // decrypted and expanded; otherwise the action's own encrypted Token is used.
        if (!Properties.PropertyAsBoolean["overrideCredentials"])
        {
          this.SendMessage("Using credentials from Options.", MessageType.Verbose);
          token = Context.ExpandExpression(Context.DecryptString(optsProps.PropertyAsString["Token"]), false);
        }
        else
        {
          token = Context.ExpandExpression(Context.DecryptString(Properties.PropertyAsString["Token"]), false);
          this.SendMessage("Using credentials from Action.", MessageType.Verbose);
        }
      }
      catch (Exception ex)
      {
        // A failure here is rethrown as EWorkItemException, unlike the server step below, which
        // reports the error and returns false.
        throw new EWorkItemException("Credentials could not be expanded : " + ex.Message);
      }

      if (string.IsNullOrEmpty(token))
      {
        this.SendMessage("Personal Access Token is required", MessageType.Error);
        return false;
      }

      try
      {
        if (Properties.PropertyAsBoolean["useDefaultServer"])
          server = this.Context.ExpandExpression(optsProps.PropertyAsString["defaultServer"]);
        else
          server = this.Context.ExpandExpression(Properties.PropertyAsString["serverName"]);

        // A trailing slash is added so relative request paths resolve under the server path;
        // without it the last segment of the base address would be replaced, so a base ending in
        // "/coll" plus "Proj/_apis" would drop "coll".
        if (!server.EndsWith("/"))
          server = server + "/";
      }
      catch (Exception ex)
      {
        this.SendMessage("The server name could not be expanded: " + ex.Message, MessageType.Error);
        return false;
      }

      try
      {
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        using (HttpClient client = new HttpClient())
        {
          // The user name part is left blank, so the Basic header encodes ":" followed by the
          // token.
          var byteArray = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", "", token));
          client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
          client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

          client.BaseAddress = new Uri(server);
          return ExecuteHttpRequest(client);
        }

      }
      catch (Exception ex)
      {
        this.SendMessage("Error executing request : " + ex.Message, MessageType.Error);
        if (ex.InnerException != null)
        {
          // The inner exception's message is sent as a separate, second error line.
          this.SendMessage(ex.InnerException.Message, MessageType.Error);
        }
        return false;
      }
    }

    protected abstract bool ExecuteHttpRequest(HttpClient client);

    public override void Validate()
    {
      // The action's own Token is needed only when it overrides the credentials of the options.
      if (Properties.PropertyAsBoolean["overrideCredentials"] && string.IsNullOrEmpty(Properties.PropertyAsString["Token"]))
        this.ValidateContext.SendValidationErrorMessage("Personal Access Token", "Property cannot be empty");
    }
  }
}
