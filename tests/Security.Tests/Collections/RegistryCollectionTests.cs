using System;
using System.ComponentModel;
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

	public class NotifyingPerson : INotifyPropertyChanged
	{
		string name;
		public string Name { get => name; set { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name))); } }
		public event PropertyChangedEventHandler PropertyChanged;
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

		[Fact]
		public void EditIsSavedWhileListChangedEventsAreOff()
		{
			using (var key = Registry.CurrentUser.CreateSubKey(path))
			{
				var source = new RegistrySource<NotifyingPerson>(key);
				source.Add(new NotifyingPerson { Name = "Ala" });
				source.RaiseListChangedEvents = false;
				source[0].Name = "Ola";
				Assert.Equal("Ola", new RegistryCollection<NotifyingPerson>(key)[0].Name);
			}
		}
	}
}
