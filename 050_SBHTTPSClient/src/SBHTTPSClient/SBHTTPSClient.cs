using System;
namespace SBHTTPSClient
{
/* TSBHTTPOAuth2BrowseEvent = procedure(Sender: TObject; const URL: String; var ResponseHeaders: TElStringList) of object; */
public delegate void TSBHTTPOAuth2BrowseEvent(object Sender, string URL, SBStringList.TElStringList ResponseHeaders);
}
