/*
 * Turns a deep-link URL into a type string and a key/value map, then hands both to one subscriber
 * delegate. Links reach the same parser in three ways: Unity's deepLinkActivated event, which the
 * lazily created singleton subscribes to when it is first accessed; the launch URL, through
 * CheckStartApplication; or a string passed to SimulateLink.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorroVel.Notifications
{
    public class DeepLinksManager
    {
        public delegate void OnReceiveDynamicLinkDelegate(string type, Dictionary<string, string> query);

        /// <summary>
        /// This is a plain delegate field, not an event, so assigning with = replaces any handler
        /// already set.
        /// </summary>
        public OnReceiveDynamicLinkDelegate OnReceiveDynamicLinkHandle;
        
        private static DeepLinksManager _instance;
        public static DeepLinksManager Instance
        {
            get
            {
                if (_instance == null)
	            {
		            _instance = new DeepLinksManager();
	            }
	            return _instance;
            }
        }
        
        private DeepLinksManager()
        {
            // Because this subscription is made here, links are only received after Instance has
            // been read at least once.
            Application.deepLinkActivated += OnReceiveDynamicLink;
        }

		public void CheckStartApplication()
		{
			string absoluteUrl = Application.absoluteURL;
			
			// An empty Application.absoluteURL means there is nothing to handle.
			if(!string.IsNullOrEmpty(absoluteUrl))
				OnReceiveDynamicLink(absoluteUrl);
		}
		
		void OnReceiveDynamicLink(string link)
		{
			if(string.IsNullOrEmpty(link) || link.Length <= 0)
				return;
			/*
				myappscheme://levels?query
			*/
			var splittedLink = link.Split('?');
			
			// A link without '?' is dropped even if it has a type, and any text after a second '?'
			// is ignored.
			if(splittedLink.Length < 2)
				return;

			
			string fullHead = NotificationsManager.Scheme + "://";
			string type = splittedLink[0].Replace(fullHead, "");
			
			/*
				query parameters: age=25&level=3
			*/

			var queryParameters = splittedLink[1].Split('&');

			// Dictionary.Add throws ArgumentException when a key repeats, as in "level=1&level=2",
			// and the handler is then never invoked.
			var parsedQuery = new Dictionary<string, string>();
			
			for (int i = 0; i < queryParameters.Length; i++)
			{
				var queryParameter = queryParameters[i].Split('=');
				
				// Pairs without '=' are skipped, and for "a=b=c" only "b" is kept as the value.
				if(queryParameter.Length < 2)
					continue;
				
				/*
					parameter: age=25
				*/
				parsedQuery.Add(queryParameter[0], queryParameter[1]);
			}

			// For the example link, the handler gets "levels" and {age: "25", level: "3"}. If no
			// handler is set, the parsed link is discarded.
			OnReceiveDynamicLinkHandle?.Invoke(type, parsedQuery);
		}

		public void SimulateLink(string link)
		{
			OnReceiveDynamicLink(link);
		}
    }
}
