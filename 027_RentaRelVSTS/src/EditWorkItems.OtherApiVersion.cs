/*
 * Applies the same configured field values to every work item returned by one of two inherited
 * lookups, chosen by selectByWorkItemQuery. ExecuteHttpRequest handles the items in order and
 * stops at the first failed update, so earlier items stay changed. DoEditWorkItem sends a JSON
 * Patch PATCH to each item's own url, rebuilding the body per item through GetRequestBody.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RentaRel.CustomActionApi;

namespace RentaRel.VSTS
{
    public class EditWorkItems : QueryWorkItems
    {
        protected override bool ExecuteHttpRequest(HttpClient client)
        {
            SendMessage("Querying for work items...", MessageType.Both);

            JObject[] work_items;
            if(Properties.get_PropertyAsBoolean("selectByWorkItemQuery"))
                work_items = GetWorkItems(client);
            else
                work_items = GetWorkItem(client);


            // Finding nothing is treated as success and only produces a warning.
            if (work_items.Length == 0)
            {
                SendMessage("No matching Work Items were found.", MessageType.Warning);
                return true;
            }

            SendMessage(string.Format("Found {0} work item(s), processing....", work_items.Length), MessageType.Both);
            foreach (var item in work_items)
            {
                if (!DoEditWorkItem(client, item))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reads url, fields and id from the lookup's JSON object; the title is used only in
        /// messages. Request errors are caught and returned as false, but GetRequestBody runs
        /// outside the try, so its exceptions reach the caller.
        /// </summary>
        private bool DoEditWorkItem(HttpClient client, JObject workItem)
        {
            var url = workItem.Value<string>("url");
            var fields = workItem.Value<JObject>("fields");
            var id = workItem.Value<long>("id");
            var title = fields.Value<string>("System.Title");
            SendMessage(string.Format("Editing work item id:{0} \"{1}\"",id, title), MessageType.Both);
            // The body is rebuilt for each item, so field expressions are expanded again every
            // time.
            var body = GetRequestBody();

            var resource = url + "?api-version=3.0";
            SendMessage("Updating resource : " + resource, MessageType.Both);
            var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json-patch+json");
            var msg = new HttpRequestMessage(new HttpMethod("PATCH"), resource) { Content = content };
            try
            {
                using (var result = client.SendAsync(msg).Result)
                {
                    result.EnsureSuccessStatusCode();
                }
                SendMessage(String.Format("Work item id:{0} \"{1}\" updated ok.", id, title), MessageType.Success);
            }
            catch (Exception e)
            {
                SendMessage("Error updating action : " + e.Message, MessageType.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the create path, no title operation is added. An empty fields list throws, so
        /// every patch changes at least one field.
        /// </summary>
        private object[] GetRequestBody()
        {
            var field_names = Properties.get_PropertyAsStrings("fields");
            var field_values = Properties.get_PropertyAsStrings("values");
            try
            {
                if (field_names.Count > 0)
                    SendMessage("Applying field values...", MessageType.Both);
                else
                    throw new EWorkItemException("No fields to update!");

                var workitem = new List<object>();

                for (var i = 0; i < field_names.Count; i++)
                {
                    var name = field_names[i];
                    var value = field_values[i];

                    if (!Context.TryExpandExpression("Field To Set", name, true, ref name))
                        throw new EWorkItemException("Could not expand field name.");
                    if (!Context.TryExpandExpression("Value for field " + name, value, false, ref value))
                        throw new EWorkItemException("Could not expand value for field " + name);

                    // In JSON Patch, add on an existing field replaces its value, so this both
                    // sets and overwrites fields; a null value is sent as an empty string.
                    workitem.Add(new { op = "add", path = "/fields/" + name, value = value ?? "" });
                }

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
    }
}
