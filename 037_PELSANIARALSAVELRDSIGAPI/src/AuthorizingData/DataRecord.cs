using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.Entity;
using PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData.Schemes;

namespace PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData
{
	/// <summary>
	/// Klasa reprezentująca pojedynczy zestaw danych autoryzujących.
	/// </summary>
	public class DataRecord : INotifyPropertyChanged, IEquatable<DataRecord>
	{
		#region Zmienne lokalne

		private string identyfikator;
		private string pierwszeImie;
		private string nazwisko;
		private DateTime dataUrodzenia;
		private decimal kwota;

		#endregion

		#region Właściwości

		/// <summary>
		/// Identyfikator NIP lub PESEL (z właściwym formatowaniem).
		/// </summary>
		[Display(ShortName = "NIP/PESEL", Order = 1)]
		public string Identyfikator
		{
			get => identyfikator;
			set
			{
				identyfikator = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Pierwsze imię.
		/// </summary>
		[Display(ShortName = "Pierwsze imię", Order = 2)]
		public string PierwszeImie
		{
			get => pierwszeImie;
			set
			{
				pierwszeImie = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Nazwisko.
		/// </summary>
		[Display(ShortName = "Nazwisko", Order = 3)]
		public string Nazwisko
		{
			get => nazwisko;
			set
			{
				nazwisko = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Data urodzenia.
		/// </summary>
		[Display(ShortName = "Data urodzenia", Order = 4)]
		public DateTime DataUrodzenia
		{
			get => dataUrodzenia;
			set
			{
				dataUrodzenia = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Kwota do zapłaty.
		/// </summary>
		[Display(ShortName = "Kwota", Order = 5)]
		public decimal Kwota
		{
			get => kwota;
			set
			{
				kwota = value;
				NotifyPropertyChanged();
			}
		}

		/// <summary>
		/// Data zapisu w bazie (nie wiążę z Display, bo będę chciał to wyświetlić z osobnym parametrem).
		/// </summary>
		[Display(AutoGenerateField = false)]
		public DateTime DataZapisu { get; set; }

		/// <summary>
		/// Data ostatniego użycia (nie wiążę z Display, bo będę chciał to wyświetlić z osobnym parametrem).
		/// </summary>
		[Display(AutoGenerateField = false)]
		public DateTime DataUzycia { get; set; }

		/// <summary>
		/// Właściwość do porządkowania rekordów w bazie (NIE JEST wigoczne w modelu).
		/// </summary>
		[Display(AutoGenerateField = false)]
		[Browsable(false)]
		public string Order => GetOrder();

		/// <summary>
		/// Ranga rekordu w bazie (NIE JEST wigoczne w modelu i NIE ZALEŻY od edytowania!).
		/// </summary>
		[Display(AutoGenerateField = false)]
		public uint Rank { get; set; }

		/// <summary>
		/// Typ identyfikatora (wymagane, jeżeli używany będzie XmlSerializer).
		/// </summary>
		[Display(AutoGenerateField = false)]
		[Browsable(false)]
		public ItemChoiceType TypIndentyfikatora { get; set; } = (ItemChoiceType)(-1);

		#endregion

		#region Konstruktory

		/// <summary>
		/// Konstruktor podstawowy.
		/// </summary>
		public DataRecord()
		{
			identyfikator = "";
			pierwszeImie = "";
			nazwisko = "";
			// The default birth date lies inside the range Validate accepts, so a new record fails
			// only on the empty identifier and names.
			dataUrodzenia = new DateTime(2000, 1, 1);
			kwota = 0;
		}

		/// <summary>
		/// Konstruktor kopiujący.
		/// </summary>
		/// <param name="dataRecord">Zestaw danych autoryzujących.</param>
		public DataRecord(DataRecord dataRecord)
		{
			// Only the five edited fields are copied; DataZapisu, DataUzycia, Rank and
			// TypIndentyfikatora keep their defaults in the copy.
			identyfikator = dataRecord.Identyfikator;
			pierwszeImie = dataRecord.PierwszeImie;
			nazwisko = dataRecord.Nazwisko;
			dataUrodzenia = dataRecord.DataUrodzenia;
			kwota = dataRecord.Kwota;
		}

		#endregion

		#region Eventy

		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Metoda informująca o modyfikacji właściwości.
		/// </summary>
		/// <param name="ShortName">Krótka nazwa właściwości.</param>
		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string ShortName = "")
			=> this.PropertyChanged?.Invoke(this, new(ShortName));

		#endregion

		#region Publiczne funkcje

		/// <summary>
		/// Metoda weryfikująca poprawność danych.
		/// </summary>
		public void Validate()
		{
			// NIP is tried first, so an input valid both as NIP and as PESEL is stored as NIP; the
			// later blank check only runs once NIP has failed.
			NIP NIP = new(Identyfikator);

			if (NIP.Valid)
			{
				// The identifier is rewritten to its plain form, so calling Validate again sees
				// the normalised value rather than the formatted input.
				Identyfikator = NIP.BasePlain;
				TypIndentyfikatora = ItemChoiceType.NIP;
			}
			else
			{
				if (string.IsNullOrWhiteSpace(Identyfikator))
				{
					throw new Exception($"Podanie identyfikatora podatkowego (NIP lub PESEL) jest wymagane!");
				}

				// Reached only for a non-blank identifier that is not a valid NIP; failing here
				// throws and leaves Identyfikator and TypIndentyfikatora unchanged.
				PESEL PESEL = new(Identyfikator);

				if (PESEL.Valid)
				{
					Identyfikator = PESEL.BasePlain;
					TypIndentyfikatora = ItemChoiceType.PESEL;
				}
				else
				{
					throw new Exception($"Podany identyfikator podatkowy {Identyfikator} nie jest NIP-em ani PESEL-em!");
				}
			}

			if (string.IsNullOrWhiteSpace(PierwszeImie))
			{
				throw new Exception($"Podanie pierwszego imienia jest wymagane!");
			}

			if (string.IsNullOrWhiteSpace(Nazwisko))
			{
				throw new Exception($"Podanie nazwiska jest wymagane!");
			}

			// Today itself passes; only dates after today are rejected, and 1 January 1900 is the
			// earliest accepted.
			if (DataUrodzenia > DateTime.Today)
			{
				throw new Exception($"Data urodzenia musi być z przeszłości!");
			}

			DateTime Minimum = new(1900, 1, 1);

			if (DataUrodzenia < Minimum)
			{
				throw new Exception($"Data urodzenia musi być minimum {Minimum:d}!");
			}
		}

		/// <summary>
		/// Konwertuje model danych na dane autoryzujące w postaci XML.
		/// </summary>
		/// <returns>Dane autoryzujące w postaci XML.</returns>
		public DaneAutoryzujace Convert()
			=> new()
			{
				Item = Identyfikator,
				ItemElementName = TypIndentyfikatora,
				ImiePierwsze = PierwszeImie,
				Nazwisko = Nazwisko,
				DataUrodzenia = DataUrodzenia,
				Kwota = Kwota
			};

		/// <summary>
		/// Dodaje przesłane dane autoryzujące z podpisem na koniec dokumentu XML.
		/// </summary>
		/// <param name="writer">Dane autoryzujące.</param>
		public void AppendSigature(XmlWriter writer)
		{
			// DOC: https://docs.microsoft.com/pl-pl/dotnet/standard/serialization/xml-serialization
			Schemes.DaneAutoryzujace DaneAutoryzujace = Convert();

			// An empty comment is written before the serialised element, so it always precedes the
			// appended signature data.
			writer.WriteComment("");

			// The root attribute read from the type sets the element name and namespace of the
			// appended node.
			new XmlSerializer(DaneAutoryzujace.GetType(), DaneAutoryzujace.GetAttribute<XmlRootAttribute>(true))
				.Serialize(writer, DaneAutoryzujace);
		}

		/// <inheritdoc />
		public bool Equals(DataRecord other)
		{
			// Two records with a null identifier or name are never equal, not even to themselves;
			// names compare ignoring case, the identifier compares exactly.
			if ((Identyfikator != null) && (other.Identyfikator != null) && (Identyfikator == other.Identyfikator) &&
				(PierwszeImie != null) && (other.PierwszeImie != null) && PierwszeImie.Equals(other.PierwszeImie, StringComparison.InvariantCultureIgnoreCase) &&
				(Nazwisko != null) && (other.Nazwisko != null) && Nazwisko.Equals(other.Nazwisko, StringComparison.InvariantCultureIgnoreCase) &&
				DataUrodzenia.Equals(other.DataUrodzenia) && Kwota.Equals(other.Kwota))
			{
				return true;
			}

			return false;
		}

		#endregion

		#region Prywatne funkcje

		/// <summary>
		/// Metoda zwracająca wartość kolejności rekordu w bazie danych.
		/// </summary>
		private string GetOrder()
			=> (uint.MaxValue - Rank).ToString("X") + (long.MaxValue - DataUzycia.ToBinary()).ToString("X") + Nazwisko + PierwszeImie;

		#endregion
	}
}
