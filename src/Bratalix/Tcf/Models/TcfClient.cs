/*
 * Builds a VendorList either from vendor list JSON or from a TcfScriptable, then wraps it in a
 * TcStringParser reachable through the lazily created shared instance I. The JSON path parses the
 * text into a top-level dictionary whose nested values remain Newtonsoft tokens. Each reader turns
 * its token back into text and parses it again. Purposes and features are read first because
 * stacks and vendors keep only the ids that resolve against those collections, passed in through
 * the lookup structs. Each Initialize call replaces the list and the parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bratalix.Tcf.Models.Components.VendorList;
using NorroVel.Tcf.Models;
using NorroVel.Tools.Extensions;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models
{
    public class TcfClient
    {
        private static TcfClient _instance;
        public VendorList _vendorList;
        private TcStringParser _tcStringParser;

        /// <summary>
        /// Top-level pairs of the last JSON given to Initialize; nested objects and arrays stay as
        /// tokens until a reader reparses them.
        /// </summary>
        private Dictionary<string, object> _data = new Dictionary<string, object>();

        /// <summary>
        /// The first access creates the instance and later ones return it; it has no list or parser
        /// until Initialize runs.
        /// </summary>
        public static TcfClient I
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TcfClient();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Null until an Initialize overload has run.
        /// </summary>
        public TcStringParser GetParser
        {
            get { return _tcStringParser; }
        }

        /// <summary>
        /// The JSON must be an object at the top level; an array or malformed text makes this first
        /// deserialization throw.
        /// </summary>
        public void Initialize(string vendorsJson)
        {
            _data = JsonConvert.DeserializeObject<Dictionary<string, object>>(vendorsJson);
            _vendorList = new VendorList();
            // Absent numeric keys read as 0 rather than throwing.
            _vendorList.GvlSpecificationVersion = ReadJsonNumber(_data, "gvlSpecificationVersion");
            _vendorList.GvlSpecificationVersion = ReadJsonNumber(_data, "gvlSpecificationVersion");
            _vendorList.VendorListVersion = ReadJsonNumber(_data, "vendorListVersion");
            _vendorList.TcfPolicyVersion = ReadJsonNumber(_data, "tcfPolicyVersion");
            // A missing lastUpdated becomes an empty string, which DateTime.Parse rejects with a
            // FormatException, so this key is required; parsing uses the current culture.
            _vendorList.LastUpdated = DateTime.Parse(ReadJsonString(_data, "lastUpdated"));
            _vendorList.Purposes = ReadPurposes(_data, "purposes");
            _vendorList.SpecialPurposes = ReadPurposes(_data, "specialPurposes");
            _vendorList.Features = ReadFeature(_data, "features");
            _vendorList.SpecialFeatures = ReadFeature(_data, "specialFeatures");
            // The lookups capture the collections read above, so this order of steps must be kept.
            _vendorList.Stacks = ReadStacks(_data, "stacks", new StackLookup
            {
                Purposes = _vendorList.Purposes,
                SpecialFeatures = _vendorList.SpecialFeatures
            });
            _vendorList.Vendors = ReadVendors(_data, "vendors", new VendorLookup
            {
                Purposes = _vendorList.Purposes,
                SpecialPurposes = _vendorList.SpecialPurposes,
                Features = _vendorList.Features,
                SpecialFeatures = _vendorList.SpecialFeatures
            });

            // The parser is made only once the list is complete.
            _tcStringParser = new TcStringParser(_vendorList);
        }

        /// <summary>
        /// Sets only the version fields, the update time and the purposes; special purposes,
        /// features, stacks and vendors are not set by this overload.
        /// </summary>
        public void Initialize(TcfScriptable tcfScriptable)
        {
            _vendorList = new VendorList();
            _vendorList.GvlSpecificationVersion = tcfScriptable.GvlSpecificationVersion;
            _vendorList.VendorListVersion = tcfScriptable.VendorListVersion;
            _vendorList.TcfPolicyVersion = tcfScriptable.TcfPolicyVersion;
            _vendorList.LastUpdated = tcfScriptable.LastUpdated.UnixTimeStampToDateTime();
            _vendorList.Purposes = new PurposeCollection(tcfScriptable.Purposes);

            _tcStringParser = new TcStringParser(_vendorList);
        }

        /// <summary>
        /// A missing key leaves value null, and Convert.ToInt32(null) returns 0; JSON integers
        /// arrive as long, so 2L becomes 2, while values outside the int range throw
        /// OverflowException.
        /// </summary>
        private int ReadJsonNumber(Dictionary<string, object> collection, string key)
        {
            collection.TryGetValue(key, out object value);
            return Convert.ToInt32(value);
        }

        private string ReadJsonString(Dictionary<string, object> collection, string key)
        {
            collection.TryGetValue(key, out object value);
            return Convert.ToString(value);
        }

        /// <summary>
        /// The token's text is parsed again as ints, so [1, 3] becomes {1, 3}; a missing key yields
        /// an empty array, which later gives an empty collection rather than null.
        /// </summary>
        private int[] ReadJsonIntArray(Dictionary<string, object> collection, string key)
        {
            collection.TryGetValue(key, out object value);

            if (value != null)
                return JsonConvert.DeserializeObject<int[]>(Convert.ToString(value));

            return Array.Empty<int>();
        }

        /// <summary>
        /// Returns null when the key is absent. The outer keys are ignored; each Purpose takes its
        /// Id from the entry's own id field.
        /// </summary>
        private PurposeCollection ReadPurposes(Dictionary<string, object> collection, string key)
        {
            PurposeCollection result = null;
            collection.TryGetValue(key, out object purposesInfo);

            if (purposesInfo != null)
            {
                // The nested object is written back as JSON text, stripped of newlines and parsed
                // again as a dictionary of entries.
                Dictionary<string, object> purposeDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(purposesInfo).Replace("\n", ""));
                result = new PurposeCollection(purposeDictionary.Count);
                foreach (KeyValuePair<string, object> item in purposeDictionary)
                {
                    // Only id and name are mapped, so Consentable and RightToObject keep their
                    // default of true.
                    Purpose purpose = JsonConvert.DeserializeObject<Purpose>(Convert.ToString(item.Value).Replace("\n", ""));
                    result.Add(purpose);
                }
            }

            return result;
        }

        /// <summary>
        /// Same shape as ReadPurposes: returns null when the key is absent, otherwise one Feature
        /// per entry with its four JSON fields.
        /// </summary>
        private FeatureCollection ReadFeature(Dictionary<string, object> collection, string key)
        {
            FeatureCollection result = null;
            collection.TryGetValue(key, out object featureInfo);

            if (featureInfo != null)
            {
                Dictionary<string, object> featureDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(featureInfo).Replace("\n", ""));
                result = new FeatureCollection(featureDictionary.Count);
                foreach (KeyValuePair<string, object> item in featureDictionary)
                {
                    Feature feature = JsonConvert.DeserializeObject<Feature>(Convert.ToString(item.Value).Replace("\n", ""));
                    result.Add(feature);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the key is absent. The stackLookup collections must be non-null,
        /// because every stack resolves its id arrays through them.
        /// </summary>
        private StackCollection ReadStacks(Dictionary<string, object> collection, string key, StackLookup stackLookup)
        {
            StackCollection result = null;
            collection.TryGetValue(key, out object stacksInfo);

            if (stacksInfo != null)
            {
                Dictionary<string, object> stackDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(stacksInfo).Replace("\n", ""));
                result = new StackCollection(stackDictionary.Count);
                foreach (KeyValuePair<string, object> item in stackDictionary)
                {
                    Dictionary<string, object> stackValueDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(item.Value).Replace("\n", ""));
                    Stack stack = new Stack();
                    // A missing id reads as 0; if two stacks share an id, only the later one
                    // remains, since StackCollection.Add overwrites by Id.
                    stack.Id = ReadJsonNumber(stackValueDictionary, "id");
                    stack.Name = ReadJsonString(stackValueDictionary, "name");
                    stack.Description = ReadJsonString(stackValueDictionary, "description");

                    int[] stackPurposes = ReadJsonIntArray(stackValueDictionary, "purposes");
                    stack.Purposes = ReadPurposeCollection(stackPurposes, stackLookup.Purposes);

                    int[] stackSpecialFeatures = ReadJsonIntArray(stackValueDictionary, "specialFeatures");
                    stack.SpecialFeatures = ReadFeatureCollection(stackSpecialFeatures, stackLookup.SpecialFeatures);

                    result.Add(stack);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the key is absent. Each vendor's four id lists resolve against
        /// vendorLookup, and ids missing there are dropped.
        /// </summary>
        private VendorCollection ReadVendors(Dictionary<string, object> collection, string key, VendorLookup vendorLookup)
        {
            VendorCollection result = null;
            collection.TryGetValue(key, out object vendorsInfo);

            if (vendorsInfo != null)
            {
                Dictionary<string, object> vendorDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(vendorsInfo).Replace("\n", ""));
                result = new VendorCollection(vendorDictionary.Count);

                foreach (KeyValuePair<string, object> item in vendorDictionary)
                {
                    Dictionary<string, object> vendorValueDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(Convert.ToString(item.Value).Replace("\n", ""));
                    var vendor = new Vendor();
                    vendor.Id = ReadJsonNumber(vendorValueDictionary, "id");
                    vendor.Name = ReadJsonString(vendorValueDictionary, "name");

                    int[] vendorPurposes = ReadJsonIntArray(vendorValueDictionary, "purposes");
                    vendor.Purposes = ReadPurposeCollection(vendorPurposes, vendorLookup.Purposes);

                    int[] vendorSpecialPurposes = ReadJsonIntArray(vendorValueDictionary, "specialPurposes");
                    vendor.SpecialPurposes = ReadPurposeCollection(vendorSpecialPurposes, vendorLookup.SpecialPurposes);

                    int[] vendorFeatures = ReadJsonIntArray(vendorValueDictionary, "features");
                    vendor.Features = ReadFeatureCollection(vendorFeatures, vendorLookup.Features);

                    int[] vendorSpecialFeatures = ReadJsonIntArray(vendorValueDictionary, "specialFeatures");
                    vendor.SpecialFeatures = ReadFeatureCollection(vendorSpecialFeatures, vendorLookup.SpecialFeatures);

                    // DeletedDate is set only when the key exists.
                    if (vendorValueDictionary.TryGetValue("deletedDate", out object deletedDate))
                    {
                        vendor.DeletedDate = DateTime.Parse(Convert.ToString(deletedDate));
                    }

                    vendor.Overflow = new Vendor.OverflowOptions
                    {
                        HttpGetLimit = ReadJsonNumber(vendorValueDictionary, "httpGetLimit")
                    };

                    result.Add(vendor);
                }
            }

            return result;
        }

        /// <summary>
        /// Ids missing from lookup are silently skipped: ids [1, 3] against a lookup holding 1 and
        /// 2 yield only feature 1. Capacity is the id count, an upper bound.
        /// </summary>
        private FeatureCollection ReadFeatureCollection(int[] featureIds, FeatureCollection lookup)
        {
            var collection = new FeatureCollection(featureIds.Length);
            foreach (int featureId in featureIds)
            {
                if (lookup.TryGet(featureId, out Feature purpose))
                {
                    collection.Add(purpose);
                }
            }

            return collection;
        }

        /// <summary>
        /// Works the same way as ReadFeatureCollection, but over purposes.
        /// </summary>
        private PurposeCollection ReadPurposeCollection(int[] purposeIds, PurposeCollection lookup)
        {
            var collection = new PurposeCollection(purposeIds.Length);
            foreach (int purposeId in purposeIds)
            {
                if (lookup.TryGet(purposeId, out Purpose purpose))
                {
                    collection.Add(purpose);
                }
            }

            return collection;
        }

        /// <summary>
        /// Missing keys give 0 and an empty name; the flags stay true.
        /// </summary>
        private Purpose ReadPurpose(Dictionary<string, object> info)
        {
            var purpose = new Purpose();
            purpose.Id = ReadJsonNumber(info, "id");
            purpose.Name = ReadJsonString(info, "name");
            return purpose;
        }

        /// <summary>
        /// Bundles the collections that stack ids are resolved against.
        /// </summary>
        private struct StackLookup
        {
            public PurposeCollection Purposes { get; set; }

            public FeatureCollection SpecialFeatures { get; set; }
        }

        /// <summary>
        /// Carries the four collections that vendor id lists are resolved against; all four must be
        /// read before ReadVendors runs.
        /// </summary>
        private struct VendorLookup
        {
            public PurposeCollection Purposes { get; set; }

            public PurposeCollection SpecialPurposes { get; set; }

            public FeatureCollection Features { get; set; }

            public FeatureCollection SpecialFeatures { get; set; }
        }
    }
}
