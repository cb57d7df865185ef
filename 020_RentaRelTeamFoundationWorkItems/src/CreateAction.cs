/*
 * Creates a work item of a given type and title in a project, or edits a matching item that
 * already exists. It first connects to the store and expands the project, title and type
 * properties. It then checks write rights and resolves the type. If FailIfExists or EditIfExists
 * is set, it looks for an item with the same project, type and title. The configured field edits
 * and optional validation then apply to whichever item was chosen before it is saved. The
 * resulting ID can also be stored in a build variable.
 */
using System;
using System.Collections.Generic;

using RentaRel.CustomActionApi.Interop;
using Microsoft.TeamFoundation.WorkItemTracking.Client;


namespace RentaRel.TeamFoundation.WorkItems
{
	public class CreateAction : BaseWorkItemAction
	{
		protected override void DoExecute(ICustomActionExecuteContext Context)
		{
			IPropertyStore Properties = Context.Properties;

			Context.SendLogMessage("Connecting to work item store...", StatusType.statusNoChange);

			WorkItemStore store = GetWorkItemStore(Context);

			WorkItemType itemType;

			string projectName;
			string itemName;
			string itemTypeField;
			
			// All three names are expanded in one block, so one failure aborts the action with a
			// single combined message.
			try
			{
				projectName = Context.ExpandExpression(Properties.PropertyAsString["projectName"], applyReplacements: true);
				itemName = Context.ExpandExpression(Properties.PropertyAsString["workItemName"], applyReplacements: true);
				itemTypeField = Context.ExpandExpression(Properties.PropertyAsString["workItemTypeName"], applyReplacements: true);
			}
			catch (Exception e)
			{
				throw new EWorkItemException("Could not expand new work item parameters : " + e.Message);
			}

			Context.SendLogMessage("Retrieving project " + projectName, StatusType.statusNoChange);

			Project project = store.Projects[projectName];
			if (project == null)
				throw new EWorkItemException("The project " + projectName + " was not found in the work item store.");

			// Write rights are checked before the type lookup and the existence query, so an
			// unwritable project fails early.
			if (!project.HasWorkItemWriteRights)
				throw new EWorkItemException("You do not have write permissions for this project.");

			Context.SendLogMessage("Finding work item type " + itemTypeField, StatusType.statusNoChange);

			itemType = project.WorkItemTypes[itemTypeField];
			if (itemType == null)
				throw new EWorkItemException("The item type " + itemTypeField + " was not found in the work item project.");

			bool failIfExists = Properties.PropertyAsBoolean["FailIfExists"];
			bool editIfExists = Properties.PropertyAsBoolean["EditIfExists"];
			bool exists = false;

			WorkItem item = null;

			// Optional: Check if item already exists
			if (failIfExists || editIfExists)
			{
				Context.SendLogMessage("Checking to see if work item already exists...", StatusType.statusNoChange);

				// The match is on project, type and title. If
				// several match, the first one is edited.
				string testQuery = "SELECT Id FROM WorkItems WHERE [Team Project] = @projectName AND [Work Item Type] = @itemType AND [Title] = @itemTitle";
				Dictionary<string, string> testParameters = new Dictionary<string, string>();
				testParameters.Add("projectName", project.Name);
				testParameters.Add("itemType", itemTypeField);
				testParameters.Add("itemTitle", itemName);
				// The query runs twice: first as a count, then again to fetch the item. If both
				// flags are set, FailIfExists wins, because the edit branch is only reached when
				// it is false.
				if (store.QueryCount(testQuery, testParameters) > 0)
				{
					if (failIfExists)
						throw new EWorkItemException("The specified work item (" + itemName + ") of type " + itemTypeField + " already exists in this project.");
					else
					{
						Context.SendLogMessage("Work item already exists. Editing fields only.", StatusType.statusWarning);
						exists = true;
						item = store.Query(testQuery, testParameters)[0];

						Context.SendLogMessage("Existing work item has Id " + item.Id.ToString(), StatusType.statusNoChange);
						// Open readies the fetched item for field changes before
						// ApplyWorkItemEdits writes to it.
						item.Open();
					}
				}
			}

			if (!exists)
			{
				Context.SendLogMessage("Creating new work item...", StatusType.statusNoChange);

				// A new item gets only its type and title here. Every other field comes from the
				// edit list applied below.
				item = new WorkItem(itemType);
				item.Title = itemName;

				Context.SendLogMessage("Saving new work item to store...", StatusType.statusNoChange);
			}

			ApplyWorkItemEdits(item, Context);

			if (Properties.PropertyAsBoolean["DoValidate"])
				ValidateWorkItem(item, Context);

			// One Save call covers both paths: inserting the new item or updating the existing
			// one.
			item.Save();

			if (!exists)
				Context.SendLogMessage("New work item saved with Id " + item.Id.ToString(), StatusType.statusOk);

			// The variable name is read from FBVariable as it stands, without expansion. The Id is
			// read after Save, so a new item reports the ID the store has just given it.
			if (Properties.PropertyAsBoolean["saveWorkItemId"])
				Context.SetVariable(Properties.PropertyAsString["FBVariable"] ,item.Id);
		}
	}
}
