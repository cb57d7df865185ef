/*
 * Edits existing work items, selected either by a work item query or as a single item depending on
 * selectByWorkItemQuery, using methods inherited from QueryWorkItems. Each item is patched in turn
 * with the same configured field values. The first failed edit stops the run and returns false,
 * leaving earlier edits in place. Finding no items counts as success.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using RentaRel.CustomActionApi;


namespace RentaRel.VSTS {




  public class EditWorkItems : QueryWorkItems {

    protected override bool ExecuteHttpRequest(HttpClient client) {

      SendMessage("Querying for work items...",MessageType.Verbose);
      JObject[] workItems;
      if (Properties.PropertyAsBoolean["selectByWorkItemQuery"]){
        workItems = GetWorkItems(client);
      }
      else{
        workItems = GetWorkItem(client);
      }

      if(workItems.Length == 0){
        SendMessage("No matching Work Items were found.", MessageType.Info);
        return true;
      }


      SendMessage($"Found {workItems.Length} work item(s), processing....", MessageType.Verbose);

      foreach (var workItem in workItems) {
        if(!DoEditWorkItem(client, workItem )){
          return false;
        }
      }
      return true;
    }



    /// <summary>
    /// Patches one item at the url returned by the query, with api-version appended. Errors from
    /// the request are reported and turned into false. GetRequestBody runs outside the try, so its
    /// EWorkItemException propagates to the caller.
    /// </summary>
    private bool DoEditWorkItem(HttpClient client, JObject workItem) {

      var uri = workItem.Value<string>("url");
      var fields = workItem.Value<JObject>("fields");
      var id = workItem.Value<long>("id");
      var title = fields.Value<string>("System.Title");
      SendMessage($"Editing work item id:{id} \"{title}\"",MessageType.Verbose);

      // The body is rebuilt for each item, so expressions are expanded again every time.
      var body = GetRequestBody();


      var requestUri = uri + "?api-version=3.0";


      SendMessage("Updating resource : " + requestUri, MessageType.Verbose);

      var content = new StringContent(JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json-patch+json");

      var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };

      try{
        using (var httpResponse = client.SendAsync(request).Result) {
          httpResponse.EnsureSuccessStatusCode();
        }

        SendMessage($"Work item id:{id} \"{title}\" updated ok.", MessageType.Success);
      }
      catch (Exception e){
        SendMessage("Error updating action : " + e.Message , MessageType.Error);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Builds the JSON Patch by field index as in the create action, but without title handling. An
    /// empty fields list throws instead of producing an empty patch.
    /// </summary>
    private object[] GetRequestBody() {


      var fields = Properties.PropertyAsStrings["fields"];
      var values = Properties.PropertyAsStrings["values"];

      try {
        if (fields.Count > 0) {
          SendMessage("Applying field values...", MessageType.Verbose);
        }
        else {
          throw new EWorkItemException("No fields to update!");
        }

        var requestBody = new List<object>();


        for (var i = 0; i < fields.Count; i++) {
          var field = fields.Strings[i];
          var val = values.Strings[i];

          if (!Context.TryExpandExpression("Field To Set", field, true, out field)) {
            throw new EWorkItemException("Could not expand field name.");
          }

          if (!Context.TryExpandExpression("Value for field " + field, val, false, out val)) {
            throw new EWorkItemException("Could not expand value for field " + field);
          }


          requestBody.Add(new {
            op = "add",
            path = $"/fields/{field}",
            value = val == null ? "" : val
          });
        }



        return requestBody.ToArray();
      }
      catch (EWorkItemException) {
        // Errors raised above pass through, and other exceptions are wrapped with their message.
        throw;
      }
      catch (Exception e) {
        throw new EWorkItemException(("An error occured while applying field values : " + e.Message));
      }

    }


  }
}
