using SBJSON;
using SBSkyDriveDataStorage;
using Xunit;

namespace Security.Tests.Storage
{
	/// <summary>
	/// The legacy drive unit's object classes (044's SBSkyDriveDataStorage, joined with the
	/// SBOneDriveDataStorageV1 generation), filled from the service's records as its storage's
	/// listing fills them.
	/// </summary>
	public class LegacyDriveObjectTests
	{
		const string Photo = "{\"id\":\"photo.1\",\"name\":\"a.jpg\",\"type\":\"photo\",\"parent_id\":\"folder.1\",\"size\":1234,"
			+ "\"from\":{\"id\":\"u1\",\"name\":\"Ann\"},\"comments_count\":2,\"comments_enabled\":true,\"tags_count\":0,\"tags_enabled\":true,"
			+ "\"width\":640,\"height\":480,\"location\":{\"latitude\":47.5,\"longitude\":19.25},"
			+ "\"images\":[{\"type\":\"normal\",\"source\":\"https://h/n.jpg\",\"width\":600,\"height\":450},{\"type\":\"thumbnail\",\"source\":\"https://h/t.jpg\",\"width\":176,\"height\":132}]}";

		static TElJsonObject Json(string Text)
		{
			return (TElJsonObject)TElJsonEntity.Read(Text);
		}

		// A record becomes the class of its type (photo, album; none for an unknown type), with its images, sender, comment and tag state; a clone keeps them
		[Fact]
		public void Records_load_into_the_object_class_of_their_type()
		{
			TElSkyDriveDataStorage S = new TElSkyDriveDataStorage();
			TElSkyDrivePhoto P = Assert.IsType<TElSkyDrivePhoto>(S.CreateDataObject(Json(Photo)));
			Assert.Equal("photo.1", P.ID);
			Assert.Equal("folder.1", P.ParentID);
			Assert.Equal("Ann", P.From.Name);
			Assert.Equal(2, P.Comments.Count);
			Assert.True(P.Tags.Enabled);
			Assert.Equal(2, P.Images.Count);
			Assert.Equal("https://h/t.jpg", P.Images.Small.Source);

			TElSkyDrivePhoto C = Assert.IsType<TElSkyDrivePhoto>(P.Clone());
			Assert.Equal(640, C.Width);
			Assert.Equal("https://h/n.jpg", C.Images.Normal.Source);
			TElSkyDriveDataStorageObject O = new TElSkyDriveDataStorageObject(S);
			O.Load(Json(Photo));
			Assert.Equal(1234, ((TElSkyDriveDataStorageObject)O.Clone()).Size);
			Assert.IsType<TElSkyDriveAlbum>(S.CreateDataObject(Json("{\"id\":\"folder.2\",\"name\":\"Trip\",\"type\":\"album\",\"count\":3}")));
			Assert.Null(S.CreateDataObject(Json("{\"id\":\"x.1\",\"type\":\"unknown\"}")));
		}

		// A folder refuses a record of another type; the storage refuses to send without a transport
		[Fact]
		public void Wrong_type_and_missing_transport_are_refused()
		{
			TElSkyDriveDataStorage S = new TElSkyDriveDataStorage();
			Assert.Throws<EElSkyDriveDataStorageError>(() => new TElSkyDriveFolder(S).Load(Json(Photo)));
			Assert.Throws<EElSkyDriveDataStorageError>(() => new TElSkyDriveFolder(S).List(new SBDataStorage.TElDataStorageObjectList()));
		}
	}
}
