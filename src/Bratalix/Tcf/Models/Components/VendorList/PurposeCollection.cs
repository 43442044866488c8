using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    /// <summary>
    /// Keyed by Purpose.Id, so at most one purpose is kept per id.
    /// </summary>
    public class PurposeCollection : IEnumerable<KeyValuePair<int, Purpose>>
    {
        /// <summary>
        /// The dictionary gives no ordering guarantee, so enumeration order is not the order purposes
        /// were added.
        /// </summary>
        protected Dictionary<int, Purpose> purposes;

        public int Count
        {
            get { return purposes.Count; }
        }

        public PurposeCollection()
        {
            purposes = new Dictionary<int, Purpose>();
        }

        public PurposeCollection(int capacity)
        {
            purposes = new Dictionary<int, Purpose>(capacity);
        }

        /// <summary>
        /// Adds each purpose in turn, so a repeated Id keeps the last one.
        /// </summary>
        public PurposeCollection(IEnumerable<Purpose> items) : this()
        {
            foreach (Purpose purpose in items)
            {
                Add(purpose);
            }
        }

        /// <summary>
        /// Adding a second purpose with an existing Id replaces the first one without error.
        /// </summary>
        public void Add(Purpose purpose)
        {
            if (purpose == null)
            {
                throw new ArgumentNullException("purpose");
            }

            purposes[purpose.Id] = purpose;
        }

        /// <summary>
        /// Returns false when no purpose has this id.
        /// </summary>
        public bool Remove(int purposeId)
        {
            return purposes.Remove(purposeId);
        }

        /// <summary>
        /// Removes by Id only, so another purpose instance with the same Id is removed too.
        /// </summary>
        public bool Remove(Purpose purpose)
        {
            if (purpose == null)
            {
                throw new ArgumentNullException("purpose");
            }

            return Remove(purpose.Id);
        }

        public bool Contains(int purposeId)
        {
            return purposes.ContainsKey(purposeId);
        }

        /// <summary>
        /// When this returns false, purpose is null.
        /// </summary>
        public bool TryGet(int purposeId, out Purpose purpose)
        {
            return purposes.TryGetValue(purposeId, out purpose);
        }

        /// <summary>
        /// Enumerating directly over the dictionary means Add or Remove during a loop throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<int, Purpose>> GetEnumerator()
        {
            return purposes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
