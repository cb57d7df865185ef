using System.IO;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>Part 020: work items through the client library, here its in-memory stand-in (stubs/TeamFoundationClient).</summary>
	public class WorkItemTests : HostActionTest
	{
		private const string Query = "RentaRel.TeamFoundation.WorkItems.QueryAction";
		private const string Create = "RentaRel.TeamFoundation.WorkItems.CreateAction";
		private const string Edit = "RentaRel.TeamFoundation.WorkItems.EditAction";
		private const string Copy = "RentaRel.TeamFoundation.WorkItems.CopyAction";

		public WorkItemTests()
		{
			File.WriteAllText(InFolder("server.xml"),
				"<workItemServer token='secret'><project name='Demo'>" +
				"<type name='Bug'><field ref='Custom.Priority' name='Priority' type='Integer'/><field ref='Custom.Effort' name='Effort' type='Double'/></type>" +
				"<type name='Task'><field ref='Custom.Priority' name='Priority' type='Integer'/></type>" +
				"<item type='Bug' System.Title='Crash on start' System.State='Active' Custom.Priority='2'/>" +
				"<item type='Bug' System.Title='Typo' System.State='Closed' Custom.Priority='3'/>" +
				"<item type='Bug' System.Title='Slow save' System.State='Active' Custom.Priority='1'/>" +
				"</project><project name='Archive' write='false'><type name='Bug'/></project></workItemServer>");
			var options = Host.GetOptions("Other", "Team Foundation Work Items");
			options.SetText("defaultServer", InFolder("server.xml"));
			options.SetText("defaultUsername", "DOMAIN\\builder");
			options.SetText("Token", "secret");
		}

		[Fact]
		public void QueryFormatsWorkItemsIntoAVariable()
		{
			Assert.True(Run(Query, "useDefaultServer=true", "selectByWorkItemQuery=true", "ProjectName=Demo",
				"queryString=WHERE [State] = 'Active' AND [Team Project] = @project ORDER BY [Priority]",
				"logWriteFormat=true", "outputVariable=LIST", "outputFormat={ID} {Title} {{P{Priority}};"));

			Assert.Equal("3 Slow save {P1};1 Crash on start {P2};", Host.Variables["LIST"]);
			Assert.True(Logged("Information: Work item query : SELECT Id, State, Title FROM WorkItems WHERE [State] = 'Active' AND [Team Project] = @project ORDER BY [Priority]"));
		}

		[Fact]
		public void CreatesWithTypedFieldsAndChecksWhetherItExists()
		{
			string[] bug = { "useDefaultServer=true", "projectName=Demo", "workItemName=Login fails", "workItemTypeName=Bug", "DoValidate=true" };
			Assert.True(Run(Create, Join(bug, "fields=Priority\nEffort", "values=4\n1.5", "saveWorkItemId=true", "FBVariable=NEW")));
			Assert.Equal(4, Host.Variables["NEW"]);

			Assert.False(Run(Create, Join(bug, "FailIfExists=true")));
			Assert.True(Logged("Error: The specified work item (Login fails) of type Bug already exists in this project."));

			Assert.True(Run(Create, Join(bug, "EditIfExists=true", "fields=State", "values=Resolved")));
			Assert.True(Logged("Information: Existing work item has Id 4"));
			Assert.True(Run(Query, "useDefaultServer=true", "workItemID=4", "logSpecificFields=true", "logFieldNames=State,Priority,Effort,Nothing"));
			Assert.True(Logged("Information: State=Resolved"));
			Assert.True(Logged("Information: Priority=4"));
			Assert.True(Logged("Information: Effort=1.5"));

			Assert.False(Run(Create, Join(bug, "workItemName=Other", "fields=Priority", "values=high")));
			Assert.True(Logged("Error: Cannot convert high to fit Integer-formatted field Priority"));
			Assert.False(Run(Create, Join(bug, "workItemName=Other", "fields=Severity", "values=1")));
			Assert.True(Logged("Error: Work item does not contain field named 'Severity'"));
			Assert.False(Run(Create, Join(bug, "workItemName=", "fields=", "values=")));
			Assert.True(Logged("Information: The following field has an invalid new value:"));
		}

		[Fact]
		public void AnItemOfTheSameTitleInAnotherProjectIsNotThisProjectsItem()
		{
			File.WriteAllText(InFolder("server.xml"), "<workItemServer token='secret'><project name='Demo'><type name='Bug'/></project>" +
				"<project name='Web'><type name='Bug'/><item type='Bug' System.Title='Crash' System.State='Active'/></project></workItemServer>");
			Assert.True(Run(Create, "useDefaultServer=true", "projectName=Demo", "workItemName=Crash", "workItemTypeName=Bug", "FailIfExists=true"));
			Assert.True(LoggedStart("Success: New work item saved with Id 2"));
		}

		[Fact]
		public void CopiesAndEditsTheSelectedItems()
		{
			Assert.True(Run(Copy, "useDefaultServer=true", "workItemID=1", "SetNewWorkItemType=true", "NewItemProject=Demo", "NewItemType=Task", "fields=Title", "values=Follow up"));
			Assert.True(Logged("Information: Copied with Id 4"));

			Assert.True(Run(Edit, "useDefaultServer=true", "selectByWorkItemQuery=true", "queryString=WHERE [Priority] < 3", "fields=State", "values=Resolved"));
			Assert.True(Run(Query, "useDefaultServer=true", "selectByWorkItemQuery=true", "queryString=FROM WorkItems WHERE [State] = 'Resolved'",
				"logWriteFormat=true", "outputVariable=LIST", "outputFormat={ID}:{Work Item Type}:{Title}|"));
			Assert.Equal("1:Bug:Crash on start|3:Bug:Slow save|4:Task:Follow up|", Host.Variables["LIST"]);

			Assert.True(Run(Query, "useDefaultServer=true", "workItemID=1", "selectRevisionNumber=true", "revisionNumber=1",
				"logWriteFormat=true", "outputVariable=OLD", "outputFormat={State}"));
			Assert.Equal("Active", Host.Variables["OLD"]);
		}

		[Fact]
		public void ReportsConnectionProjectAndQueryFailures()
		{
			Assert.False(Run(Query, "useDefaultServer=true", "overrideCredentials=true", "overrideUsername=builder@example", "Token=wrong", "workItemID=1"));
			Assert.True(LoggedStart("Error: Authentication failed : TF30063"));

			Assert.False(Run(Create, "useDefaultServer=true", "projectName=Nowhere", "workItemName=x", "workItemTypeName=Bug"));
			Assert.True(Logged("Error: The project Nowhere was not found in the work item store."));
			Assert.False(Run(Create, "useDefaultServer=true", "projectName=Archive", "workItemName=x", "workItemTypeName=Bug"));
			Assert.True(Logged("Error: You do not have write permissions for this project."));

			Assert.False(Run(Query, "useDefaultServer=true", "selectByWorkItemQuery=true", "queryString=WHERE [State] = 'Active'", "queryFail=true", "queryFailType=0", "queryFailCount=1"));
			Assert.True(Logged("Error: Failing as query has more than 1 results."));
			Assert.False(Run(Query, "useDefaultServer=true", "workItemID=9"));
			Assert.True(Logged("Error: No work item with ID 9 was found."));
			Assert.False(Run(Query, "useDefaultServer=true", "workItemID=1", "logWriteFormat=true", "outputVariable=X", "outputFormat={Title"));
			Assert.True(Logged("Error: Error : Unmatched { found in format string at character 0"));
		}
	}
}
