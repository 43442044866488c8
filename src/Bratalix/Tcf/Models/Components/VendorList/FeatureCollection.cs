using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    /// <summary>
    /// Keyed by Feature.Id, so at most one feature is kept per id.
    /// </summary>
    public class FeatureCollection : IEnumerable<KeyValuePair<int, Feature>>
    {
        /// <summary>
        /// The dictionary gives no ordering guarantee, so enumeration order is not the order features
        /// were added.
        /// </summary>
        protected Dictionary<int, Feature> features;

        public int Count
        {
            get { return features.Count; }
        }

        public FeatureCollection()
        {
            features = new Dictionary<int, Feature>();
        }

        public FeatureCollection(int capacity)
        {
            features = new Dictionary<int, Feature>(capacity);
        }

        /// <summary>
        /// Adding a second feature with an existing Id replaces the first one without error.
        /// </summary>
        public void Add(Feature feature)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature");
            }

            features[feature.Id] = feature;
        }

        /// <summary>
        /// Returns false when no feature has this id.
        /// </summary>
        public bool Remove(int featureId)
        {
            return features.Remove(featureId);
        }

        /// <summary>
        /// Removes by Id only, so another feature instance with the same Id is removed too.
        /// </summary>
        public bool Remove(Feature feature)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature");
            }

            return Remove(feature.Id);
        }

        public bool Contains(int featureId)
        {
            return features.ContainsKey(featureId);
        }

        /// <summary>
        /// When this returns false, feature is null.
        /// </summary>
        public bool TryGet(int featureId, out Feature feature)
        {
            return features.TryGetValue(featureId, out feature);
        }

        /// <summary>
        /// Enumerating directly over the dictionary means Add or Remove during a loop throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<int, Feature>> GetEnumerator()
        {
            return features.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
