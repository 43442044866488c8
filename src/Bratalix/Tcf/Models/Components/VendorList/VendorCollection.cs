using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    /// <summary>
    /// Keyed by Vendor.Id, so at most one vendor is kept per id.
    /// </summary>
    public class VendorCollection : IEnumerable<KeyValuePair<int, Vendor>>
    {
        /// <summary>
        /// The dictionary gives no ordering guarantee, so enumeration order is not the order vendors
        /// were added.
        /// </summary>
        protected Dictionary<int, Vendor> vendors;

        public int Count
        {
            get { return vendors.Count; }
        }

        public VendorCollection()
        {
            vendors = new Dictionary<int, Vendor>();
        }

        public VendorCollection(int capacity)
        {
            vendors = new Dictionary<int, Vendor>(capacity);
        }

        /// <summary>
        /// Adding a second vendor with an existing Id replaces the first one without error.
        /// </summary>
        public void Add(Vendor vendor)
        {
            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }

            vendors[vendor.Id] = vendor;
        }

        /// <summary>
        /// Returns false when no vendor has this id.
        /// </summary>
        public bool Remove(int vendorId)
        {
            return vendors.Remove(vendorId);
        }

        /// <summary>
        /// Removes by Id only, so another vendor instance with the same Id is removed too.
        /// </summary>
        public bool Remove(Vendor vendor)
        {
            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }

            return Remove(vendor.Id);
        }

        public bool Contains(int vendorId)
        {
            return vendors.ContainsKey(vendorId);
        }

        /// <summary>
        /// When this returns false, vendor is null.
        /// </summary>
        public bool TryGet(int vendorId, out Vendor vendor)
        {
            return vendors.TryGetValue(vendorId, out vendor);
        }

        /// <summary>
        /// Enumerating directly over the dictionary means Add or Remove during a loop throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<int, Vendor>> GetEnumerator()
        {
            return vendors.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
