/*
 * Creates a work item through the work item tracking REST API. When FailIfExists or EditIfExists
 * is set, it first runs a WIQL query for an item with the same type and title in the project.
 * ExecuteHttpRequest expands the project, title and type properties, then throws, patches the
 * first match, or sends a create request. Both write paths build their JSON Patch body with
 * GetRequestBody, which pairs the fields and values lists by index and expands each entry through
 * Context. When saveWorkItemId is set and FBVariable is non-empty, the resulting id is stored in
 * that variable.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using RentaRel.CustomActionApi;

namespace RentaRel.VSTS
{
    public class CreateWorkItem : BaseAction
    {
        /// <summary>
        /// Builds one JSON Patch add operation per configured field, in list order, so the i-th
        /// value belongs to the i-th name. A System.Title operation is always present. An empty
        /// configured value for it falls back to the title argument, and if no field is named
        /// System.Title, a title operation is appended last.
        /// </summary>
        private object[] GetRequestBody(string title)
        {
            var field_names = Properties.get_PropertyAsStrings("fields");
            var field_values = Properties.get_PropertyAsStrings("values");
            try
            {
                if (field_names.Count > 0)
                    SendMessage("Applying field values...", MessageType.Both);
                var workitem = new List<object>();
                var title_found = false;
                for (var i = 0; i < field_names.Count; i++)
                {
                    var name = field_names[i];
                    var value = field_values[i];
                    // The comparison is case-sensitive and runs before expansion, so a name that
                    // only expands to System.Title is not recognised and the title is appended as
                    // well.
                    if (name.Equals("System.Title"))
                    {
                        title_found = true;
                        if (string.IsNullOrEmpty(value))
                            value = title;
                    }

                    if (!Context.TryExpandExpression("Field To Set", name, true, ref name))
                        throw new EWorkItemException("Could not expand field name.");
                    if (!Context.TryExpandExpression("Value for field " + name, value, false, ref value))
                        throw new EWorkItemException("Could not expand value for field " + name);
                    
                    // A null expanded value is sent as an empty string, not as JSON null.
                    workitem.Add(new { op = "add", path = "/fields/" + name, value = value ?? "" });
                }
                if (!title_found)
                    workitem.Add(new { op = "add", path = "/fields/System.Title", value = title ?? "" });

                return workitem.ToArray();
            }
            catch (EWorkItemException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new EWorkItemException("An error occured while applying field values : " + e.Message);
            }
           
        }

        /// <summary>
        /// Returns true after a create or edit and false when the create response carries no id.
        /// Error statuses throw from EnsureSuccessStatusCode, and each .Result blocks the calling
        /// thread until the request completes.
        /// </summary>
        protected override bool ExecuteHttpRequest(HttpClient client)
        {
            string subpath;
            string title;
            string type;
            try
            {
                subpath = ExpandProperty("projectName", true);
                title = ExpandProperty("workItemName", true);
                type = ExpandProperty("workItemTypeName", true);
            }
            catch (Exception e)
            {
                throw new EWorkItemException("Could not expand new work item parameters : " + e.Message);
            }

            var failIfExists = Properties.get_PropertyAsBoolean("FailIfExists");
            var editIfExists = Properties.get_PropertyAsBoolean("EditIfExists");
            
            if (failIfExists || editIfExists)
            {
                SendMessage("Checking to see if work item already exists...", MessageType.Both);

                // Values sit inside single-quoted WIQL literals, so each quote is doubled, e.g.
                // O'Brien becomes 'O''Brien'. The arguments are in a different order from the
                // text: {0} is the type, {1} the title, {2} the project.
                var query = string.Format("SELECT Id FROM WorkItems WHERE [Team Project] = '{2}' AND [Work Item Type] = '{0}' AND [Title] = '{1}'", (type ?? "").Replace("'", "''"), (title ?? "").Replace("'", "''"), (subpath ?? "").Replace("'", "''"));
                // The query names the project, as the service answers it across the whole collection,
                // so an item with that title in another project does not count as existing.
                var queryResource = string.IsNullOrEmpty(subpath) ? "_apis/wit/wiql?api-version=3.0" : subpath + "/_apis/wit/wiql?api-version=3.0";

                SendMessage(string.Format("Querying resource : {0}{1}", client.BaseAddress, queryResource), MessageType.Both);
                var content = new StringContent(JsonConvert.SerializeObject(new { query = query }), Encoding.UTF8, "application/json");
                string queryResult;
                using (var httpResult = client.PostAsync(queryResource, content).Result)
                {
                    httpResult.EnsureSuccessStatusCode();
                    queryResult = httpResult.Content.ReadAsStringAsync().Result;
                }
                dynamic responseJson = JsonConvert.DeserializeObject(queryResult);

                // Only the first match is edited, even if the query returns several items.
                if (responseJson.workItems.Count > 0)
                {
                    if (failIfExists)
                        throw new EWorkItemException("The specified work item (" + title +") of type " + type + " already exists in this project.");

                    SendMessage("Work item already exists. Editing fields only.", MessageType.Warning);
                    var workItemId = (JToken)responseJson.workItems[0].id;
                    var id = workItemId.Value<int>();
                    if(workItemId != null)
                        SendMessage("Existing work item has Id " + id, MessageType.Both);

                    // The edit goes to the item's id path without the project prefix used by the
                    // query.
                    var editResource = string.Format("_apis/wit/workitems/{0}?api-version={1}", id, apiVersion);
                    // The patch body re-sends the title as well as the configured fields, so the
                    // existing item's title is rewritten with the same value.
                    content = new StringContent(JsonConvert.SerializeObject(GetRequestBody(title)), Encoding.UTF8, "application/json-patch+json");
                    var httpRequest = new HttpRequestMessage(new HttpMethod("PATCH"), editResource) { Content = content };
                    using (var httpResult = client.SendAsync(httpRequest).Result)
                    {
                        httpResult.EnsureSuccessStatusCode();
                        queryResult = httpResult.Content.ReadAsStringAsync().Result;
                        SendMessage(string.Format("Workitem with id : {0} updated.", id), MessageType.Success);
                    }

                    if (Properties.get_PropertyAsBoolean("saveWorkItemId"))
                    {
                        if (!string.IsNullOrEmpty(Properties["FBVariable"]))
                        {
                            Context.SetVariable(Properties["FBVariable"], id);
                        }
                    }

                    return true;
                }
            }
            // Escaped for the URL path, so a type such as Product Backlog Item becomes
            // Product%20Backlog%20Item; the $ prefix marks the segment as a work item type for
            // creation.
            type = Uri.EscapeDataString(type);

            var resource = subpath + "/_apis/wit/workitems/$" + type + "?api-version=3.0";
            SendMessage(string.Format("Querying resource : {0}{1}", client.BaseAddress, resource), MessageType.Both);
            var body = GetRequestBody(title);

            var createContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json-patch+json");
            var msg = new HttpRequestMessage(new HttpMethod("PATCH"), resource) { Content = createContent };
            string result;
            using (var httpResult = client.SendAsync(msg).Result)
            {
                httpResult.EnsureSuccessStatusCode();
                result = httpResult.Content.ReadAsStringAsync().Result;
            }
            dynamic r_json = JsonConvert.DeserializeObject(result);
            var work_id = -1;
            // A success status alone is not enough: a body without an id is reported as an error
            // and the action fails.
            if (r_json.id != null)
            {
                var workItemId = (JToken)r_json.id;
                work_id = workItemId.Value<int>();
                SendMessage(string.Format("Workitem with id : {0} created.", work_id), MessageType.Success);
            }
            else
            {
                SendMessage("Rest called indicated success, however no workitem was returned.", MessageType.Error);
                return false;
            }

            // The id is saved only if both saveWorkItemId is set and FBVariable names a variable.
            if (Properties.get_PropertyAsBoolean("saveWorkItemId"))
            {
                if (!string.IsNullOrEmpty(Properties["FBVariable"]))
                {
                    if(work_id != -1)
                        Context.SetVariable(Properties["FBVariable"], work_id);
                }
            }

            return true;
        }
    }
}
