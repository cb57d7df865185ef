/*
 * Copies work items, either every result of a work item query or a single item, by creating a new
 * item for each through a JSON Patch request. ExecuteHttpRequest receives the authenticated client
 * from Execute, fetches the source items, optionally resolves a destination project and type, and
 * copies the items one by one. DoCopyWorkItem flattens each item's fields to strings and has
 * GetRequestBody apply the user's field settings and remove fields the service sets. It then
 * PATCHes the result to the workitems endpoint and requires a new id in the response.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Text;

using RentaRel.CustomActionApi;


using System.Xml.XPath;

using RentaRel.CustomActionApi.Interop;

using RentaRel.VSTS.StringConverters;



using System.Net.Http;

using Newtonsoft.Json;

using Newtonsoft.Json.Linq;



namespace RentaRel.VSTS
{
    public class CopyWorkItems :QueryWorkItems
    {
        protected override bool ExecuteHttpRequest(HttpClient client)
        {

            SendMessage("Querying for work items...", CustomActionApi.MessageType.Detail);



            JObject[] items;
 
            // Both lookups return the source items as JSON objects.
            if (Properties.PropertyAsBoolean["selectByWorkItemQuery"])
            {
                items = GetWorkItems(client);
            }
            else
            {
                items = GetWorkItem(client);
            }

            if (items.Length == 0)
            {
                SendMessage("No matching Work Items were found.", CustomActionApi.MessageType.Warning);
                return true; // success, even though it didn't do anything
            }

            SendMessage(String.Format("Found {0} work item(s), processing....", items.Length), MessageType.Detail);

            var newProjectName = String.Empty;
            var newItemType = String.Empty;
            
            var copyWithNewType = Properties.PropertyAsBoolean["SetNewWorkItemType"];
            // Without SetNewWorkItemType both destination values stay empty, so DoCopyWorkItem
            // reuses each source item's own project and type. An expansion that yields an empty
            // string has the same effect.
            if (copyWithNewType)
            {
                try
                {
                    newProjectName = Context.ExpandExpression(Properties["NewItemProject"], true);
                    newItemType = Context.ExpandExpression(Properties["NewItemType"], true);

                }
                catch (Exception ex)
                {
                    throw new RentaRel.VSTS.EWorkItemException(String.Concat("Could not expand new project/type properties : ", ex.Message));
                }
            }


            // Items are copied in order, and the loop stops at the first failed copy; items
            // already created are left in place.
            foreach (var item in items)
            {
                if (!DoCopyWorkItem(client, item, copyWithNewType, newProjectName, newItemType))
                {
                    return false;
                }
            }

            return true;

        }


        protected bool DoCopyWorkItem(HttpClient client, JObject workItem, bool copyWithNewType, String destProjectName, String destItemType)
        {
            var fields = workItem.Value<JObject>("fields");

            var id = workItem.Value<long>("id");

            var title = fields.Value<string>("System.Title");
            SendMessage(String.Format("Copying work item id:{0} \"{1}\"", id, title), MessageType.Detail);

  

            var currentState = fields.Value<string>("System.State");

            var itemType = String.IsNullOrEmpty(destItemType) ? fields.Value<string>("System.WorkItemType") : destItemType;

            var projectName = String.IsNullOrEmpty(destProjectName) ? fields.Value<string>("System.TeamProject") : destProjectName;

            Dictionary<String, String> dictionary = new Dictionary<String, String>();

            // Every source field is stored in its string form, and GetRequestBody later overrides
            // and prunes this dictionary.
            foreach (KeyValuePair<String, JToken> entry in fields)
            {
                dictionary.Add(entry.Key,fields.Value<string>(entry.Key));

            }
       
            // The body gets the unescaped names because they are stored as field values; only the
            // copies used in the URL are escaped below.
            var values = this.GetRequestBody(title, projectName, itemType,dictionary);

            itemType = Uri.EscapeUriString(itemType);
            projectName = Uri.EscapeUriString(projectName);
           
            // The path is relative to the client's base address. For project My Project and type
            // User Story it is My%20Project/_apis/wit/workitems/$User%20Story?api-version=3.0.
            var uri = projectName + "/_apis/wit/workitems/$" + itemType + "?api-version=3.0";



            StringContent content = new StringContent(JsonConvert.SerializeObject(values), System.Text.Encoding.UTF8, "application/json-patch+json");

            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), uri) { Content = content };

            string resultJson;
            using (var result = client.SendAsync(request).Result)
            {
                // A non-success status throws HttpRequestException, which Execute reports as an
                // error.
                result.EnsureSuccessStatusCode();
                resultJson = result.Content.ReadAsStringAsync().Result;
            }

            dynamic jsonResult = JsonConvert.DeserializeObject(resultJson);

            var newID = -1;
            // A success response without an id counts as a failure and stops the copy loop.
            if ((dynamic)jsonResult.id != null)
            {

                newID = (jsonResult.id as JToken).Value<int>();
                SendMessage(String.Format("Workitem with id : {0} created.", newID), MessageType.Information);
                
            }
            else
            {
                SendMessage("Rest called indicated success, however no workitem was returned.", MessageType.Error);
                return false;
            }

            




            return true;

        }
        /// <summary>
        /// Returns one JSON Patch add operation per remaining field, e.g. op add, path
        /// /fields/System.Title, value Copy of Login bug. The fields and values properties are
        /// parallel lists matched by index, so values needs at least as many entries as fields, or
        /// the index error is wrapped below.
        /// </summary>
        private Object[] GetRequestBody(String oldTitle, String projectName, String workItemType, Dictionary<String,String> fieldsDictionary)
        {
            var propertyFields = Properties.PropertyAsStrings["fields"];
            var propertyValues = Properties.PropertyAsStrings["values"];

            try
            {
                if (propertyFields.Count > 0)
                {
                    SendMessage("Applying field values...", MessageType.Detail);
                }

                // build the new work item data
                var requestBody = new List<Object>();

                bool titleChanged = false;
                for (int i = 0; i < propertyFields.Count; i++)
                {
                    var name = propertyFields[i];
                    var val = propertyValues[i];
                    // The title check looks at the raw name, before expansion.
                    if (name.Equals("System.Title"))
                    {
                        titleChanged = true;
                    }


                    if (!Context.TryExpandExpression("Field To Set", name, true, ref name))
                    {
                        throw new EWorkItemException("Could not expand field name.");
                    }

                    if (!Context.TryExpandExpression("Value for field " + name, val, false, ref val))
                    {
                        throw new EWorkItemException("Could not expand value for field " + name);
                    }

                    // User settings overwrite copied values of the same field or add new fields.
                    fieldsDictionary[name] = val;

                }

                if (!titleChanged)
                {
                    // Without an explicit title, the source title Login bug becomes Copy of Login
                    // bug.
                    fieldsDictionary["System.Title"] = "Copy of " + oldTitle;
                }

                //Swap area path names for the new project
                var oldProjectName = fieldsDictionary["System.TeamProject"];
                // User-set values are already in the dictionary, so they are rewritten too.
                // Replace swaps every occurrence of the old project name: OldProj\Team A with
                // destination NewProj becomes NewProj\Team A. Without a new project the two names
                // match and nothing changes. A missing System.TeamProject entry makes the lookup
                // above throw, and the outer catch wraps that error.
                if (fieldsDictionary.ContainsKey("System.AreaPath"))
                {
                    fieldsDictionary["System.AreaPath"] = fieldsDictionary["System.AreaPath"].Replace(oldProjectName, projectName);
                }
                if (fieldsDictionary.ContainsKey("System.IterationPath"))
                {
                    fieldsDictionary["System.IterationPath"] = fieldsDictionary["System.IterationPath"].Replace(oldProjectName, projectName);
                }


                fieldsDictionary["System.TeamProject"] = projectName;

                fieldsDictionary["System.WorkItemType"] = workItemType;

                // These removals run after the user settings, so a user value for any removed
                // field is dropped as well; removing an absent key does nothing.
                fieldsDictionary.Remove("System.CreatedDate");

                fieldsDictionary.Remove("System.ChangedDate");

                // Read-only fields are dropped as well, since the service assigns them itself.
                foreach (var readOnlyField in new[] { "System.Id", "System.Rev", "System.AuthorizedDate", "System.RevisedDate", "System.Watermark", "System.AuthorizedAs", "System.PersonId", "System.CreatedBy", "System.ChangedBy", "System.AreaId", "System.IterationId", "System.NodeName", "System.CommentCount", "System.BoardColumn", "System.BoardColumnDone", "System.BoardLane" })
                {
                    fieldsDictionary.Remove(readOnlyField);
                }


                foreach (var entry in fieldsDictionary)
                {
                    // Null values are sent as empty strings.
                    requestBody.Add(new { op = "add", path = "/fields/" + entry.Key, value = entry.Value == null ? "" : entry.Value });                
                }

                return requestBody.ToArray();

            }
            catch (EWorkItemException ewex)
            {
                // Exceptions of this type pass through unchanged; any other exception is wrapped,
                // keeping only its message.
                throw ewex;
            }
            catch (Exception exception)
            {
                throw new EWorkItemException("An error occured while applying field values : " + exception.Message);
            }

        }
    }
}
