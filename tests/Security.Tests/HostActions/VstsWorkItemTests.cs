using System.IO;
using Xunit;

namespace Security.Tests.HostActions
{
	/// <summary>Part 027: work items over the REST API, served by its loopback stand-in (stubs/WorkItemService).</summary>
	public class VstsWorkItemTests : HostActionTest
	{
		private const string Query = "RentaRel.VSTS.QueryWorkItems";
		private const string Create = "RentaRel.VSTS.CreateWorkItem";
		private readonly WorkItemService.Service _service;

		public VstsWorkItemTests()
		{
			File.WriteAllText(InFolder("server.xml"),
				"<workItemServer token='pat'><project name='Web Site'>" +
				"<type name='Bug'><field ref='Custom.Priority' name='Priority' type='Integer'/></type><type name='Task'><field ref='Custom.Priority' name='Priority' type='Integer'/></type>" +
				"<item type='Bug' System.Title='Crash on start' System.State='Active' Custom.Priority='2'/>" +
				"<item type='Bug' System.Title='Typo' System.State='Closed' Custom.Priority='3'/>" +
				"</project></workItemServer>");
			_service = new WorkItemService.Service(InFolder("server.xml"));
			_service.Start();
			var options = Host.GetOptions("Other", "VSTS Work Items");
			options.SetText("defaultServer", _service.Url.TrimEnd('/'));
			options.SetText("Token", "pat");
		}

		public override void Dispose()
		{
			_service.Dispose();
			base.Dispose();
		}

		[Fact]
		public void QueriesByWiqlAndByIdIntoAVariable()
		{
			Assert.True(Run(Query, "useDefaultServer=true", "Token=x", "selectByWorkItemQuery=true", "ProjectName=Web Site",
				"queryString=WHERE [Team Project] = '@project' AND [State] <> 'Closed'", "logWriteFormat=true", "outputVariable=LIST", "outputFormat={Id}:{System.Title}:{Custom.Priority};"));
			Assert.Equal("1:Crash on start:2;", Host.Variables["LIST"]);
			Assert.True(Run(Query, "useDefaultServer=true", "Token=x", "selectByWorkItemQuery=true", "ProjectName=Web Site", "logSummary=true",
				"queryString=select Id from WorkItems where [Team Project] = @project AND [State] <> 'Closed'", "logWriteFormat=true", "outputVariable=LIST", "outputFormat={Id};"));
			Assert.Equal("1;", Host.Variables["LIST"]);

			Assert.True(Run(Query, "useDefaultServer=true", "Token=x", "workItemID=2", "logSpecificFields=true", "logFieldNames=System.Id\r\nSystem.State"));
			Assert.True(Logged("Information: System.Id=2"));
			Assert.True(Logged("Information: System.State=Closed"));
		}

		[Fact]
		public void CreatesEditsAndCopiesWorkItems()
		{
			Host.Variables["TITLE"] = "Login fails";
			string[] create = { "useDefaultServer=true", "Token=x", "projectName=Web Site", "workItemName=%TITLE%", "workItemTypeName=Bug", "saveWorkItemId=true", "FBVariable=NEW" };
			Assert.True(Run(Create, Join(create, "fields=Custom.Priority", "values=1")));
			Assert.Equal(3, Host.Variables["NEW"]);
			Assert.True(Run(Create, Join(create, "EditIfExists=true", "fields=System.State", "values=Resolved")));
			Assert.True(Logged("Success: Workitem with id : 3 updated."));
			Assert.False(Run(Create, Join(create, "FailIfExists=true")));
			Assert.True(Logged("Error: Error executing request : The specified work item (Login fails) of type Bug already exists in this project."));

			Assert.True(Run("RentaRel.VSTS.EditWorkItems", "useDefaultServer=true", "Token=x", "selectByWorkItemQuery=true", "queryString=WHERE [Priority] <= 2", "fields=System.State", "values=Active"));
			Assert.True(Run("RentaRel.VSTS.CopyWorkItems", "useDefaultServer=true", "Token=x", "workItemID=3", "SetNewWorkItemType=true", "NewItemType=Task", "fields=", "values="));
			Assert.True(Logged("Information: Workitem with id : 4 created."));

			Assert.True(Run(Query, "useDefaultServer=true", "Token=x", "selectByWorkItemQuery=true", "queryString=WHERE [State] = 'Active' ORDER BY [Id]",
				"logWriteFormat=true", "outputVariable=LIST", "outputFormat={Id} {System.WorkItemType} {System.Title}|"));
			Assert.Equal("1 Bug Crash on start|3 Bug Login fails|4 Task Copy of Login fails|", Host.Variables["LIST"]);
		}

		[Fact]
		public void AnItemOfTheSameTitleInAnotherProjectIsNotThisProjectsItem()
		{
			File.WriteAllText(InFolder("server.xml"), "<workItemServer token='pat'><project name='Web Site'><type name='Bug'/></project>" +
				"<project name='Shop'><type name='Bug'/><item type='Bug' System.Title='Crash' System.State='Active'/></project></workItemServer>");
			Assert.True(Run(Create, "useDefaultServer=true", "Token=x", "projectName=Web Site", "workItemName=Crash", "workItemTypeName=Bug", "FailIfExists=true"));
			Assert.True(Logged("Success: Workitem with id : 2 created."));
		}

		[Fact]
		public void ReportsServiceAndQueryFailures()
		{
			Assert.False(Run(Query, "overrideCredentials=true", "Token=wrong", "serverName=" + _service.Url, "workItemID=1"));
			Assert.True(Logged("Error: Error executing request : Response status code does not indicate success: 401 (Unauthorized)."));

			Host.GetOptions("Other", "VSTS Work Items").SetText("Token", "");
			Assert.False(Run(Query, "useDefaultServer=true", "Token=x", "workItemID=1"));
			Assert.True(Logged("Error: Personal Access Token is required"));
			Assert.False(Validate(Query, "overrideCredentials=true"));
			Assert.True(Logged("Invalid Personal Access Token: Property cannot be empty"));

			Host.GetOptions("Other", "VSTS Work Items").SetText("Token", "pat");
			Assert.True(Validate(Query, "useDefaultServer=true"));
			Assert.False(Run(Query, "useDefaultServer=true", "Token=x", "selectByWorkItemQuery=true", "queryString=WHERE [Priority] > 0", "queryFail=true", "queryFailType=3", "queryFailCount=3"));
			Assert.True(Logged("Error: Error executing request : Failing as query has other than 3 results."));
			Assert.False(Run(Create, "useDefaultServer=true", "Token=x", "projectName=Web Site", "workItemName=x", "workItemTypeName=Epic"));
			Assert.True(Logged("Error: Error executing request : Response status code does not indicate success: 404 (Not Found)."));
		}
	}
}
