/*
 * Stores stacks keyed by their Id, so each Id maps to at most one stack, and enumeration yields
 * id–stack pairs. TcfClient creates it with the stack count as capacity and adds each stack it
 * reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bratalix.Tcf.Models.Components.VendorList
{
    public class StackCollection : IEnumerable<KeyValuePair<int, Stack>>
    {
        protected Dictionary<int, Stack> stacks;

        public int Count
        {
            get { return stacks.Count; }
        }

        public StackCollection()
        {
            stacks = new Dictionary<int, Stack>();
        }

        public StackCollection(int capacity)
        {
            stacks = new Dictionary<int, Stack>(capacity);
        }

        public void Add(Stack stack)
        {
            if (stack == null)
            {
                throw new ArgumentNullException("stack");
            }

            // The indexer is used instead of Dictionary.Add, so a second stack with an existing Id
            // replaces the first instead of throwing, and Count counts distinct Ids.
            stacks[stack.Id] = stack;
        }

        public bool Remove(int stackId)
        {
            return stacks.Remove(stackId);
        }

        /// <summary>
        /// Removal goes by Id, so a different instance carrying the same Id removes the stored one.
        /// </summary>
        public bool Remove(Stack stack)
        {
            if (stack == null)
            {
                throw new ArgumentNullException("stack");
            }

            return Remove(stack.Id);
        }

        public bool Contains(int stackId)
        {
            return stacks.ContainsKey(stackId);
        }

        public bool TryGet(int stackId, out Stack stack)
        {
            return stacks.TryGetValue(stackId, out stack);
        }

        /// <summary>
        /// Pairs come in the dictionary's order, which is not promised to be the order of Add
        /// calls.
        /// </summary>
        public IEnumerator<KeyValuePair<int, Stack>> GetEnumerator()
        {
            return stacks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
