/*
 * Fetches work items through the work item tracking REST API and reports or exports them as a
 * custom action. ExecuteHttpRequest uses the selectByWorkItemQuery property to pick the source.
 * GetWorkItems posts a WIQL query, collects the returned ids, lets CheckFail abort on their count
 * and then fetches the full records in one batch request. GetWorkItem fetches a single item,
 * optionally as of a revision date. The resulting JObject array is then logged as summaries, as
 * full or chosen field lists, or rendered through a {field} template whose concatenated text is
 * stored in a context variable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using RentaRel.CustomActionApi;

namespace RentaRel.VSTS
{
    public class QueryWorkItems : BaseAction
    {
        /// <summary>
        /// Values follow the integer order of the queryFailType property: 0 fails above
        /// queryFailCount, 1 below it, 2 on equality and 3 on inequality. CheckFail casts the
        /// stored integer directly, so any other integer reaches the default branch and never
        /// fails.
        /// </summary>
        enum TFailType { foGreaterThan, foLessThan, foEquals, foNotEquals }

        protected override bool ExecuteHttpRequest(HttpClient client)
        {
            SendMessage("Querying for work items...", MessageType.mtNormal);

            JObject[] workItems;
            // Both branches return JObject records with a top-level id and a fields object, and
            // the logging loop below relies on that shape.
            if (Properties.get_PropertyAsBoolean("selectByWorkItemQuery"))
                workItems = GetWorkItems(client);
            else
                workItems = GetWorkItem(client);

            SendMessage(String.Format("Found {0} work item(s)", workItems.Length), MessageType.mtNormal);

            bool logSummary = Context.Properties.get_PropertyAsBoolean("logSummary");
            bool logDetails = Context.Properties.get_PropertyAsBoolean("logDetails");
            bool logSpecificFields = Context.Properties.get_PropertyAsBoolean("logSpecificFields");
            bool logWriteFormat = Context.Properties.get_PropertyAsBoolean("logWriteFormat");

            // The array starts empty so that the specific-field loop has nothing to walk when
            // logSpecificFields is off.
            string[] specificFields = new string[0];
            try
            {
                // Names may be separated by commas or line breaks: each CR becomes a comma and LF
                // is dropped, so 'System.State\r\nSystem.Title' becomes two names. Empty entries
                // from doubled separators are removed, but names are not trimmed.
                if (logSpecificFields)
                    specificFields = Context.ExpandExpression(Context.Properties.get_PropertyAsString("logFieldNames"), true).
                        Replace('\r', ',').Replace("\n", String.Empty).
                        Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception exc)
            {
                throw new EWorkItemException("Could not expand names of fields to log : " + exc.Message);
            }

            string variableName = null;
            string format = null;
            StringBuilder formatted = null;
            List<string> fieldInfo = null;
            if (logWriteFormat)
            {
                try
                {
                    variableName = Context.ExpandExpression(Context.Properties.get_PropertyAsString("outputVariable"), true);
                }
                catch (Exception exc)
                {
                    throw new EWorkItemException("Could not expand variable name : " + exc.Message);
                }

                try
                {
                    format = Context.ExpandExpression(Context.Properties.get_PropertyAsString("outputFormat"), true);
                }
                catch (Exception exc)
                {
                    throw new EWorkItemException("Could not expand format string : " + exc.Message);
                }

                // The capacity is only an estimate of one template copy per work item.
                formatted = new StringBuilder(format.Length * workItems.Length);
                SendMessage("Writing formatted work item data to variable " + variableName, MessageType.mtNormal);
                fieldInfo = new List<string>();

                // Scans the template for placeholders. A doubled '{{' is collapsed to one literal
                // '{' and skipped over. Otherwise the text between '{' and the next '}' is
                // recorded as a field name. For 'Id {System.Id}: {{x' the list becomes [System.Id]
                // and the template becomes 'Id {System.Id}: {x'. Closing braces are never
                // unescaped.
                int pos = 0;
                while ((pos > -1) && (pos < format.Length - 1))
                {
                    pos = format.IndexOf('{', pos);
                    // When the '{' is the last character, nextpos is -1, so IndexOf is never asked
                    // to start past the end of the string.
                    int nextpos = (pos < format.Length - 1) ? format.IndexOf('{', pos + 1) : -1;
                    if ((pos > -1) && (nextpos == pos + 1))
                    {
                        format = format.Remove(pos, 1);
                        pos += 1;
                        continue;
                    }
                    else
                    {
                        if (pos > -1)
                        {
                            int endpos = format.IndexOf('}', pos + 1);
                            // A placeholder needs at least one character, and its '}' must come
                            // before the next '{'. A missing '}', '{}' or '{a{b}' throws and
                            // reports the position of the opening brace.
                            if ((endpos > pos + 1) && ((nextpos == -1) || (endpos < nextpos)))
                            {
                                fieldInfo.Add(format.Substring(pos + 1, endpos - pos - 1));
                                pos = endpos + 1;
                                continue;
                            }
                            else
                                throw new EWorkItemException(String.Format("Error : Unmatched {{ found in format string at character {0}", pos.ToString()));
                        }
                    }
                }
            }

            // Records are walked only when at least one output mode is on; otherwise the count
            // message is the only output.
            if (logSummary || logDetails || logSpecificFields || logWriteFormat)
            {
                foreach (var workItem in workItems)
                {
                    // Title and state come from the fields object, while the id is read from the
                    // top level of the record.
                    JObject fields = workItem.Value<JObject>("fields");
                    long id = workItem.Value<long>("id");
                    string title = fields.Value<string>("System.Title");
                    string state = fields.Value<string>("System.State");

                    // The logging modes are exclusive, in this order: summary wins over details and
                    // specific fields; the format template is applied whenever it is chosen.
                    if (logSummary)
                        SendMessage(id.ToString() + " (" + state + ") : " + title, MessageType.mtNormal);
                    else if (logDetails || logSpecificFields)
                    {
                        SendMessage("Id " + id.ToString() + " (" + title + ")", MessageType.mtNormal);
                        SendMessage("*".PadRight(30, '*'), MessageType.mtNormal);
                        if (logDetails)
                        {
                            // Every field present in the record is logged, in the order the JSON
                            // holds them.
                            foreach (JProperty property in fields.Properties())
                                SendMessage(property.Name + "=" + fields.Value<string>(property.Name));
                        }
                        else
                        {
                            foreach (string fieldName in specificFields)
                            {
                                // The id is not inside fields, so 'id' and 'system.id', in any
                                // letter case, are answered from the top-level id.
                                if ((fieldName.ToLower() == "id") || (fieldName.ToLower() == "system.id"))
                                    SendMessage(fieldName + "=" + id.ToString(), MessageType.mtNormal);
                                else
                                {
                                    JProperty field;
                                    // An absent name gives a null property and is skipped without
                                    // a message; the catch also skips any name that Property
                                    // throws on.
                                    try
                                    {
                                        field = fields.Property(fieldName);
                                    }
                                    catch (Exception)
                                    {
                                        continue;
                                    }
                                    if (field != null)
                                        SendMessage(fieldName + "=" + fields.Value<string>(field.Name), MessageType.mtNormal);
                                }
                            }
                        }

                        SendMessage("*".PadRight(30, '*'), MessageType.mtNormal);
                        SendMessage("", MessageType.mtNormal);
                    }

                    if (logWriteFormat)
                    {
                        SendMessage("Id " + id.ToString() + " (" + title + ")", MessageType.mtNormal);
                        // Each item starts from a fresh copy of the parsed template, so
                        // substitutions never carry over between items. Results are joined with no
                        // separator, so any line break must come from the template itself.
                        string newString = format;
                        foreach (string fieldName in fieldInfo)
                        {
                            string s;
                            if ((fieldName.ToLower() == "id") || (fieldName.ToLower() == "system.id"))
                            {
                                s = id.ToString();
                                newString = newString.Replace("{" + fieldName + "}", s);
                            }
                            else
                            {
                                // Unlike the specific-field log, a field missing from any item
                                // aborts the whole action instead of leaving its placeholder in
                                // place.
                                var field = fields.Property(fieldName);
                                if (field == null)
                                    throw new EWorkItemException("Field " + fieldName + " not found in work item.");
                                s = fields.Value<string>(field.Name);
                            }
                            // Replace swaps every occurrence, so a name used twice in the template
                            // is filled everywhere. Names are matched exactly as written, letter
                            // case included.
                            newString = newString.Replace("{" + fieldName + "}", s);
                        }
                        formatted.Append(newString);
                    }
                }
            }

            if (logWriteFormat)
            {
                // The variable is written only after every item has been rendered, so an exception
                // from any placeholder leaves it unchanged.
                Context.SetVariable(variableName, formatted.ToString());
                SendMessage("Done.", MessageType.mtWarning);
            }
            return true;
        }

        /// <summary>
        /// Returns the single record wrapped in a one-element array so that callers can treat it
        /// like the result of GetWorkItems. A workItemID expression that does not convert to Int32
        /// throws inside the try and is reported as an EWorkItemException.
        /// </summary>
        protected JObject[] GetWorkItem(HttpClient client)
        {
            int workItemID;
            // MinValue marks the absence of a revision date and is checked before the asOf
            // parameter is added.
            DateTime revisionDate = DateTime.MinValue;
            try
            {
                workItemID = Convert.ToInt32(Context.ExpandExpression(Properties.get_PropertyAsString("workItemID"), true));
                SendMessage("Selecting Work Item ID " + workItemID.ToString(), MessageType.mtNormal);
                if (Properties.get_PropertyAsBoolean("selectRevisionDate"))
                {
                    // Utils.DelphiDateTimeConvert adds the double as whole and fractional days to
                    // a fixed origin, so 1.5 means noon on the day after the origin.
                    revisionDate = Utils.DelphiDateTimeConvert(Properties.get_PropertyAsDouble("revisionDate"));
                    SendMessage("(As of " + revisionDate.ToString() + ")", MessageType.mtNormal);
                }
            }
            catch (Exception exc)
            {
                throw new EWorkItemException("Could not expand work item details : " + exc.Message);
            }

            string resource = String.Format("_apis/wit/workitems/{0}?api-version={1}", workItemID, apiVersion);
            // The converted value has no DateTimeKind, so ToUniversalTime treats it as local time.
            // The 'r' format gives RFC 1123 text, which holds spaces and commas, hence the
            // escaping.
            if (!revisionDate.Equals(DateTime.MinValue))
                resource += "&asOf=" + Uri.EscapeUriString(revisionDate.ToUniversalTime().ToString("r"));

            SendMessage(String.Format("Querying resource : {0}{1}", client.BaseAddress, resource), MessageType.mtNormal);

            string response;
            // .Result blocks until the response arrives. EnsureSuccessStatusCode throws
            // HttpRequestException on any non-success status, so only successful bodies are
            // parsed.
            using (HttpResponseMessage responseMessage = client.GetAsync(resource).Result)
            {
                // Check that response was successful or throw exception
                responseMessage.EnsureSuccessStatusCode();
                response = responseMessage.Content.ReadAsStringAsync().Result;
            }

            JObject wiql = JsonConvert.DeserializeObject(response) as JObject;

            return new JObject[1] { wiql };
        }

        /// <summary>
        /// Throws when queryFail is on and the id count meets the chosen comparison with
        /// queryFailCount. For example, foGreaterThan with a count of 10 fails for 11 ids but
        /// passes for 10. The exception is a plain Exception, not EWorkItemException.
        /// </summary>
        protected void CheckFail(List<int> results)
        {
            bool doFail = false;
            if (Properties.get_PropertyAsBoolean("queryFail"))
            {
                int p = Properties.get_PropertyAsInteger("queryFailCount");
                string s = "";
                switch ((TFailType)Properties.get_PropertyAsInteger("queryFailType"))
                {
                    case TFailType.foGreaterThan:
                        doFail = results.Count > p;
                        s = "has more than ";
                        break;
                    case TFailType.foLessThan:
                        doFail = results.Count < p;
                        s = "has less than ";
                        break;
                    case TFailType.foEquals:
                        doFail = results.Count == p;
                        s = "has ";
                        break;
                    case TFailType.foNotEquals:
                        doFail = results.Count != p;
                        s = "has other than ";
                        break;
                    default:
                        doFail = false;
                        break;

                }
                if (doFail)
                    throw new Exception("Failing as query " + s + p.ToString() + " results.");
            }
        }



        protected JObject[] GetWorkItems(HttpClient client)
        {
            string query, project;
            try
            {
                project = Context.ExpandExpression(Properties.get_PropertyAsString("ProjectName"), true);
            }
            catch (Exception exc)
            {
                throw new EWorkItemException("Could not expand project name : " + exc.Message);
            }

            try
            {
                query = Context.ExpandExpression(Properties.get_PropertyAsString("queryString"), true);
                if (query == null)
                    query = "";
                // A query without SELECT is completed. Text that starts with FROM gets 'SELECT Id,
                // State, Title ' prepended, and anything else also gets 'FROM WorkItems'. A bare
                // 'WHERE [System.State] = 'Active'' therefore becomes 'SELECT Id, State, Title
                // FROM WorkItems WHERE ...', and an empty query selects all work items.
                if ((query.Length < 6) || (String.Compare(query.Substring(0, 6), "SELECT", StringComparison.OrdinalIgnoreCase) != 0))
                {
                    if ((query.Length < 5) || (String.Compare(query.Substring(0, 4), "FROM", StringComparison.OrdinalIgnoreCase) != 0))
                        query = "SELECT Id, State, Title FROM WorkItems " + query;
                    else
                        query = "SELECT Id, State, Title " + query;
                }
            }
            catch (Exception exc)
            {
                throw new EWorkItemException("Could not expand work item query string : " + exc.Message);
            }

            // The macro is replaced with the unescaped name before escaping, so the query text
            // holds the readable project name, quoted once whether or not the query quotes the
            // macro, and only the URL is escaped.
            query = query.Replace("'@project'", "@project").Replace("@project", "'" + project.Replace("'", "''") + "'");

            // Escape the project for the url
            project = Uri.EscapeUriString(project);


            SendMessage("Work item query : " + query, MessageType.mtNormal);

            // An empty project name queries without a project path segment; otherwise the escaped
            // name becomes the first segment. This call and the batch fetch pin api-version 3.0
            // rather than the apiVersion used by GetWorkItem.
            string resource = string.IsNullOrEmpty(project) ? $"_apis/wit/wiql?api-version=3.0" : $"{project}/_apis/wit/wiql?api-version=3.0";
            SendMessage(String.Format("Querying resource : {0}{1}", client.BaseAddress, resource), MessageType.mtNormal);
            // The WIQL text is sent as the query member of a JSON body, so the serializer escapes
            // any quotes or line breaks in it.
            var content = new StringContent(JsonConvert.SerializeObject(new { query = query }), Encoding.UTF8, "application/json");

            string response;
            using (HttpResponseMessage responseMessage = client.PostAsync(resource, content).Result)
            {
                // Check that response was successful or throw exception
                responseMessage.EnsureSuccessStatusCode();
                response = responseMessage.Content.ReadAsStringAsync().Result;
            }

            // List<int> for the result ids.
            dynamic wiql = JsonConvert.DeserializeObject(response);
            var ids = new List<int>();

            // A flat query answers with workItems entries that carry an id. An entry without an id
            // fails the pattern check and is skipped.
            if (wiql.workItems != null && wiql.workItems.Count > 0) {
                foreach (var wiqlWorkItem in wiql.workItems)
                {
                    if (wiqlWorkItem.id is Newtonsoft.Json.Linq.JToken t)
                        ids.Add(t.Value<int>());

                }
            }
            else if (wiql.workItemRelations != null)
            {
                // A link query lists relations instead; each target item is taken once.
                foreach (var relation in wiql.workItemRelations)
                {
                    // Relations whose target is not a JSON object are ignored.
                    if (relation.target is JObject target && !ids.Contains(target.Value<int>("id")))
                        ids.Add(target.Value<int>("id"));
                }
            }
            // The fail check runs on the id list before any records are fetched, so an empty
            // result can still trigger it, for example with foEquals and a count of 0.
            CheckFail(ids);

            // List<JObject> for the actual work item records
            var workItems = new List<JObject>();

            // With no ids, no second request is made and an empty array is returned.
            if(ids.Count > 0)
            {
                var idList = String.Join(",", ids);

                resource = $"_apis/wit/workitems?api-version=3.0&ids={idList}";
                // The ids travel in the URL, so its length is capped. The fixed part takes 40
                // characters, which leaves 1860 for the list. Six-digit ids cost seven characters
                // each, less one for the last comma, so 265 ids fit and 266 throw.
                if (resource.Length > 1900)
                    throw new Exception("Too many work items requested, use a query to limit the number items.");

                using (HttpResponseMessage responseMessage2 = client.GetAsync(resource).Result)
                {
                    // Check that response was successful or throw exception
                    responseMessage2.EnsureSuccessStatusCode();
                    response = responseMessage2.Content.ReadAsStringAsync().Result;
                }

                // Populate the workItems list with them
                JObject wi = JsonConvert.DeserializeObject(response) as JObject;
                JToken count;
                // A body without a count member gives an empty array, and value is not read.
                if(!wi.TryGetValue("count", out count))
                    return new JObject[0];

                // Records are added in the order the service lists them in the value array.
                foreach (JObject value in wi["value"])
                    workItems.Add(value);
            }

            return workItems.ToArray();
        }
    }
}
