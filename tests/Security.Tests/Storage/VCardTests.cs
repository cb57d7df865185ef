using SBVCard;
using Xunit;

namespace Security.Tests.Storage
{
	public class VCardTests
	{
		const string Card = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ana Kovač\r\nN:Kovač;Ana;;;\r\nEMAIL;TYPE=work:ana@example.org\r\nUID:1234\r\nEND:VCARD\r\n";

		[Fact]
		public void VCard_is_parsed_and_written_back()
		{
			TElVCard V = new TElVCard();
			V.LoadFromString(Card);
			Assert.Equal("Ana Kovač", V.GetPropertyValue("FN"));
			Assert.Equal("ana@example.org", V.GetPropertyValue("EMAIL"));
			V.SetPropertyValue("FN", "Ana K.");
			TElVCard Again = new TElVCard();
			Again.LoadFromString(V.SaveToString());
			Assert.Equal("Ana K.", Again.GetPropertyValue("FN"));
			Assert.Equal("1234", Again.GetPropertyValue("UID"));
		}

		[Fact]
		public void Calendar_keeps_its_event_sections()
		{
			string Ics = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//t//t//EN\r\nBEGIN:VEVENT\r\nUID:e1\r\nSUMMARY:Review\r\nDTSTART:20260105T100000Z\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
			TElVCalendar C = new TElVCalendar();
			C.LoadFromString(Ics);
			TElDirInfo Event = C.SectionByName("VEVENT");
			Assert.NotNull(Event);
			Assert.Equal("Review", Event.GetPropertyValue("SUMMARY"));
			TElVCalendar Again = new TElVCalendar();
			Again.LoadFromString(C.SaveToString());
			Assert.Equal("20260105T100000Z", Again.SectionByName("VEVENT").GetPropertyValue("DTSTART"));
		}

		// A card loaded again holds only the new content (mended: the old properties stayed, so VERSION came twice)
		[Fact]
		public void Card_loaded_again_holds_only_the_new_content()
		{
			TElVCard V = new TElVCard();
			V.LoadFromString(Card);
			V.LoadFromString("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Bo\r\nEND:VCARD\r\n");
			Assert.Equal("Bo", V.GetPropertyValue("FN"));
			Assert.Equal("", V.GetPropertyValue("UID"));
		}

		[Fact]
		public void Card_without_its_footer_is_refused()
		{
			Assert.Throws<EElVCardCalError>(() => new TElVCard().LoadFromString("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:x\r\n"));
		}
	}
}
