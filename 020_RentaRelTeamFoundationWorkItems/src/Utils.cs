/*
 * Provides the shared base for the work item actions and the exception type they use to report
 * expected failures. OnExecute calls each subclass's DoExecute and turns any thrown exception into
 * logged error messages and a false result. The utility methods do the common work. They connect
 * to and authenticate with the server, choosing default or overridden server and credentials. They
 * find work items, either through a work item query with an optional count-based failure rule or
 * through a single ID pinned to a revision or date. They also apply a parallel list of field names
 * and values with conversion by field type, and validate an item before saving. Each failure is
 * rethrown as an EWorkItemException with a readable message.
 */
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.WorkItems
{
	public abstract class BaseWorkItemAction : ICustomAction
	{

		/// <summary>
		/// An EWorkItemException's message is logged as it stands. Any other exception is logged
		/// after a generic line. In both cases the method returns false instead of letting the
		/// exception escape.
		/// </summary>
		public bool OnExecute(ICustomActionExecuteContext Context)
		{
			try
			{
				DoExecute(Context);
				return true;
			}
			catch (EWorkItemException e)
			{
				Context.SendLogMessage(e.Message, StatusType.statusError);
				return false;
			}
			catch (Exception e)
			{
				Context.SendLogMessage("An unexpected error occured : ", StatusType.statusError);
				Context.SendLogMessage(e.Message, StatusType.statusError);
				return false;
			}
		}

		protected abstract void DoExecute(ICustomActionExecuteContext Context);

		public void AbortAction(ICustomActionExecuteContext Context)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public bool SupportsAbort()
		{
			return false;
		}

		/// <summary>
		/// Validation always passes, so configuration problems surface only at execution time.
		/// </summary>
		bool ICustomAction.OnValidate(ICustomActionValidateContext Context)
		{
			return true;
		}

		#region Utility Functions

		protected WorkItemCollection GetWorkItems(ICustomActionExecuteContext Context)
		{
			WorkItemStore Store = GetWorkItemStore(Context);
			return GetWorkItems(Context, Store);
		}

		/// <summary>
		/// selectByWorkItemQuery chooses between a full query and a single ID lookup. Both return a
		/// WorkItemCollection, so callers can iterate either result the same way.
		/// </summary>
		protected WorkItemCollection GetWorkItems(ICustomActionExecuteContext Context, WorkItemStore Store)
		{
			if (Context.Properties.PropertyAsBoolean["selectByWorkItemQuery"])
				return GetQueryResults(Store, Context);
			else
				return GetWorkItem(Store, Context);
		}

		protected WorkItemCollection GetQueryResults(WorkItemStore Store, ICustomActionExecuteContext Context)
		{
			IPropertyStore Properties = Context.Properties;

			Dictionary<string, string> parameters = new Dictionary<string, string>();

			try
			{
				string proj = Context.ExpandExpression(Properties.PropertyAsString["ProjectName"], applyReplacements: true);
				// The expanded project name is passed as the query parameter "project", so a query
				// can refer to it as @project.
				parameters.Add("project", proj);
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not expand project name : " + e.Message);
			}

			string query = "";

			try
			{
				query = Context.ExpandExpression(Properties.PropertyAsString["queryString"], applyReplacements: true);

				if (String.IsNullOrEmpty(query))
					query = "";
				// The checks are case-sensitive and look only at the very start of the text. Text
				// starting with "SELECT" is used unchanged. Text starting with "FROM" gets only
				// the column list added. Anything else, such as "WHERE [State] = 'Active'",
				// becomes "SELECT Id, State, Title FROM WorkItems WHERE [State] = 'Active'". An
				// empty query therefore selects every work item.
				if ((query.Length < 6) || (query.Substring(0, 6) != "SELECT"))
					if ((query.Length < 5) || (query.Substring(0, 4) != "FROM"))
						query = "SELECT Id, State, Title FROM WorkItems " + query;
					else
						query = "SELECT Id, State, Title " + query;
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not expand work item query string : " + e.Message);
			}

			Context.SendLogMessage("Work item query : " + query, StatusType.statusNoChange);

			WorkItemCollection items;

			try
			{
				items = Store.Query(query, parameters);
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not execute query : " + e.Message);
			}

			Context.SendLogMessage("Query returned " + items.Count.ToString() + " results.", StatusType.statusNoChange);

			// The action fails when the result count meets the chosen rule. For example,
			// foGreaterThan with queryFailCount 0 fails whenever any item is returned. A type
			// value outside the four cases never fails.
			if (Properties.PropertyAsBoolean["queryFail"])
			{
				bool hit;
				int failOver = Properties.PropertyAsInteger["queryFailCount"];
				string failStr = "";

				switch ((TFailType)(Properties.PropertyAsInteger["queryFailType"]))
				{
					case TFailType.foGreaterThan:
						hit = items.Count > failOver;
						failStr = "has more than ";
						break;
					case TFailType.foLessThan:
						hit = items.Count < failOver;
						failStr = "has less than ";
						break;
					case TFailType.foEquals:
						hit = items.Count == failOver;
						failStr = "has ";
						break;
					case TFailType.foNotEquals:
						hit = items.Count != failOver;
						failStr = "has other than ";
						break;
					default:
						hit = false;
						break;
				}

				if (hit)
					throw new EWorkItemException("Failing as query " + failStr + failOver.ToString() + " results.");
			}

			return items;
		}


		protected WorkItemCollection GetWorkItem(WorkItemStore store, ICustomActionExecuteContext Context)
		{
			IPropertyStore Properties = Context.Properties;

			BatchReadParameterCollection parameters = new BatchReadParameterCollection();
			BatchReadParameter parameter;

			int workItemId;
			// The value -1 marks that no revision was chosen, which later selects the current
			// revision.
			int workItemRev = -1;

			try
			{
				workItemId = Convert.ToInt32(Context.ExpandExpression(Properties.PropertyAsString["workItemID"], applyReplacements: true));
				Context.SendLogMessage("Selecting Work Item ID " + workItemId, StatusType.statusNoChange);

				if (Properties.PropertyAsBoolean["selectRevisionNumber"])
				{
					workItemRev = Convert.ToInt32(Context.ExpandExpression(Properties.PropertyAsString["revisionNumber"], applyReplacements: true));
					Context.SendLogMessage("(Revision " + workItemRev.ToString() + ")", StatusType.statusNoChange);
				}

				// If a revision date is also selected, it overwrites any revision number read
				// above, so the date takes precedence.
				if (Properties.PropertyAsBoolean["selectRevisionDate"])
				{
					// The stored double is turned into a DateTime by Utils.DelphiDateTimeConvert
					// before the store is asked for the item as of that moment.
					DateTime revDate = Utils.DelphiDateTimeConvert(Properties.PropertyAsDouble["revisionDate"]);
					Context.SendLogMessage("(As of " + revDate.ToString() + ")", StatusType.statusNoChange);

					try
					{
						WorkItem item = store.GetWorkItem(workItemId, revDate);

						if (item == null)
							throw new EWorkItemException("Work item " + workItemId.ToString() + " does not exist for this date.");
						else
						{
							workItemRev = item.Revision;
							Context.SendLogMessage("(Which gives revision " + workItemRev.ToString() + ")", StatusType.statusNoChange);
						}
					}
					catch (Exception e)
					{
						throw new EWorkItemException("Unable to evaluate work item " + workItemId.ToString() + " for date " + revDate.ToString() + " : " + e.Message);
					}
				}
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not expand work item details : " + e.Message);
			}

			if (workItemRev == -1)
			{
				try
				{
					parameter = new BatchReadParameter(workItemId);
				}
				catch (Exception e)
				{
					// A constructor exception whose message is exactly "id" is reported as an
					// invalid ID. Any other message is passed on with a general prefix.
					if (e.Message == "id")
						throw new EWorkItemException("The specified work item ID (" + workItemId.ToString() + ") is invalid.");
					else
						throw new EWorkItemException("Could not create work item batch reader : " + e.Message);
				}
			}
			else
				parameter = new BatchReadParameter(workItemId, workItemRev);


			parameters.Add(parameter);

			WorkItemCollection workItemCollection;

			try
			{
				// The batch read returns just the one requested ID and revision, with the Id,
				// State and Title columns.
				workItemCollection = store.Query(parameters, "SELECT Id, State, Title FROM WorkItems");
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not access work item : " + e.Message);
			}

			if ((workItemCollection == null) || (workItemCollection.Count == 0))
				throw new EWorkItemException("No work item with ID " + workItemId.ToString() + " was found.");

			Context.SendLogMessage("Work item found.", StatusType.statusNoChange);

			return workItemCollection;
		}



		/// <summary>
		/// Builds a connection in a fixed order: expand the server name, expand the credentials,
		/// connect, authenticate, then open the store. Each stage throws its own
		/// EWorkItemException, so the logged message shows which stage failed.
		/// </summary>
		protected WorkItemStore GetWorkItemStore(ICustomActionExecuteContext Context)
		{
			string serverName, username, password;

			IPropertyStore Properties = Context.Properties;
			// Defaults come from the "Team Foundation Work Items" options object. The action's own
			// properties override them only when useDefaultServer is off or overrideCredentials is
			// on.
			IPropertyStore defProps = Context.GetOptionsObject("Other", "Team Foundation Work Items").Properties;

			TeamFoundationServer Server;

			try
			{
				if (Properties.PropertyAsBoolean["useDefaultServer"])
					serverName = Context.ExpandExpression(defProps.PropertyAsString["defaultServer"], applyReplacements: true);
				else
					serverName = Context.ExpandExpression(Properties.PropertyAsString["serverName"], applyReplacements: true);
			}
			catch (Exception e)
			{
				throw new EWorkItemException("The server name could not be expanded : " + e.Message);
			}

			try
			{
				if (!Properties.PropertyAsBoolean["overrideCredentials"])
				{
					username = Context.ExpandExpression(defProps.PropertyAsString["defaultUsername"], applyReplacements: true);
					// The stored token is decrypted first, then expanded with applyReplacements
					// false.
					password = Context.ExpandExpression(Context.DecryptString(defProps.PropertyAsString["Token"]), applyReplacements: false);
				}
				else
				{
					username = Context.ExpandExpression(Properties.PropertyAsString["overrideUsername"], applyReplacements: true);
					password = Context.ExpandExpression(Context.DecryptString(Properties.PropertyAsString["Token"]), applyReplacements: false);
				}
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Credentials could not be expanded : " + e.Message);
			}


			try
			{
				// An empty username means the connection uses the current process credentials
				// instead of an explicit NetworkCredential.
				if (!String.IsNullOrEmpty(username))
				{
					Context.SendLogMessage(String.Format("Connecting to server '{0}' as '{1}'...", serverName, username), StatusType.statusNoChange);
					string domain = String.Empty;
					if (username.Contains("\\"))
					{
						int split = username.IndexOf("\\");
						domain = username.Substring(0, split);
						username = username.Substring(split + 1);
					}
					else if (username.Contains("@"))
					{
						int split = username.IndexOf("@");
						domain = username.Substring(split + 1);
						username = username.Substring(0, split);
					}

					Server = new TeamFoundationServer(serverName, new System.Net.NetworkCredential(username, password, domain));
				}
				else
				{
					Context.SendLogMessage(String.Format("Connecting to server '{0}' using current credentials...", serverName), StatusType.statusNoChange);
					Server = TeamFoundationServerFactory.GetServer(serverName);
				}

			}
			catch (Exception e)
			{
				throw new EWorkItemException("Server connection failed : " + e.Message);
			}

			try
			{
				Context.SendLogMessage("Authenticating...", StatusType.statusNoChange);
				Server.Authenticate();
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Authentication failed : " + e.Message);
			}

			WorkItemStore store;

			try
			{
				store = new WorkItemStore(Server);
			}
			catch (Exception e)
			{
				throw new EWorkItemException("The work item store could not be retrieved : " + e.Message);
			}

			return store;
		}

		/// <summary>
		/// Validate returns the fields whose new values are invalid. Each one is logged by name and
		/// value before a single failure is thrown, so every bad field is shown at once, not just
		/// the first.
		/// </summary>
		protected void ValidateWorkItem(WorkItem Item, ICustomActionExecuteContext Context)
		{
			System.Collections.ArrayList validity = Item.Validate();

			if ((validity != null) && (validity.Count > 0))
			{
				if (validity.Count == 1)
					Context.SendLogMessage("The following field has an invalid new value:", StatusType.statusNoChange);
				else
					Context.SendLogMessage(String.Format("The following {0} fields have invalid new values:", validity.Count.ToString()), StatusType.statusNoChange);


				foreach (Field field in validity)
					Context.SendLogMessage(String.Format("Field Name : \"{0}\", New Value : \"{1}\"", field.Name, field.Value), StatusType.statusNoChange);

				throw new EWorkItemException("Validation Failed.");
			}
		}

		/// <summary>
		/// The "fields" and "values" lists are paired by index, so the value list needs at least as
		/// many entries as the field list. Field names are expanded with true and values with false
		/// as TryExpandExpression's third argument. Each value is then converted to the field's
		/// type before assignment.
		/// </summary>
		protected void ApplyWorkItemEdits(WorkItem Item, ICustomActionExecuteContext Context)
		{
			IPropertyStore Properties = Context.Properties;

			IStringsObject stringsFieldsToSet = Properties.PropertyAsStrings["fields"];
			IStringsObject stringsValuesToSet = Properties.PropertyAsStrings["values"];

			try
			{
				if (stringsFieldsToSet.Count > 0)
					Context.SendLogMessage("Applying field values...", StatusType.statusNoChange);

				for (int i = 0; i < stringsFieldsToSet.Count; i++)
				{
					string field = stringsFieldsToSet.Strings[i];
					string value = stringsValuesToSet.Strings[i];

					if (!Context.TryExpandExpression("Field To Set", field, true, out field))
						throw new EWorkItemException("Could not expand field name.");

					if (!Context.TryExpandExpression("Value for field " + field, value, false, out value))
						throw new EWorkItemException("Could not expand value for field " + field);


					Field f;

					try
					{
						// Any failure in the indexer is reported as a missing field, whatever its
						// actual cause.
						f = Item.Fields[field];
					}
					catch
					{
						throw new EWorkItemException("Work item does not contain field named '" + field + "'");
					}

					switch (f.FieldDefinition.FieldType)
					{
						case FieldType.String:
						case FieldType.Html:
						case FieldType.PlainText:
							Context.SendLogMessage("Setting field " + field + " to '" + value + "'", StatusType.statusNoChange);
							f.Value = value;
							break;

						case FieldType.Double:
							double doubleValue;
							try
							{
								// Double.Parse, DateTime.Parse and Int32.Parse use the current
								// culture. Only a FormatException gets a field-specific message
								// here. An overflow, for example "99999999999" for an integer
								// field, falls through to the general catch below.
								doubleValue = Double.Parse(value);
							}
							catch (FormatException)
							{
								throw new EWorkItemException("Cannot convert " + value + " to fit double-formatted field " + field);
							}
							Context.SendLogMessage("Setting field " + field + " to double value " + doubleValue.ToString(), StatusType.statusNoChange);
							f.Value = doubleValue;
							break;

						case FieldType.DateTime:
							DateTime dtValue;
							try
							{
								dtValue = DateTime.Parse(value);
							}
							catch (FormatException)
							{
								throw new EWorkItemException("Cannot convert " + value + " to fit datetime field " + field);
							}
							Context.SendLogMessage("Setting field " + field + " to DateTime value " + dtValue.ToString(), StatusType.statusNoChange);
							f.Value = dtValue;
							break;

						// History and TreePath fields are refused outright rather than assigned.
						case FieldType.History:
							throw new EWorkItemException("Cannot set History-type field " + field + ". This type is not supported.");

						case FieldType.Integer:
							int intValue;
							try
							{
								intValue = Int32.Parse(value);
							}
							catch (FormatException)
							{
								throw new EWorkItemException("Cannot convert " + value + " to fit Integer-formatted field " + field);
							}
							Context.SendLogMessage("Setting field " + field + " to integer value " + intValue.ToString(), StatusType.statusNoChange);
							f.Value = intValue;
							break;

						case FieldType.TreePath:
							throw new EWorkItemException("Cannot set TreePath-type field " + field + ". This type is not supported.");

						default:
							Context.SendLogMessage("Attempting to set field " + field + " with unknown type " + f.FieldDefinition.FieldType.ToString() + " to value " + value + ". This will almost certainly fail. Please report this message to support@vendor.example.", StatusType.statusWarning);
							f.Value = value;
							break;
					}

				}
			}
			catch (EWorkItemException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw new EWorkItemException("An error occured while applying field values : " + e.Message);
			}
		}

		#endregion
	}

	/// <summary>
	/// Marks an expected, user-facing failure. OnExecute logs its message without the "unexpected
	/// error" line it adds for other exceptions.
	/// </summary>
	public class EWorkItemException : Exception
	{
		public EWorkItemException(string Message)
			: base(Message)
		{ }
	}

}
