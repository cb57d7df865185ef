/*
 * Copies work items as new ones. The items come from the inherited query helpers. Each item is
 * rebuilt as a JSON Patch document from its source fields, with configured overrides and
 * adjustments to title, project and type, then sent as a PATCH that creates a new item. Copying
 * stops at the first item that fails, and HTTP or parsing errors propagate to the base Execute,
 * which reports them and returns false.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using RentaRel.CustomActionApi;

namespace RentaRel.VSTS
{
  public class CopyWorkItems : QueryWorkItems
  {
    protected override bool ExecuteHttpRequest(HttpClient client)
    {
      this.SendMessage("Querying for work items...", MessageType.Verbose);
      JObject[] workItems;
      // selectByWorkItemQuery picks which inherited retrieval method supplies the items; either
      // way an empty result is a warning and a success, not a failure.
      if (Properties.PropertyAsBoolean["selectByWorkItemQuery"])
      {
        workItems = GetWorkItems(client);
      }
      else
      {
        workItems = GetWorkItem(client);
      }

      if (workItems.Length == 0)
      {
        this.SendMessage("No matching Work Items were found.", MessageType.Warning);
        return true;
      }

      this.SendMessage(string.Format("Found {0} work item(s), processing....", workItems.Length), MessageType.Verbose);

      string newProject = string.Empty;
      string newType = string.Empty;

      // When SetNewWorkItemType is off, newProject and newType stay empty, so DoCopyWorkItem falls
      // back to each source item's own System.TeamProject and System.WorkItemType.
      bool hasNewType = Properties.PropertyAsBoolean["SetNewWorkItemType"];
      if (hasNewType)
      {
        try
        {
          newProject = this.Context.ExpandExpression(Properties.PropertyAsString["NewItemProject"]);
          newType = this.Context.ExpandExpression(Properties.PropertyAsString["NewItemType"]);
        }
        catch (System.Exception ex)
        {
          throw new EWorkItemException("Could not expand new project/type properties : " + ex.Message);
        }
      }

      foreach (var workItem in workItems)
      {
        // The loop returns false at the first item whose response has no new id, and copies made
        // before it stay created.
        if (!DoCopyWorkItem(client, workItem, hasNewType, newProject, newType))
          return false;
      }

      return true;
    }

    protected bool DoCopyWorkItem(HttpClient client, JObject workItem, bool copyWithNewType, string destProjectName, string destItemType)
    {

      var fields = ((JToken)workItem).Value<JObject>("fields");
      var workItemId = ((JToken)workItem).Value<long>("id");
      var workItemTitle = ((JToken)fields).Value<string>("System.Title");
      this.SendMessage(string.Format("Copying work item id:{0} \"{1}\"", workItemId, workItemTitle), MessageType.Verbose);

      string workItemState = ((JToken)fields).Value<string>("System.State");
      string destType = string.IsNullOrEmpty(destItemType) ? ((JToken)fields).Value<string>("System.WorkItemType") : destItemType;
      string dstProject = string.IsNullOrEmpty(destProjectName) ? ((JToken)fields).Value<string>("System.TeamProject") : destProjectName;

      var valuesDict = new Dictionary<string, string>();
      // Each source field is copied into a string dictionary, which GetRequestBody then edits into
      // the final field set.
      foreach (var v in fields)
      {
        valuesDict.Add(v.Key, ((JToken)fields).Value<string>(v.Key));
      }
      var newBody = this.GetRequestBody(workItemTitle, dstProject, destType, valuesDict);

      // Escaping happens after the body is built, so field values keep the plain names and only
      // the URL carries the escaped form, e.g. "My Project" becomes "My%20Project".
      destType = System.Uri.EscapeUriString(destType);
      dstProject = System.Uri.EscapeUriString(dstProject);

      // The path is relative to the client's BaseAddress, e.g. project "Proj" and type "Bug" give
      // "Proj/_apis/wit/workitems/$Bug?api-version=3.0".
      var url = dstProject + "/_apis/wit/workitems/$" + destType + "?api-version=" + apiVersion;

      var content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(newBody), Encoding.UTF8, "application/json-patch+json");

      var request = new HttpRequestMessage(new HttpMethod("PATCH"), url) { Content = content };
      string responseString;
      // The call blocks on Result; EnsureSuccessStatusCode throws on a non-success status, and
      // BaseAction.Execute catches and reports it.
      using (var response = client.SendAsync(request).Result)
      {
        response.EnsureSuccessStatusCode();

        responseString = response.Content.ReadAsStringAsync().Result;
      }

      var result = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(responseString);
      var newIdInt = -1;

      // Success is judged by an id in the response body; a success status without one still fails
      // the copy.
      if (result.id != null)
      {
        newIdInt = Extensions.Value<int>((dynamic)result.id as JToken);
        this.SendMessage(string.Format("Workitem with id : {0} created.", newIdInt), MessageType.Information);
      }
      else
      {
        this.SendMessage("Rest called indicated success, however no workitem was returned.", MessageType.Error);
        return false;
      }
      return true;
    }

    private object[] GetRequestBody(string oldTitle, string projectName, string workItemType, Dictionary<string, string> fieldsDictionary)
    {
      // fields and values are parallel lists: the value at index i belongs to the field at index
      // i, and a shorter values list throws, which is wrapped below.
      var fieldsList = Properties.PropertyAsStrings["fields"];
      var valuesList = Properties.PropertyAsStrings["values"];

      try
      {
        if (fieldsList.Count > 0)
        {
          this.SendMessage("Applying field values...", MessageType.Verbose);
        }

        var operations = new List<object>();
        bool titleFound = false;
        for (int i = 0; i < fieldsList.Count; ++i)
        {
          string fieldPath = fieldsList[i];
          string value = valuesList[i];
          // The title check runs on the unexpanded field name, so only a literal System.Title
          // entry suppresses the default "Copy of" title.
          if (fieldPath.Equals("System.Title"))
            titleFound = true;

          if (!this.Context.TryExpandExpression("Field To Set", fieldPath, true, out fieldPath))
            throw new EWorkItemException("Could not expand field name.");

          if (!this.Context.TryExpandExpression("Value for field " + fieldPath, value, false, out value))
            throw new EWorkItemException("Could not expand value for field " + fieldPath);

          fieldsDictionary[fieldPath] = value;
        }

        if (!titleFound)
        {
          fieldsDictionary["System.Title"] = "Copy of " + oldTitle;
        }

        // replace the project area/iterations if the project has changed.
        string oldProject = fieldsDictionary["System.TeamProject"];
        // The old project name is replaced wherever it occurs in the area and iteration paths,
        // e.g. "Old\Team A" with project "New" becomes "New\Team A"; an unchanged project leaves
        // them as they are.
        if (fieldsDictionary.ContainsKey("System.AreaPath"))
          fieldsDictionary["System.AreaPath"] = fieldsDictionary["System.AreaPath"].Replace(oldProject, projectName);

        if (fieldsDictionary.ContainsKey("System.IterationPath"))
          fieldsDictionary["System.IterationPath"] = fieldsDictionary["System.IterationPath"].Replace(oldProject, projectName);

        //now override the project and type. 
        fieldsDictionary["System.TeamProject"] = projectName;
        fieldsDictionary["System.WorkItemType"] = workItemType;

        // we really shouldn't be copying the dates!!
        fieldsDictionary.Remove("System.CreatedDate");
        fieldsDictionary.Remove("System.ChangedDate");
        // Read-only fields are dropped as well, since the service assigns them itself.
        foreach (var readOnlyField in new[] { "System.Id", "System.Rev", "System.AuthorizedDate", "System.RevisedDate", "System.Watermark", "System.AuthorizedAs", "System.PersonId", "System.CreatedBy", "System.ChangedBy", "System.AreaId", "System.IterationId", "System.NodeName", "System.CommentCount", "System.BoardColumn", "System.BoardColumnDone", "System.BoardLane" })
          fieldsDictionary.Remove(readOnlyField);

        foreach (var kv in fieldsDictionary)
        {
          // Every remaining field becomes an "add" operation on /fields/<name>, with null values
          // sent as empty strings.
          operations.Add(new { op = "add", path = "/fields/" + kv.Key, value = kv.Value ?? "" });

        }

        return operations.ToArray();
      }
      catch (EWorkItemException ex)
      {
        // EWorkItemException from the expansion checks is rethrown as is, while any other
        // exception is wrapped with a generic message.
        throw ex;
      }
      catch (System.Exception ex)
      {
        throw new EWorkItemException("An error occured while applying field values : " + ex.Message);
      }

    }
  }
}
