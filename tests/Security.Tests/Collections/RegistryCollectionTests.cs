using System;
using Microsoft.Win32;
using PELSANIA.RALSAVEL.RD.Collections;
using Xunit;

namespace Security.Tests.Collections
{
	public class Person
	{
		public string Name { get; set; }
		public int Age { get; set; }
		public decimal Amount { get; set; }
		public DayOfWeek Day { get; set; }
	}

	public class RegistryCollectionTests : IDisposable
	{
		readonly string path = @"Software\SecurityTests\" + Guid.NewGuid().ToString("N");
		public void Dispose() => Registry.CurrentUser.DeleteSubKeyTree(path, false);

		[Fact]
		public void SavedObjectsLoadBackFromGuidSubkeys()
		{
			using (var key = Registry.CurrentUser.CreateSubKey(path))
			{
				var list = new RegistryCollection<Person>(key);
				list.Add(new Person { Name = "Ala", Age = -2, Amount = 12.345m, Day = DayOfWeek.Friday });
				var again = new RegistryCollection<Person>(key);
				Assert.Single(again);
				Assert.Equal("Ala", again[0].Name);
				Assert.Equal(-2, again[0].Age);
				Assert.Equal(12.345m, again[0].Amount);
				Assert.Equal(DayOfWeek.Friday, again[0].Day);
			}
		}

		[Fact]
		public void SaveRefusedWhenAnotherInstanceSavedFirst()
		{
			using (var key = Registry.CurrentUser.CreateSubKey(path))
			{
				new RegistryCollection<Person>(key).Add(new Person { Name = "A" });
				var first = new RegistryCollection<Person>(key);
				var second = new RegistryCollection<Person>(key);
				first.Save();
				Assert.Throws<Exception>(() => second.Save());
			}
		}
	}
}
