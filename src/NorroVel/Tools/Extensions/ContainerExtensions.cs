using System;
using System.Collections.Generic;

namespace NorroVel.Tools.Extensions
{
    public static class ContainerExtensions
    {
        /// <summary>
        /// Same as Any, but with an index loop and no enumerator.
        /// </summary>
        public static bool AnyFor<T>(this List<T> list, Func<T, bool> predicate)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the topmost occurrence of element; the others keep their order. A stack without
        /// it is left as it was.
        /// </summary>
        public static void RemoveElement<T>(this Stack<T> stack, T element)
        {
            Stack<T> above = new Stack<T>(stack.Count);

            while (stack.Count > 0)
            {
                T item = stack.Pop();
                if (EqualityComparer<T>.Default.Equals(item, element))
                    break;

                above.Push(item);
            }

            while (above.Count > 0)
                stack.Push(above.Pop());
        }

        /// <summary>
        /// Puts newElement in the slot of the topmost oldElement, so e.g. [a, b, c] (c on top) with
        /// b replaced by d gives [a, d, c]. A stack without oldElement is left as it was.
        /// </summary>
        public static void ReplaceElement<T>(this Stack<T> stack, T oldElement, T newElement)
        {
            Stack<T> above = new Stack<T>(stack.Count);

            while (stack.Count > 0)
            {
                T item = stack.Pop();
                if (EqualityComparer<T>.Default.Equals(item, oldElement))
                {
                    stack.Push(newElement);
                    break;
                }

                above.Push(item);
            }

            while (above.Count > 0)
                stack.Push(above.Pop());
        }
    }
}
