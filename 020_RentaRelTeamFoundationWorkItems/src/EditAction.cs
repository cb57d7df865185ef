/*
 * Edits every work item that GetWorkItems returns. Each item is logged, opened, changed through
 * ApplyWorkItemEdits and saved before the next one starts, and a success message follows the loop.
 */
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using RentaRel.CustomActionApi.Interop;

namespace RentaRel.TeamFoundation.WorkItems
{
    public class EditAction : BaseWorkItemAction
    {

        protected override void DoExecute(ICustomActionExecuteContext Context)
        {
            var workItems = GetWorkItems(Context);

            // The count is logged only for batches, so a single item gets just its own line.
            if (workItems.Count > 1)
                Context.SendLogMessage("Editing " + workItems.Count.ToString() + " items...");

            for (int i = 0; i < workItems.Count; i++)
            {
                WorkItem item = workItems[i];

                Context.SendLogMessage("Editing item " + item.Title + " (ID " + item.Id.ToString() + ")");
                // The item is opened before the edits and saved after them, so each item is
                // written on its own.
                item.Open();
                ApplyWorkItemEdits(item, Context);
                item.Save();
            }
            Context.SendLogMessage("Finished editing.", StatusType.stSuccess);
        }
    }
}
