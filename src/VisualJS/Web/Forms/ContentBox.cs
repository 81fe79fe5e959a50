/*
 * Holds a list of strings for a control and calls the control's UpdateContentList after every
 * change, so the control can refresh what it shows. ContentBox owns the control reference, and its
 * Contents property creates the ContentBoxList on first use. Every list change goes through the
 * owning ContentBox's NotifyContentChanged, unless the list is in an update batch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VisualJS.Service;
using System.ComponentModel;

namespace VisualJS.Web.Forms
{
    /// <summary>
    /// Content Box Property
    /// </summary>
    public sealed class ContentBox
    {
        /// <summary>
        /// Set only by the constructor and used on every notification, so it must be non-null
        /// before the list is first changed.
        /// </summary>
        IContentList Control;
        internal ContentBoxList Items;
        internal bool NeedsRefresh;

        /// <summary>
        /// Content Box Property
        /// </summary>
        /// <param name="control">Content Control</param>
        public ContentBox(IContentList control)
        {
            this.Control = control;
        }

        /// <summary>
        /// The single path from list changes to the control; each call triggers one full
        /// UpdateContentList.
        /// </summary>
        internal void NotifyContentChanged()
        {
            Control.UpdateContentList();
        }

        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public ContentBoxList Contents
        { 
            // Created lazily on first read and then reused, so every caller sees the same list.
            get
            { if (Items == null)
                    Items = new ContentBoxList(this);
                return Items;
            }
        }

        /// <summary>
        /// ContentBox Collection
        /// </summary>
        public sealed class ContentBoxList : System.Collections.Generic.ICollection<string>, IList<string>
        {
            /// <summary>
            /// The only storage; every member of the list reads or writes this List directly.
            /// </summary>
            internal List<string> Entries;
            internal ContentBox Owner;
            internal bool IsUpdating;

            /// <summary>
            /// ContentBox Collection
            /// </summary>
            /// <param name="owner">Content Box</param>
            internal ContentBoxList(ContentBox owner)
            {
                this.Owner = owner;
                this.Entries = new List<string>();
            }


            #region Members

            System.Collections.Generic.IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
            {
                // The List's struct enumerator is boxed through the cast; enumerating while the
                // list changes follows List<T> rules and throws.
                return (System.Collections.Generic.IEnumerator<string>)this.Entries.GetEnumerator();
            }

            public IEnumerator GetEnumerator()
            {
                return ((IEnumerable)this.Entries).GetEnumerator();
            }

            public void CopyTo(string[] array, int index)
            {
                // A null array or negative index copies nothing instead of throwing, and copying
                // stops quietly at the end of the array rather than failing when it is too short.
                if (array == null || index < 0)
                    return;
                for (int i = 0; i < this.Entries.Count && index + i < array.Length; i++)
                    array[index + i] = this.Entries[i];
            }

            public int Count
            {
                get { return this.Entries.Count; }
            }

            public object SyncRoot
            {
                get { return new object(); }
            }

            public bool IsSynchronized
            {
                get { return false; }
            }

            /// <summary>
            /// Between BeginUpdate and EndUpdate, Add, Insert, Remove, RemoveAt, Clear and the setter
            /// skip notifying; EndUpdate sends one notification. Calls do not nest: the first EndUpdate
            /// ends batching.
            /// </summary>
            public void BeginUpdate()
            {
                this.IsUpdating = true;
            }

            public void EndUpdate()
            {
                // Notifies even when no change was made or BeginUpdate was never called.
                IsUpdating = false;
                Owner.NotifyContentChanged();
            }

            public void Add(string value)
            {
                this.Entries.Add(value);
                if (!IsUpdating)
                    Owner.NotifyContentChanged();
            }

            public bool Contains(string value)
            {
                return this.Entries.Contains(value);
            }

            public void Clear()
            {
                this.Entries.Clear();
                if (!IsUpdating)
                    Owner.NotifyContentChanged();
            }

            public int IndexOf(string value)
            {
                return this.Entries.IndexOf(value);
            }

            public void Insert(int index, string value)
            {
                this.Entries.Insert(index, value);
                if (!IsUpdating)
                    Owner.NotifyContentChanged();
            }

            public bool Remove(string value)
            {
                // Notifies whether or not the value was found; the return value tells the caller
                // which happened.
                bool removed = this.Entries.Remove(value);
                if (!IsUpdating)
                    Owner.NotifyContentChanged();
                return removed;
            }

            public void RemoveAt(int index)
            {
                // An out-of-range index throws from List before any notification is sent.
                this.Entries.RemoveAt(index);
                if (!IsUpdating)
                    Owner.NotifyContentChanged();
            }

            public string this[int index]
            {
                get
                {
                    return this.Entries[index];
                }
                set
                {
                    // Notifies even when the new value equals the old one.
                    this.Entries[index] = value;
                    if (!IsUpdating)
                        Owner.NotifyContentChanged();
                }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            public bool IsFixedSize
            {
                get { return false; }
            }

            #endregion
            
        }
    }
}
