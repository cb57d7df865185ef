/*
 * Presents a registry-backed RegistryCollection<T> as a data-binding list. Every insert, remove,
 * replace, clear or load goes through an override that calls the base and then raises ListChanged.
 * When T implements INotifyPropertyChanged, each item is hooked, so a property change saves just
 * that property on its RegistryItem and raises ItemChanged. A row made by AddNew stays pending in
 * addNewPos until EndNew commits it, CancelNew drops it, or another edit, save or sort commits it
 * first. Sorting reorders the underlying items and raises a single Reset.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Permissions;

namespace PELSANIA.RALSAVEL.RD.Collections
{
    [Serializable]
    [ComplexBindingProperties("DataSource", "DataMember")]
    [HostProtection(SecurityAction.LinkDemand, SharedState = true)]
    public class RegistrySource<T> : RegistryCollection<T>, IBindingList, ICancelAddNew, IRaiseItemChangedEvents where T : class, new()
    {
        /// <summary>
        /// Index of the row created by AddNew that is not yet committed, or -1 when there is none;
        /// EndNew and CancelNew act only when their argument equals it.
        /// </summary>
        private int addNewPos = -1;
        /// <summary>
        /// Caches the index of the item that last raised PropertyChanged, so repeated changes on
        /// one item skip the IndexOf scan; it is checked against the list before use.
        /// </summary>
        private int lastChangeIndex = -1;
        private bool raiseItemChangedEvents = false;
        /// <summary>
        /// Once the AllowNew setter has run, the getter returns the stored value; before that, a
        /// false allowNew from Initialize is overridden to true whenever an AddingNew handler is
        /// subscribed.
        /// </summary>
        private bool userSetAllowNew = false;
        private bool allowNew = true;
        public bool AllowNew
        {
            get { return userSetAllowNew || allowNew ? allowNew : AddingNewHandled; }
            set
            {
                // The old effective value is read before userSetAllowNew flips, so Reset fires
                // only when what binders see actually changes.
                var oldAllowNew = AllowNew;
                userSetAllowNew = true;
                allowNew = value;
                if (oldAllowNew != value)
                    FireListChanged(ListChangedType.Reset, -1);
            }
        }

        bool IBindingList.AllowNew => AllowNew;

        private bool allowEdit = true;
        bool IBindingList.AllowEdit => AllowEdit;

        public bool AllowEdit
        {
            get
            {
                return allowEdit;
            }
            set
            {
                if (allowEdit != value)
                {
                    allowEdit = value;
                    FireListChanged(ListChangedType.Reset, -1);
                }
            }
        }

        private bool allowRemove = true;
        bool IBindingList.AllowRemove => AllowRemove;
        public bool AllowRemove
        {
            get
            {
                return allowRemove;
            }
            set
            {
                if (allowRemove != value)
                {
                    allowRemove = value;
                    FireListChanged(ListChangedType.Reset, -1);
                }
            }
        }

        public bool SupportsChangeNotification => true;
        public bool SupportsSearching => true;
        public bool SupportsSorting => true;
        public bool IsSorted { get; private set; }
        public PropertyDescriptor SortProperty { get; private set; }
        public ListSortDirection SortDirection { get; private set; }
        bool IRaiseItemChangedEvents.RaisesItemChangedEvents => raiseItemChangedEvents;

        /// <summary>
        /// True when at least one AddingNew handler is subscribed; this is what lets AddNew work
        /// when the default-constructor check failed.
        /// </summary>
        private bool AddingNewHandled => onAddingNew != null && onAddingNew.GetInvocationList().Length != 0;

        /// <summary>
        /// These delegates and the descriptor cache are not serialized, so they are null after
        /// deserialization; onAddingNew is invoked with ?. and itemTypeProperties is rebuilt
        /// lazily.
        /// </summary>
        [NonSerialized]
        private AddingNewEventHandler onAddingNew;

        [NonSerialized]
        private ListChangedEventHandler onListChanged;

        [NonSerialized]
        private PropertyDescriptorCollection itemTypeProperties;

        [NonSerialized]
        private PropertyChangedEventHandler propertyChangedEventHandler;

        /// <summary>
        /// When false, FireListChanged and the property-change path raise nothing; call
        /// ResetBindings after turning it back on to resync binders.
        /// </summary>
        public bool RaiseListChangedEvents { get; set; } = true;

        /// <summary>
        /// A null container throws before the base constructor runs; Initialize then hooks whatever
        /// Items holds at that point.
        /// </summary>
        public RegistrySource(RegistryKey container) : base(container ?? throw new ArgumentNullException())
        {
            Initialize();
        }

        public event ListChangedEventHandler ListChanged
        {
            add
            {
                onListChanged += value;
            }

            remove
            {
                onListChanged -= value;
            }
        }

        public event AddingNewEventHandler AddingNew
        {
            add
            {
                // Adding or removing the first handler can flip AllowNew when it was not set
                // explicitly, so Reset tells bound controls to re-query it.
                var oldAllowNew = AllowNew;
                onAddingNew += value;
                if (oldAllowNew != AllowNew)
                    FireListChanged(ListChangedType.Reset, -1);
            }

            remove
            {
                var oldAllowNew = AllowNew;
                onAddingNew -= value;
                if (oldAllowNew != AllowNew)
                    FireListChanged(ListChangedType.Reset, -1);
            }
        }

        private void Initialize()
        {
            allowNew = ItemTypeHasDefaultConstructor();

            // Whether item events are forwarded is decided once from T, not per item.
            if (typeof(INotifyPropertyChanged).IsAssignableFrom(typeof(T)))
            {
                raiseItemChangedEvents = true;
                foreach (T item in Items)
                    HookPropertyChanged(item);
            }
        }

        protected virtual void OnAddingNew(AddingNewEventArgs e)
        {
            onAddingNew?.Invoke(this, e);
        }

        private object FireAddingNew()
        {
            var e = new AddingNewEventArgs(null);
            OnAddingNew(e);
            // NewObject stays null unless a handler assigned it, which makes AddNew fall back to
            // the default constructor.
            return e.NewObject;
        }

        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            onListChanged?.Invoke(this, e);
        }

        public void ResetBindings()
        {
            FireListChanged(ListChangedType.Reset, -1);
        }

        public void ResetItem(int index)
        {
            FireListChanged(ListChangedType.ItemChanged, index);
        }

        private void FireListChanged(ListChangedType type, int index)
        {
            if (RaiseListChangedEvents)
                OnListChanged(new ListChangedEventArgs(type, index));
        }

        private void HookPropertyChanged(T item)
        {
            if (item is INotifyPropertyChanged o)
            {
                if (propertyChangedEventHandler == null)
                    propertyChangedEventHandler = new PropertyChangedEventHandler(ItemPropertyChanged);
                o.PropertyChanged += propertyChangedEventHandler;
            }
        }

        private void UnhookPropertyChanged(T item)
        {
            if (item is INotifyPropertyChanged o && propertyChangedEventHandler != null)
                o.PropertyChanged -= propertyChangedEventHandler;
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (raiseItemChangedEvents)
            {
                // Without a sender or a property name the single changed column cannot be
                // identified, so the whole list is reset instead.
                if (sender == null || e == null || string.IsNullOrEmpty(e.PropertyName))
                {
                    ResetBindings();
                }
                else
                {
                    T item;
                    try
                    {
                        item = (T)sender;
                    }
                    catch (InvalidCastException)
                    {
                        ResetBindings();
                        return;
                    }
                    // Example: the item at index 3 raises twice; the first call finds 3 by IndexOf
                    // and caches it, the second sees this[3].Equals(item) and skips the scan.
                    int index = lastChangeIndex;
                    if (index < 0 || index >= Count || !this[index].Equals(item))
                    {
                        index = IndexOf(item);
                        lastChangeIndex = index;
                    }
                    // The item is no longer in the list, so its handler is removed to stop stale
                    // notifications.
                    if (index == -1)
                    {
                        UnhookPropertyChanged(item);
                        ResetBindings();
                        return;
                    }
                    // The change is written to the registry immediately, one property at a time,
                    // before binders are told; Find ignores case and may yield null.
                    items[index].Save(e.PropertyName);
                    if (itemTypeProperties == null)
                        itemTypeProperties = TypeDescriptor.GetProperties(typeof(T));
                    PropertyDescriptor pd = itemTypeProperties.Find(e.PropertyName, true);
                    ListChangedEventArgs args = new ListChangedEventArgs(ListChangedType.ItemChanged, index, pd);
                    if (RaiseListChangedEvents)
                        OnListChanged(args);
                }
            }
        }

        private protected void ResetItems(IEnumerable<RegistryItem<T>> newItems)
        {
            if (newItems == null)
                throw new ArgumentNullException();

            // base.ClearItems bypasses the override, so no EndNew, no unhooking and only the one
            // Reset below; ApplySort passes the same RegistryItems back, so existing hooks stay
            // valid.
            base.ClearItems();
            foreach (RegistryItem<T> newItem in newItems)
                items.Add(newItem);

            FireListChanged(ListChangedType.Reset, -1);
        }

        protected override void ClearItems()
        {
            // A pending new row is committed before everything is cleared.
            EndNew(addNewPos);
            if (raiseItemChangedEvents)
            {
                foreach (T item in Items)
                    UnhookPropertyChanged(item);
            }
            base.ClearItems();
            FireListChanged(ListChangedType.Reset, -1);
        }

        protected override void InsertItem(int index, T item)
        {
            // Committing any pending row first also means AddNew's Add commits the previous new
            // row before tracking the next one.
            EndNew(addNewPos);
            base.InsertItem(index, item);
            if (raiseItemChangedEvents)
                HookPropertyChanged(item);
            FireListChanged(ListChangedType.ItemAdded, index);
        }

        protected override void RemoveItem(int index)
        {
            // With AllowRemove false, only the pending new row may still be removed, which keeps
            // cancelling an AddNew possible.
            if (allowRemove == false)
            {
                if (addNewPos < 0 || addNewPos != index)
                    throw new NotSupportedException();
            }
            EndNew(addNewPos);
            if (raiseItemChangedEvents)
                UnhookPropertyChanged(this[index]);
            base.RemoveItem(index);
            FireListChanged(ListChangedType.ItemDeleted, index);
        }

        protected override void SetItem(int index, T item)
        {
            // The old item's handler is removed and the new one's added, so only items in the list
            // forward changes.
            if (raiseItemChangedEvents)
                UnhookPropertyChanged(this[index]);
            base.SetItem(index, item);
            if (raiseItemChangedEvents)
                HookPropertyChanged(item);
            FireListChanged(ListChangedType.ItemChanged, index);
        }

        public override void Load()
        {
            base.Load();
            // After a base reload the contents may differ entirely, so a single Reset replaces
            // per-item events.
            FireListChanged(ListChangedType.Reset, -1);
        }

        public override void Save()
        {
            // Save and Revert commit a pending new row first, so it is not left half-tracked.
            EndNew(addNewPos);
            base.Save();
        }

        public override void Save(int index)
        {
            EndNew(addNewPos);
            base.Save(index);
        }

        public override void Revert(int index)
        {
            EndNew(addNewPos);
            base.Revert(index);
        }

        public new T AddNew()
        {
            // Typed wrapper over the explicit IBindingList.AddNew, so both paths share the
            // pending-row tracking.
            return (T)((IBindingList)this).AddNew();
        }
        object IBindingList.AddNew()
        {
            // A handler-supplied object wins; otherwise T's public parameterless constructor is
            // used, and a handler object that is not a T makes the cast throw.
            object newItem = FireAddingNew();
            if (newItem == null)
                newItem = Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.CreateInstance | BindingFlags.Public, null, null, null);
            Add((T)newItem);
            // The position is looked up after Add rather than assumed to be the last index.
            addNewPos = newItem != null ? IndexOf((T)newItem) : -1;
            return newItem;
        }

        public virtual void CancelNew(int index)
        {
            // Any index other than the pending row is ignored, as binders call this for rows that
            // are not new.
            if (addNewPos >= 0 && addNewPos == index)
            {
                RemoveItem(addNewPos);
                addNewPos = -1;
            }
        }

        public void EndNew(int index)
        {
            if (addNewPos >= 0 && addNewPos == index)
            {
                // base.Save is called directly because the Save(int) override would call EndNew
                // again.
                base.Save(index);
                addNewPos = -1;
            }
        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            SortProperty = property ?? throw new ArgumentNullException();
            // A pending new row is committed first, since reordering would leave addNewPos stale.
            EndNew(addNewPos);
            SortDirection = direction;
            // Holds the ordered sequence; it is lazy over items, so ToList must materialise it
            // before ResetItems clears items.
            IEnumerable<RegistryItem<T>> comparer = null;
            if (direction == ListSortDirection.Ascending)
                comparer = items.OrderBy(item => property.GetValue(item.Data));
            else if (direction == ListSortDirection.Descending)
                comparer = items.OrderByDescending(item => property.GetValue(item.Data));
            ResetItems(comparer.ToList());
            IsSorted = true;
        }

        public int Find(PropertyDescriptor property, object key)
        {
            // Linear scan in current order using static object.Equals, so null values and a null
            // key compare without throwing; returns the first match or -1.
            if (property == null)
                throw new ArgumentNullException();

            for (int i = 0; i < items.Count; i++)
                if (Equals(property.GetValue(items[i].Data), key))
                    return i;

            return -1;
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotImplementedException();
        }

        public void RemoveSort()
        {
            // Only the sort state is cleared; items keep their sorted order and no ListChanged is
            // raised.
            SortProperty = null;
            SortDirection = ListSortDirection.Ascending;
            IsSorted = false;
        }
    }
}
