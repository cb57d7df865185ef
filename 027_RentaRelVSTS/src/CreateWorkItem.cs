/*
 * Creates a work item through the work item tracking REST API. When FailIfExists or EditIfExists
 * is set, it first runs a WIQL query for an item with the same project, type and title.
 * ExecuteHttpRequest drives the flow and calls GetRequestBody to build the JSON Patch document for
 * both the edit request and the create request. Every HTTP call blocks on .Result, and
 * EnsureSuccessStatusCode throws on a non-success status. When saveWorkItemId is set, the
 * resulting id is stored in the variable named by FBVariable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaRel.CustomActionApi;
using RentaRel.CustomActionApi.Interop;


namespace RentaRel.VSTS {

  public class CreateWorkItem : BaseAction {

    /// <summary>
    /// Builds a JSON Patch array from the parallel fields and values lists, matched by index, with
    /// one add operation per pair after both sides are expanded as expressions. If System.Title is
    /// not among the fields, a title operation is appended, so the result is never empty. Example:
    /// fields [System.State], values [Active] and title "Bug X" give add /fields/System.State =
    /// Active, then add /fields/System.Title = Bug X.
    /// </summary>
    private object[] GetRequestBody(string title) {


      var fields = Properties.PropertyAsStrings["fields"];
      var values = Properties.PropertyAsStrings["values"];

      try{

        if(fields.Count > 0){
          SendMessage("Applying field values...", MessageType.Verbose);
        }

        var requestBody = new List<object>();

        var titleExtent = false;
        for(var i=0;i<fields.Count;i++){
          var field = fields.Strings[i];
          var val = values.Strings[i];

          // The match is made on the raw, unexpanded field name. An empty value for the title
          // field falls back to the title argument.
          if(field.Equals("System.Title")){
            titleExtent = true;

            if(String.IsNullOrEmpty(val)){
              val = title;
            }
          }

          if(!Context.TryExpandExpression("Field To Set",field,true,out field)){
            throw new EWorkItemException("Could not expand field name.");
          }

          if(!Context.TryExpandExpression("Value for field " + field, val,false,out val)){
            throw new EWorkItemException("Could not expand value for field " + field);
          }



          // A null value is sent as an empty string.
          requestBody.Add(new {
            op    = "add",
            path = $"/fields/{field}",
            value = val == null ? "" : val
          });
        }

        if(!titleExtent){
          requestBody.Add(new{
            op = "add",
            path = "/fields/System.Title",
            value = title == null ? "" : title
          });
        }

        return requestBody.ToArray();
      }
      catch (EWorkItemException){
        throw;
      }
      catch (Exception e){
        throw new EWorkItemException(("An error occured while applying field values : " + e.Message));
      }


    }

    protected override bool ExecuteHttpRequest(HttpClient client) {


      string projectName;
      string title;
      string witName;
      string requestUri;
      StringContent body;

      try{
        projectName = ExpandProperty("projectName", true);
        title = ExpandProperty("workItemName", true);
        witName = ExpandProperty("workItemTypeName", true);
      }
      catch (Exception e){
        throw new EWorkItemException("Could not expand new work item parameters : " + e.Message);
      }

      // Either flag turns on the existence check. With neither set, the code goes straight to
      // creation.
      var failIfExists = Properties.PropertyAsBoolean["FailIfExists"];
      var editIfExists = Properties.PropertyAsBoolean["EditIfExists"];

      if(failIfExists || editIfExists){
        SendMessage("Checking to see if work item already exists...",MessageType.Verbose);

        // Single quotes are doubled so each value can sit inside a WIQL string literal, for
        // example it's becomes it''s.
        var query = "SELECT Id FROM WorkItems WHERE [Team Project] = '" + (projectName ?? "").Replace("'", "''") + "' AND [Work Item Type] = '" + (witName ?? "").Replace("'", "''") + "' AND [Title] = '" + (title ?? "").Replace("'", "''") + "'";

        // The query names the project, as the service answers it across the whole collection, so
        // an item with that title in another project does not count as existing.
        requestUri = String.IsNullOrEmpty(projectName) ? "_apis/wit/wiql?api-version=3.0" : projectName + "/_apis/wit/wiql?api-version=3.0";

        SendMessage(string.Format("Querying resource : {0}{1}", client.BaseAddress, requestUri), MessageType.Verbose);

        body = new StringContent(JsonConvert.SerializeObject(new {query = query}),System.Text.Encoding.UTF8,"application/json");


        using (var httpResponse = client.PostAsync(requestUri, body).Result) {
          httpResponse.EnsureSuccessStatusCode();

          var responseText = httpResponse.Content.ReadAsStringAsync().Result;
          var json = JsonConvert.DeserializeObject<dynamic>(responseText);
          // When several items share the title, only the first match is edited. If none match,
          // control falls through to creation below.
          if(json.workItems.Count > 0) {
            if (failIfExists){
              throw new EWorkItemException("The specified work item (" + title + ") of type " + witName + " already exists in this project.");
            }

            SendMessage("Work item already exists. Editing fields only.",MessageType.Info);


            var id = json.workItems[0].id as JToken;
            var witId = id.Value<int>();

            if((id as JToken) != null) {
              SendMessage($"Existing work item has Id {witId}", MessageType.Verbose);
            }

            // The edit goes to the collection-level work item URI by id, without the project
            // segment.
            requestUri = string.Format("_apis/wit/workitems/{0}?api-version={1}", witId, apiVersion);

            body = new StringContent(JsonConvert.SerializeObject(GetRequestBody(title)), System.Text.Encoding.UTF8, "application/json-patch+json");

            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) {Content = body};

            using (var httpPatchResponse = client.SendAsync(request).Result) {
              httpPatchResponse.EnsureSuccessStatusCode();
              responseText = httpPatchResponse.Content.ReadAsStringAsync().Result;

              SendMessage(string.Format("Workitem with id : {0} updated.", witId), MessageType.Success);
            }

            if(Properties.PropertyAsBoolean["saveWorkItemId"] && !string.IsNullOrEmpty(Properties.PropertyAsString["FBVariable"])){
              Context.SetVariable(Properties.PropertyAsString["FBVariable"], witId);
            }

            // Returning here skips creation, so with EditIfExists an existing item is updated
            // rather than duplicated.
            return true;
          }


        }
      }

      // The type name is URI-escaped because it forms the $type path segment, so User Story
      // becomes User%20Story.
      witName = Uri.EscapeDataString(witName);
      requestUri = projectName + "/_apis/wit/workitems/$" + witName + "?api-version=3.0";


      SendMessage(string.Format("Querying resource : {0}{1}", client.BaseAddress, requestUri),MessageType.Verbose);


      body = new StringContent(JsonConvert.SerializeObject(GetRequestBody(title)), System.Text.Encoding.UTF8, "application/json-patch+json");


      var request2 = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) {Content = body};

      using (var httpResponse = client.SendAsync(request2).Result) {
        httpResponse.EnsureSuccessStatusCode();

        var responseText = httpResponse.Content.ReadAsStringAsync().Result;
        var json = JsonConvert.DeserializeObject<dynamic>(responseText);


        var id = -1;

        // A success status with no id in the body is reported as an error and returns false.
        if (json.id != null) {
          id = (json.id as JToken).Value<int>();
          SendMessage(string.Format("Workitem with id : {0} created.", id), MessageType.Success);
        }
        else {
          SendMessage("Rest called indicated success, however no workitem was returned.", MessageType.Error);
          return false;
        }

        // The new id is stored only when saveWorkItemId is set and a variable name is given.
        if(Properties.PropertyAsBoolean["saveWorkItemId"] && !string.IsNullOrEmpty(Properties.PropertyAsString["FBVariable"]) && id != -1){
          Context.SetVariable(Properties.PropertyAsString["FBVariable"], id);
        }

      }

      return true;
    }


  }

}
