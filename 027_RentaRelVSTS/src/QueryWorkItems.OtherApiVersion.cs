using System;
using System.Net.Http;
using RentaRel.CustomActionApi;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RentaRel.VSTS
{
	public partial class QueryWorkItems : BaseAction
	{
		/// <summary>
		/// Selects items by id or by query, then logs and formats them. It returns true whenever it
		/// finishes, and every failure is raised as an exception.
		/// </summary>
		protected override bool ExecuteHttpRequest(HttpClient client)
		{
			SendMessage("Querying for work items...", MessageType.Diagnostic);
			JObject[] workItems;

            if (Properties.PropertyAsBoolean("selectByWorkItemQuery"))
            {
                workItems = GetWorkItems(client);
            }
            else
            {
                workItems = GetWorkItem(client);
            }
			SendMessage(string.Format("Found {0} work item(s)", workItems.Length), MessageType.Diagnostic);

			bool logSummary = Context.Properties.PropertyAsBoolean("logSummary");
			bool logDetails = Context.Properties.PropertyAsBoolean("logDetails");
			bool logSpecificFields = Context.Properties.PropertyAsBoolean("logSpecificFields");
			bool logWriteFormat = Context.Properties.PropertyAsBoolean("logWriteFormat");
			string[] specificFields = new string[0];
			try
			{
				// CR becomes a separator and LF is dropped, so names can be given one per line or
				// comma-separated. For example "A,B\r\nC" gives A, B and C. Empty entries are
				// discarded.
				if (logSpecificFields) specificFields = Context.ExpandExpression(Context.Properties["logFieldNames"], true).Replace('\r', ',').Replace("\n", string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			}
			catch (Exception ex)
			{
				throw new EWorkItemException("Could not expand names of fields to log : " + ex.Message);
			}

			// If writing to a variable
			string outputVar = null;
			string outputFormat = null;
			StringBuilder FormattedOutput = null; 
			List<string> definedField = null;

			if (logWriteFormat)
			{
				// Expand value of variable name to write data to
				try
				{
					outputVar = Context.ExpandExpression(Context.Properties["outputVariable"], true);
				}
				catch (Exception ex)
			    {
			        throw new EWorkItemException("Could not expand variable name : " + ex.Message);
			    }

				// Expand format string
				try
				{
					outputFormat = Context.ExpandExpression(Context.Properties["outputFormat"], true);
				}
				catch (Exception ex)
			    {
			        throw new EWorkItemException("Could not expand format string : " + ex.Message);
			    }

                // The capacity is only an estimate of one format-sized chunk per item. The builder
                // grows if values are longer.
                FormattedOutput = new StringBuilder(outputFormat.Length * workItems.Length);
                SendMessage("Writing formatted work item data to variable " + outputVar, MessageType.Diagnostic);

                // Parse out a list of the {field} formats in the format string
                // This can be formatted like this :
                // "{Process}, {Location}, {added} {removed} {status}" - output will contain {} values as passed in
                // "{{Id} - {System.State}) - {{Details}}" - will render a literal '{' if seen twice and will not be found by field value lookup
                // "A simple string with no format substitutions"

                definedField = new List<string>();
				int formatStringPos = 0;
			    // Walk the format string and collect each {name} into definedField. The loop ends
			    // when no '{' remains or the position reaches the last character, since a brace
			    // there cannot open a name.
			    while (formatStringPos > -1 && formatStringPos < outputFormat.Length - 1)
			    {
					formatStringPos = outputFormat.IndexOf('{', formatStringPos);
					int nextBrace = formatStringPos < outputFormat.Length - 1 ? outputFormat.IndexOf('{', formatStringPos + 1) : -1;

					// In cases of {{ delete to allow literal {
					if (formatStringPos > -1 && nextBrace == formatStringPos + 1)
					{
						// For "{{" one brace is removed and the position moves past the one left,
						// so that brace stays as a literal. For example "{{Id}" becomes "{Id}",
						// and Id is not collected.
						outputFormat = outputFormat.Remove(formatStringPos, 1);
						formatStringPos++;
					}
					else if (formatStringPos > -1)
			        {
						// Look for closing brace
						int closeBrace = outputFormat.IndexOf('}', formatStringPos + 1);
						// Needs at least one character between the braces, so "{}" falls through
						// to the unmatched-brace error.
						if (closeBrace > formatStringPos + 1)
						{
							// Extract field name and look for opening brace after closebrace
							if (nextBrace == -1 || closeBrace < nextBrace)
							{
								definedField.Add(outputFormat.Substring(formatStringPos + 1, closeBrace - formatStringPos - 1));
								formatStringPos = closeBrace + 1;
								continue;
							}
						}

						throw new EWorkItemException(string.Format("Error : Unmatched {{ found in format string at character {0}", formatStringPos.ToString()));
					}
				}
			}

			if (logSummary || logDetails || logSpecificFields || logWriteFormat)
			{
                foreach (JObject workItem in workItems)
                {
                    JObject fields = workItem.Value<JObject>("fields");
                    long workItemId = workItem.Value<long>("id");
                    string workItemTitle = fields.Value<string>("System.Title");
                    string workItemState = fields.Value<string>("System.State");

					// Only one logging mode runs per item: summary first, then details or specific
					// fields. Formatted output is built separately whenever logWriteFormat is set.
					if (logSummary)
					{
						SendMessage(workItemId + " (" + workItemState + ") : " + workItemTitle, MessageType.Diagnostic);
					}
					else if (logDetails || logSpecificFields) 
					{
						SendMessage("Id " + workItemId + " (" + workItemTitle + ")", MessageType.Diagnostic);
						SendMessage("*".PadRight(30, '*'), MessageType.Diagnostic);
						if (logDetails)
						{
							foreach (var property in fields.Properties()) 
								SendMessage(property.Name + "=" + fields.Value<string>(property.Name));
						}
						else
						{
							foreach (var field in specificFields)
							{
								// The id is a top-level property of the item, not an entry in
								// "fields", so both spellings are answered from workItemId.
								if ((field.ToLower() == "id") || (field.ToLower() == "system.id"))
								{
									SendMessage(field + "=" + workItemId, MessageType.Diagnostic);
								}
								else
								{
									JProperty oJS = null;
									try
									{
										oJS = fields.Property(field);
									}
									catch (Exception)
									{
										// Exceptions traverse the property collection - don't want these
										continue;
									}
								
									if (oJS != null) SendMessage(field + "=" + fields.Value<string>(oJS.Name), MessageType.Diagnostic);
								}
							}
						}
						SendMessage("*".PadRight(30, '*'), MessageType.Diagnostic);
						SendMessage("", MessageType.Diagnostic);
					}
					if (logWriteFormat)
					{
						SendMessage("Id " + workItemId + " (" + workItemTitle + ")", MessageType.Diagnostic);
						string FormattedField = outputFormat;
						foreach (string FieldName in definedField)
						{
							string FieldValue;
							// Same id handling as for logging. Replace substitutes every
							// occurrence of the placeholder, so a repeated {name} costs one
							// lookup.
							if ((FieldName.ToLower() == "id") || (FieldName.ToLower() == "system.id"))
							{
								FieldValue = workItemId.ToString();
								FormattedField = FormattedField.Replace("{" + FieldName + "}", FieldValue);
							}
							else 
							{
								JProperty oJS = fields.Property(FieldName);
									 
								// Unlike field logging, which skips unknown names, formatting
								// stops the whole step when a named field is absent.
								if (oJS == null)
								{
									throw new EWorkItemException("Field " + FieldName + " not found in work item.");
								}

								FieldValue = fields.Value<string>(oJS.Name);
								FormattedField = FormattedField.Replace("{" + FieldName + "}", FieldValue);
						    }
						}

						FormattedOutput.Append(FormattedField);
			        }
                }
			}

            // Write out variable if format is set
            if (logWriteFormat)
            {
                // With logWriteFormat set, the variable is always assigned, even when no items
                // were found.
                Context.SetVariable(outputVar, FormattedOutput.ToString());
                SendMessage("Done.", MessageType.Normal);
            }

            return true;
		}

        protected JObject[] GetWorkItem(HttpClient client)
        {
            int localWorkItemID;
            DateTime revisionDate = DateTime.MinValue;

			// Get ID and revision date properties
			try
			{
				// A non-numeric or out-of-range id is reported through the wrapping
				// EWorkItemException below.
				localWorkItemID = Convert.ToInt32(Context.ExpandExpression(Properties["workItemID"], true));
                SendMessage("Selecting Work Item ID " + localWorkItemID, MessageType.Diagnostic);
                if (Properties.PropertyAsBoolean("selectRevisionDate"))
                {
                    revisionDate = Utils.DelphiDateTimeConvert(Properties.PropertyAsDouble("revisionDate"));
                    SendMessage("(As of " + revisionDate + ")", MessageType.Diagnostic);
                }
			}
			catch (Exception ex)
			{
				throw new EWorkItemException("Could not expand work item details : " + ex.Message);
			}

			// Do we need to send in the revision date with the request
            var resource = string.Format("_apis/wit/workitems/{0}?api-version={1}", localWorkItemID, apiVersion);
            // DateTime.MinValue marks "no revision date". The "r" format sends the date as RFC
            // 1123 in UTC.
            if (!revisionDate.Equals(DateTime.MinValue))
                resource += "&asOf=" + Uri.EscapeUriString(revisionDate.ToUniversalTime().ToString("r"));

			// Send the request and get the response
            SendMessage(string.Format("Querying resource : {0}{1}", client.BaseAddress, resource), MessageType.Diagnostic);

            string responseString;
            // .Result blocks until the response arrives. A non-success status throws from
            // EnsureSuccessStatusCode before the body is read.
            using (var response = client.GetAsync(resource).Result)
            {
                response.EnsureSuccessStatusCode();
                responseString = response.Content.ReadAsStringAsync().Result;
            }

            var jsonObject = JsonConvert.DeserializeObject(responseString) as JObject;
            return new JObject[] { jsonObject };
        }
		
		/// <summary>
		/// Throws only when queryFail is set and the count meets the chosen condition. An unknown
		/// fail type never fails.
		/// </summary>
		protected void CheckFail(List<int> results)
		{
			// Check if we need to fail if there are X or less / more or equal to X results
			bool failTask = false;
	
			if (Properties.PropertyAsBoolean("queryFail"))
			{
				int failConditionCount = Properties.PropertyAsInteger("queryFailCount");
				string failMessage = "";

				switch ((TFailType)Properties.PropertyAsInteger("queryFailType"))
				{
					case TFailType.foGreaterThan:
						failTask = results.Count > failConditionCount;
						failMessage = "has more than ";
						break;
					case TFailType.foLessThan:
						failTask = results.Count < failConditionCount;
						failMessage = "has less than ";
						break;
					case TFailType.foEquals:
						failTask = results.Count == failConditionCount;
						failMessage = "has ";
						break;
					case TFailType.foNotEquals:
						failTask = !(results.Count == failConditionCount);
						failMessage = "has other than ";
						break;
					default :
						failTask = false;
						break;
				}

				if (failTask)
				{
					// A plain Exception is thrown here, not EWorkItemException.
					throw new Exception("Failing as query " + failMessage + failConditionCount.ToString() + " results.");
				}
			}
		}

        protected JObject[] GetWorkItems(HttpClient client)
        {
            string queryString;

			string ProjectName;
			// Get ProjectName value
			try
			{
				ProjectName = Context.ExpandExpression(Properties["ProjectName"], true);
			}
			catch (Exception ex)
			{
				throw new EWorkItemException("Could not expand project name : " + ex.Message);
			}
			try
			{
				// Get query string

				queryString = Context.ExpandExpression(Properties["queryString"], true);
				// Query will be in one of the following 3 formats

				//SELECT *
				//FROM WorkItems
				//WHERE [Work Item Type] = 'Task'
				//AND [System.TeamProject] = @project
				//AND [System.State] = 'New'

				//or

				//SELECT *
				//FROM WorkItems
				//WHERE [Work Item Type] = 'Task'
				//AND [Target Date] >= '2012-10-28'

                // or

                // SELECT * FROM WorkItemLinks WHERE ([Source].[Work Item Type] = 'Movie Script' AND [Source].[System.TeamProject] = @project) And ([System.Links.LinkType] = 'Child') AND ([Target].[Work Item Type] = 'Movie Script' AND [Target].[System.TeamProject] = @project) MODE (MustContain)

                //BUT :

                // SELECT *
                //FROM WorkItems
                //WHERE [Work Item Type] = 'Task'
                //AND [Target Date] >= '2012-10-28'

                // is a valid query, despite the fact that it doesn't specify a project

                // We need the query to be like this :

                // SELECT Id, State, Title FROM WorkItems WHERE 

                // or this for links :

                // SELECT Id, State, Title FROM WorkItemLinks WHERE [Target].[System.Id] IN (198, 200) AND [Source].[System.Id] IN (190) MODE (Recursive, ReturnMatchingChildren)

				// First, select the work items to return (If they haven't selected *, use Id, State, Title)
                if (queryString == null)
                    queryString = "";

                // The checks ignore case. Text starting with FROM gets only the column list.
                // Anything else is treated as a bare WHERE clause and gets "SELECT ... FROM
                // WorkItems" in front.
                if (queryString.Length < 6 || string.Compare(queryString.Substring(0, 6), "SELECT", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    // select wasn't specified, so it's the last option
                    if (queryString.Length < 5 || string.Compare(queryString.Substring(0, 4), "FROM", StringComparison.OrdinalIgnoreCase) != 0)
                        queryString = "SELECT Id, State, Title FROM WorkItems " + queryString;
                    else
                        queryString = "SELECT Id, State, Title " + queryString;
                  
                }
			}
			catch (Exception ex)
			{
				throw new EWorkItemException("Could not expand work item query string : " + ex.Message);
			}

			// Replace project name
			queryString = queryString.Replace("'@project'", "@project").Replace("@project", "'" + ProjectName.Replace("'", "''") + "'");

            // char encode project name
            ProjectName = Uri.EscapeUriString(ProjectName);

            SendMessage("Work item query : " + queryString, MessageType.Diagnostic);

            // Then send query to obtain list of work items
            string resource = string.IsNullOrEmpty(ProjectName)
                ? "_apis/wit/wiql?api-version=3.0"
                : ProjectName + "/_apis/wit/wiql?api-version=3.0";

            SendMessage(string.Format("Querying resource : {0}{1}", client.BaseAddress, resource), MessageType.Diagnostic);
            string responseString;

		    var content = new StringContent(JsonConvert.SerializeObject(new { query = queryString }), Encoding.UTF8, "application/json");
            using (var response = client.PostAsync(resource, content).Result)
            {
                response.EnsureSuccessStatusCode();
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            dynamic oData = JsonConvert.DeserializeObject<dynamic>(responseString);
            var items = new List<int>();
            if (oData.workItems != null && oData.workItems.Count > 0)
            {
                foreach (var workItem in oData.workItems)
                {
                    var idJson = workItem.id as JToken;
                    if (idJson != null)
                        items.Add(idJson.Value<int>());
                }
            }
            else if (oData.workItemRelations != null)
            {
                foreach (var relation in oData.workItemRelations)
                {
                    var targetJson = relation.target as JToken;
                    if (targetJson != null && targetJson.Type == JTokenType.Object)
                    {
                        int id = targetJson.Value<int>("id");
                        if (!items.Contains(id))
                            items.Add(id);
                    }
                }
            }

            // Check if we need to fail if there are X or less / more or equal to X results
            CheckFail(items);

            // Finally, try and query details for all work items
            var result = new List<JObject>();
            // Returns before the details request, which would otherwise be sent with an empty ids
            // list.
            if (items.Count == 0)
                return result.ToArray();

            var ids = string.Join(",", items);
            resource = "_apis/wit/workitems?api-version=3.0&ids=" + ids;
            // Keeps the request URL under 1900 characters. The fixed part is 40 characters, so
            // with five-digit ids plus a comma this allows about 310 items.
            if (resource.Length > 1900)
                throw new Exception("Too many work items requested, use a query to limit the number items.");

            using (var response = client.GetAsync(resource).Result)
            {
                response.EnsureSuccessStatusCode();
                responseString = response.Content.ReadAsStringAsync().Result;
            }
            var fullResult = JsonConvert.DeserializeObject(responseString) as JObject;
            // A response without "count" is taken as no items rather than an error.
            if (!fullResult.TryGetValue("count", out var details))
                return new JObject[0];

            var jsonResult = fullResult["value"];
            foreach (var item in jsonResult)
            {
                result.Add((JObject) item);
            }
            return result.ToArray();
        }
	}
}
