/*
 * Copies one or more existing work items and saves each copy as a new work item. The source items
 * come from the shared lookup in BaseWorkItemAction, either a stored query or a single ID. If
 * SetNewWorkItemType is set, the copies can target another project and work item type. Each copy
 * goes through the same field edits and optional validation as a created item before it is saved.
 */
using System;
using RentaRel.CustomActionApi.Interop;
using Microsoft.TeamFoundation.WorkItemTracking.Client;


namespace RentaRel.TeamFoundation.WorkItems
{
	public class CopyAction : BaseWorkItemAction
	{
		protected override void DoExecute(ICustomActionExecuteContext Context)
		{
			IPropertyStore Properties = Context.Properties;

			Context.SendLogMessage("Querying for work item(s) to copy...", StatusType.statusNoChange);
			// The one store connection is used both to find the source items and later to save the
			// copies.
			WorkItemStore store = GetWorkItemStore(Context);
			WorkItemCollection items = GetWorkItems(Context, store);

			// An empty result is logged as a warning and the action still succeeds, because
			// nothing is thrown.
			if (items.Count == 0)
			{
				Context.SendLogMessage("No work items to copy.", StatusType.statusWarning);
				return;
			}

			if (items.Count > 1)
				Context.SendLogMessage("Query returned " + items.Count.ToString() + " work items to copy." , StatusType.statusNoChange);

			bool setType = Properties.PropertyAsBoolean["SetNewWorkItemType"];
			WorkItemType itemType = null;

			// The destination project and type are resolved once before the loop, so a missing
			// project or type fails the action before any copy is made.
			if (setType)
			{
				string projectName;
				string itemTypeName;

				try
				{
					projectName = Context.ExpandExpression(Properties.PropertyAsString["NewItemProject"], applyReplacements: true);
					itemTypeName = Context.ExpandExpression(Properties.PropertyAsString["NewItemType"], applyReplacements: true);
				}
				catch (Exception e)
				{
					throw new EWorkItemException("Could not expand new project/type properties : " + e.Message);
				}

				Project project = store.Projects[projectName];
				if (project == null)
					throw new EWorkItemException("Destination project " + projectName + " not found.");

				itemType = project.WorkItemTypes[itemTypeName];
				if (itemType == null)
					throw new EWorkItemException("Destination work item type " + itemTypeName + " does not exist in project " + projectName);
			}

			bool doValidate = Properties.PropertyAsBoolean["DoValidate"];

			// Each copy is saved on its own. If one save fails, the loop stops, but the copies
			// saved before it stay in the store.
			foreach (WorkItem item in items)
			{
				Context.SendLogMessage("Copying " + item.Title + " (Id " + item.Id + ")", StatusType.statusNoChange);

				WorkItem copy;

				if (setType)
					copy = item.Copy(itemType);
				else
					copy = item.Copy();

				// Field edits and validation apply only to the copy. The source item is never
				// changed.
				ApplyWorkItemEdits(copy, Context);

				if (doValidate)
					ValidateWorkItem(copy, Context);

				try
				{
					copy.Save();
					Context.SendLogMessage("Copied with Id " + copy.Id.ToString(), StatusType.statusNoChange);
				}
				catch (Exception e)
				{
					throw new EWorkItemException("Could not save new work item copy : \n" + e.Message);
				}
			}

			Context.SendLogMessage("Done.", StatusType.statusOk);
		}
	}
}
