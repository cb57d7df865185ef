using PELSANIA.RALSAVEL.RD.Base;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace PELSANIA.RALSAVEL.RD.Collections
{
    /// <summary>
    /// Kolekcja przechowująca dane w rejestrze systemu.
    /// </summary>
    /// <typeparam name="T">Typ przechowywanych danych</typeparam>
    [Serializable, ComVisible(false), DebuggerDisplay("Count = {Count}")]
    public class RegistryCollection<T> : IList<T>, IList, IReadOnlyList<T> where T : class, new()
    {
        /// <summary>
        /// Gałąź rejestru, w której przechowywane są dane.
        /// </summary>
        public RegistryKey Container { get; private set; }
        [NonSerialized]
        private protected List<RegistryItem<T>> items = new List<RegistryItem<T>>();

        /// <summary>
        /// Counts in-memory records, including unsaved ones. Subkeys added by others after Load are
        /// not counted.
        /// </summary>
        public int Count => items.Count;
        public bool IsReadOnly => false;
        public bool IsFixedSize => ((IList)items)?.IsFixedSize ?? IsReadOnly;
        public bool IsSynchronized => false;
        bool IList.IsReadOnly => IsReadOnly;
        bool ICollection<T>.IsReadOnly => IsReadOnly;
        /// <summary>
        /// A snapshot copy; changing it touches neither the collection nor the registry.
        /// </summary>
        protected IList<T> Items => items.Select(item => item.Data).ToList();
        /// <summary>
        /// A null value passes the cast and makes SetItem throw ArgumentNullException; other types
        /// become ArgumentException.
        /// </summary>
        object IList.this[int index] { get => this[index]; set { try { this[index] = (T)value; } catch (InvalidCastException) { throw new ArgumentException("Wrong argument type value!"); } } }
        public T this[int index] { get => items[index].Data;
            set {
                if (IsReadOnly) throw new NotSupportedException("Collection is read only!");
                if (index < 0 || index >= items.Count) throw new ArgumentOutOfRangeException();
                SetItem(index, value);
            }
        }
        [NonSerialized]
        private object syncRoot;
        object ICollection.SyncRoot {
            get {
                if (syncRoot == null) { 
                    // List<T> implements ICollection, so the inner list's SyncRoot is used.
                    if (items is ICollection c) syncRoot = c.SyncRoot;
                    else Interlocked.CompareExchange(ref syncRoot, new object(), null);
                }
                return syncRoot;
            }
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="container">Kontener rejestru</param>
        public RegistryCollection(RegistryKey container)
        {
            // Every record is read here, so the key must already be open for reading.
            Container = container ?? throw new ArgumentNullException();
            Load();
        }

        /// <summary>
        /// Zwraca informacje czy typ danych ma domyślny konstruktor, tak żeby można go było utworzyć dynamicznie.
        /// </summary>
        /// <returns>True - jeżeli istnieje konstruktor, False - jeżeli nie istnieje</returns>
        protected bool ItemTypeHasDefaultConstructor() => typeof(T).IsPrimitive || typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance, null, Array.Empty<Type>(), null) != null;
        private static bool IsCompatibleObject(object value) => (value is T) || (value == null);

        /// <summary>
        /// Clears memory only; the subkeys stay in the registry and come back on the next Load.
        /// </summary>
        protected virtual void ClearItems() => items.Clear();
        /// <summary>
        /// The record is listed before it is saved, and is written as a new subkey right away.
        /// </summary>
        protected virtual void InsertItem(int index, T item) { var r = new RegistryItem<T>(this, item); items.Insert(index, r); r.Save(); }
        /// <summary>
        /// The subkey is deleted first; if that throws, the record stays in the list.
        /// </summary>
        protected virtual void RemoveItem(int index) { RegistryItem<T>.Remove(items[index]); items.RemoveAt(index); }
        /// <summary>
        /// Keeps the record's Id and stamp, so the new object overwrites the same subkey under the
        /// same version check.
        /// </summary>
        protected virtual void SetItem(int index, T item) { var r = items[index]; r.ReplaceData(item ?? throw new ArgumentNullException()); items[index].Save(); }
        public virtual void Load() {
            // Unsaved records and in-memory edits are dropped.
            ClearItems();
            foreach (var key in Container.GetSubKeyNames())
                if (Guid.TryParse(key, out Guid g)) items.Add(new RegistryItem<T>(this, g));
        }
        public virtual void Save() { foreach(var item in items) item.Save(); }
        public virtual void Save(int index) => items[index].Save();
        /// <summary>
        /// A record with no subkey has nothing to reload, so its current data is kept.
        /// </summary>
        public virtual void Revert(int index) { if (!IsNew(index)) items[index].Load(); }
        public bool IsNew(int index) => items[index].IsNew;
        public void Add(T item) { if (item == null) throw new ArgumentNullException(); if (IsReadOnly) throw new NotSupportedException("Collection is read only!"); InsertItem(items.Count, item); }
        void ICollection<T>.Add(T item) => Add(item);
        /// <summary>
        /// Add always appends, so the new index is the last one.
        /// </summary>
        int IList.Add(object value) { try { Add((T)value); } catch (InvalidCastException) { throw new ArgumentException("Wrong argument type value!"); } return Count - 1; }
        private void Insert(int index, T item) { if (item == null) throw new ArgumentNullException(); if (IsReadOnly) throw new NotSupportedException("Collection is read only!"); if (index < 0 || index > items.Count) throw new ArgumentOutOfRangeException(); InsertItem(index, item); }
        void IList<T>.Insert(int index, T item) => Insert(index, item);
        void IList.Insert(int index, object value) { if (value == null) throw new ArgumentNullException(); if (IsReadOnly) throw new NotSupportedException("Collection is read only!"); try { Insert(index, (T)value); } catch (InvalidCastException) { throw new ArgumentException("Wrong argument type value!"); } }
        public void RemoveAt(int index) { if (IsReadOnly) throw new NotSupportedException("Collection is read only!"); if (index < 0 || index >= items.Count) throw new ArgumentOutOfRangeException(); RemoveItem(index); }
        public bool Remove(T item) { if (item == null) throw new ArgumentNullException(); if (IsReadOnly) throw new NotSupportedException("Collection is read only!"); int index = IndexOf(item); if (index < 0) return false; RemoveItem(index); return true; }
        bool ICollection<T>.Remove(T item) => Remove(item);
        /// <summary>
        /// Values of other types are ignored. Null is passed on and makes Remove throw
        /// ArgumentNullException.
        /// </summary>
        void IList.Remove(object value) { if (IsCompatibleObject(value)) Remove((T)value); }
        public void Clear() { if (IsReadOnly) throw new NotSupportedException("Collection is read only!"); ClearItems(); }
        /// <summary>
        /// With the class constraint, == compares references, so an equal but separate object is
        /// not found.
        /// </summary>
        public int IndexOf(T item) { if (item == null) throw new ArgumentNullException(); for (int i = 0; i < items.Count; i++) if (item == items[i].Data) return i; return -1; }
        int IList.IndexOf(object value) => IsCompatibleObject(value) ? IndexOf((T)value) : -1;
        public bool Contains(T item) => item != null ? IndexOf(item) >= 0 : throw new ArgumentNullException();
        bool IList.Contains(object value) => IsCompatibleObject(value) && Contains((T)value);
        public void CopyTo(T[] array, int arrayIndex) { if (array == null) throw new ArgumentNullException(); Items.CopyTo(array, arrayIndex); }
        void ICollection.CopyTo(Array array, int index) {
            if (array == null) throw new ArgumentNullException();
            if (array.Rank != 1) throw new Exception("Multi dimensional array not supported!");
            if (array.GetLowerBound(0) != 0) throw new Exception("Non zero lower bound array not supported!");
            if (index < 0) throw new ArgumentOutOfRangeException();
            if (array.Length - index < Count) throw new Exception("Destination array is too small!");
            Items.ToArray().CopyTo(array, index);
        }
        /// <summary>
        /// Lazy over the live list: adding or removing during enumeration makes the enumerator
        /// throw InvalidOperationException.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => items.Select(x => x.Data).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.Select(x => x.Data).GetEnumerator();
    }
    
    /// <summary>
    /// Jednostki rejestru w kolekcji.
    /// </summary>
    /// <typeparam name="T">Ogólny typ danych</typeparam>
    internal class RegistryItem<T> where T : class, new()
    {
        /// <summary>
        /// Właściciel rekordu w kolekcji rejestru.
        /// </summary>
        public RegistryCollection<T> Parent { get; private set; }
        /// <summary>
        /// Unikalny identyfikator rekordu.
        /// </summary>
        public Guid Id { get; private set; }
        /// <summary>
        /// Identyfikator wersji rekordu, jest unikalny i służy do sprawdzenia czy dane uległy zmianie w rejestrze.
        /// </summary>
        public Guid Version { get; private set; }
        /// <summary>
        /// Dane przechowywane w rejestrze.
        /// </summary>
        public T Data { get; set; }
        /// <summary>
        /// Sprawdza czy rekord przechowywany w kolekcji rejestru jest nowy i nie był jeszcze zapisywany w rejestrze. Jeżeli nie jest przypisany do rejestru to też zwraca false.
        /// </summary>
        public bool IsNew => Parent != null && !(Parent?.Container.GetSubKeyNames().Any(k => k == IdToString(Id)) ?? false);
        /// <summary>
        /// Gdy True - to przy zmianie dowolnej właściwości w danych, zmiany są zapisywane do rejestru.
        /// </summary>
        public bool SaveOnPropertyChanged { get; set; }
        /// <summary>
        /// Flaga informuje czy dane wskazywane przez <see cref="Data"/> utworzone w klasie są odpowiedzialne za właściwą utylizację gdy wychodzi rekord poza pamięć. Jeżeli podawany jest obiekt wewnętrzny to nie czyścimy pamięci, bo już ktoś inny się tym zajmuje.
        /// </summary>
        private bool dataOwner;
        /// <summary>
        /// Ustawiana na True na czas ładowania danych z rejestru, aby zmiany właściwości nie powodowały zapisu.
        /// </summary>
        private bool isLoading;
        
        /// <summary>
        /// Konstruktor obiektu, tworzy nowe dane dla rekordu. 
        /// </summary>
        /// <param name="parent">Kolekcja będąca właścicielem rekordu</param>
        /// <param name="saveOnPropertyChanged">Wartość <see cref="SaveOnPropertyChanged"/> True - oznacza zapisywanie danych od razu gdy zostaną zmienione właściwości klasy z danymi</param>
        public RegistryItem(RegistryCollection<T> parent, bool saveOnPropertyChanged = false)
        {
            Parent = parent ?? throw new ArgumentNullException();
            SaveOnPropertyChanged = saveOnPropertyChanged;
            // A new record gets a random Id, so its subkey exists only after the first Save.
            Id = Guid.NewGuid();
            // The first Save finds no stored stamp and is allowed.
            Version = Guid.NewGuid();
            Data = new T();
            dataOwner = true;
            // Subscribes even when SaveOnPropertyChanged is false, because the flag can be
            // switched on later.
            if (Data is INotifyPropertyChanged d) d.PropertyChanged += DataPropertyChanged;
            else if (SaveOnPropertyChanged) throw new Exception("Interfejs INotifyPropertyChanged nie jest zaimplementowany, a ustawiono SaveOnPropertyChanged!");
        }

        /// <summary>
        /// Konstruktor obiektu, ładuje dane dla rekordu z rejestru.
        /// </summary>
        /// <param name="parent">Kolekcja będąca właścicielem rekordu</param>
        /// <param name="id">Unikalny identyfikator rekordu</param>
        /// <param name="saveOnPropertyChanged">Wartość <see cref="SaveOnPropertyChanged"/> True - oznacza zapisywanie danych od razu gdy zostaną zmienione właściwości klasy z danymi</param>
        public RegistryItem(RegistryCollection<T> parent, Guid id, bool saveOnPropertyChanged = false)
        {
            Parent = parent ?? throw new ArgumentNullException();
            SaveOnPropertyChanged = saveOnPropertyChanged;
            Id = id;
            // Stays empty until Load reads the stored stamp.
            Version = Guid.Empty;
            Data = new T();
            dataOwner = true;
            if (Data is INotifyPropertyChanged d) d.PropertyChanged += DataPropertyChanged;
            else if (SaveOnPropertyChanged) throw new Exception("Interfejs INotifyPropertyChanged nie jest zaimplementowany, a ustawiono SaveOnPropertyChanged!");
            // Loads only when the subkey exists, after the handler is attached; isLoading keeps
            // those events from saving.
            if (!IsNew) Load();
        }

        /// <summary>
        /// Konstruktor obiektu, tworzy tymczasowe dane dla rekordu z wykorzystaniem istniejącego egzemplarza obiektu. Ususnięcie rekordu nie powoduje usunięcie danych, ponieważ dane nie są zarządzane przez obiekt klasy <see cref="RegistryItem{T}"/> a przez <paramref name="data"/> z wewnątrz.
        /// </summary>
        /// <param name="parent">Właściciel rekordu w kolekcji rejestru</param>
        /// <param name="data">Istniejący egzemplarz obiektu</param>
        /// <param name="saveOnPropertyChanged">Wartość <see cref="SaveOnPropertyChanged"/> True - oznacza zapisywanie danych od razu gdy zostaną zmienione właściwości klasy z danymi</param>
        public RegistryItem(RegistryCollection<T> parent, T data, bool saveOnPropertyChanged = false)
        {
            Parent = parent ?? throw new ArgumentNullException();
            SaveOnPropertyChanged = saveOnPropertyChanged;
            Id = Guid.NewGuid();
            Version = Guid.NewGuid();
            Data = data ?? throw new ArgumentNullException();
            // The caller keeps ownership; the finalizer never disposes this data.
            dataOwner = false;
            if (Data is INotifyPropertyChanged d) d.PropertyChanged += DataPropertyChanged;
            else if (SaveOnPropertyChanged) throw new Exception("Interfejs INotifyPropertyChanged nie jest zaimplementowany, a ustawiono SaveOnPropertyChanged!");
        }

        /// <summary>
        /// Destruktor, zwalnia dane gdy rekord jest ich właścicielem.
        /// </summary>
        ~RegistryItem()
        {
            // Runs on the finalizer thread and disposes only data this record created.
            if (dataOwner && Data is IDisposable d) d.Dispose();
        }

        /// <summary>
        /// "B" gives the braced 38-character form, and StringToId accepts only that form.
        /// </summary>
        public static string IdToString(Guid id) => id.ToString("B");
        public static Guid StringToId(string value) => Guid.ParseExact(value, "B");

        /// <summary>
        /// Saves only the changed property, which also replaces the version stamp.
        /// </summary>
        private void DataPropertyChanged(object sender, PropertyChangedEventArgs e) { if(SaveOnPropertyChanged && !isLoading) Save(e.PropertyName); }

        /// <summary>
        /// Podmienia dane rekordu na obiekt należący do wywołującego.
        /// </summary>
        internal void ReplaceData(T data)
        {
            if (data == null) throw new ArgumentNullException();
            if (Data is INotifyPropertyChanged o) o.PropertyChanged -= DataPropertyChanged;
            Data = data;
            dataOwner = false;
            if (Data is INotifyPropertyChanged d) d.PropertyChanged += DataPropertyChanged;
        }
        
        /// <summary>
        /// Ładuje dane z rejestru.
        /// </summary>
        public void Load()
        {
            try {
                // Set before any SetValue so that PropertyChanged raised by loading does not write
                // back.
                isLoading = true; 
                using (var key = Parent?.Container.OpenSubKey(IdToString(Id))) {
                    // The version stamp is the subkey's default value; a missing one reads as
                    // Guid.Empty.
                    Version = StringToId((string)key.GetValue("", IdToString(Guid.Empty)));
                    foreach (PropertyInfo p in Data.GetType().GetProperties()) {
                        BrowsableAttribute c = p.GetCustomAttribute<BrowsableAttribute>();
                        // Only read-write properties not marked [Browsable(false)] are stored, the
                        // same filter as in Save. A missing value falls back to the property's
                        // current value, which ConvertFromRegistry returns unchanged, e.g. an int
                        // property holding 5 stays 5.
                        if (p.CanRead && p.CanWrite && (c == null || c.Browsable))
                            p.SetValue(Data, RegistryCore.ConvertFromRegistry(key.GetValue(p.Name, p.GetValue(Data)), p.PropertyType));
                    }
                }
            } finally { isLoading = false; }
        }
        
        /// <summary>
        /// Zapisuje dane z klasy do rejestru.
        /// </summary>
        /// <param name="propertyName">Nazwa właściwości w klasie danych - tylko ona będzie zapisana  gdy pole ma wartość - domyślnie [pusty]</param>
        /// <exception cref="Exception"></exception>
        public void Save(string propertyName = "")
        {
            // CreateSubKey opens or creates the subkey, so the first Save makes it.
            using (var key = Parent?.Container.CreateSubKey(IdToString(Id))) {
                var sv = StringToId((string)key.GetValue("", IdToString(Guid.Empty)));
                // Optimistic check: if another instance saved after this record loaded, the stored
                // stamp differs and nothing is written. An empty stored stamp (new subkey, or one
                // without a stamp) is accepted.
                if (Version != sv && sv != Guid.Empty) throw new Exception("W międzyczasie dane w rejestrze zostały zmienione i nie można ich zapisać!");
                foreach (PropertyInfo p in Data.GetType().GetProperties()) {
                    // An empty name writes every stored property. A name matching no property
                    // writes nothing but still renews the stamp.
                    if (propertyName.Length == 0 || p.Name == propertyName) {
                        var x = p.GetCustomAttribute<BrowsableAttribute>();
                        if (p.CanRead && p.CanWrite && (x == null || x.Browsable)) {
                            var v = RegistryCore.ConvertToRegistry(p.GetValue(Data));
                            key.SetValue(p.Name, v, RegistryCore.DetermineRegistryValueType(v));
                        }
                    }
                }
                // The stamp is renewed after every write, after the values, so any other instance
                // still holding the old stamp fails on its next Save.
                Version = Guid.NewGuid();
                key.SetValue("", IdToString(Version));
            }
        }
        
        /// <summary>
        /// Usuwa rekord z rejestru.
        /// </summary>
        /// <param name="record">Rekord do usunięcia</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static void Remove(RegistryItem<T> record) { if (record == null) throw new ArgumentNullException(); if (!record.IsNew) record.Parent?.Container.DeleteSubKey(IdToString(record.Id)); }
    }
}
