/*
 * Ordered, duplicate-free handler lists for zero to three arguments. Each class pairs a linked
 * list, which holds the call order, with a dictionary from handler to its list node. With that
 * pairing, Add can test membership and Remove can find the node without a scan, and Call walks the
 * nodes in the order they were added. The two collections are updated together on every change.
 */
using System;
using System.Collections.Generic;

namespace TMPro
{
    /// <summary>
    /// The main difference with System.Action is you can peek at the events to see if you've added them already, without invoking
    /// </summary>
    public class FastAction
    {
        /// <summary>
        /// Holds the invocation order; handlers are appended at the end.
        /// </summary>
        LinkedList<System.Action> delegates = new LinkedList<System.Action>();
        /// <summary>
        /// Keys compare by delegate equality, so a new delegate for the same method and target
        /// counts as already added.
        /// </summary>
        Dictionary<System.Action, LinkedListNode<System.Action>> lookup = new Dictionary<System.Action, LinkedListNode<System.Action>>();

        public void Add(System.Action rhs)
        {
            // A repeated Add is ignored and does not move the handler: Add(a), Add(b), Add(a)
            // still calls a and then b.
            if (lookup.ContainsKey(rhs))
            {
                return;
            }

            // AddLast returns the new node, and it is kept so Remove can unlink it directly.
            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(System.Action rhs)
        {
            LinkedListNode<System.Action> node;
            // Removing a handler that was never added does nothing.
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        public void Call()
        {
            // Invokes the handlers in order of addition; with none added, nothing happens.
            for (var current = delegates.First; current != null; current = current.Next)
            {
                current.Value();
            }
        }
    }

    /// <summary>
    /// Same scheme as FastAction, with one argument passed on to every handler.
    /// </summary>
    public class FastAction<A>
    {
        LinkedList<System.Action<A>> delegates = new LinkedList<System.Action<A>>();
        Dictionary<System.Action<A>, LinkedListNode<System.Action<A>>> lookup = new Dictionary<System.Action<A>, LinkedListNode<System.Action<A>>>();

        public void Add(System.Action<A> rhs)
        {
            if (lookup.ContainsKey(rhs))
            {
                return;
            }

            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(System.Action<A> rhs)
        {
            LinkedListNode<System.Action<A>> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        public void Call(A a)
        {
            for (var current = delegates.First; current != null; current = current.Next)
            {
                current.Value(a);
            }
        }
    }

    /// <summary>
    /// Same scheme, passing two arguments through to every handler.
    /// </summary>
    public class FastAction<A, B>
    {
        LinkedList<System.Action<A, B>> delegates = new LinkedList<System.Action<A, B>>();
        Dictionary<System.Action<A, B>, LinkedListNode<System.Action<A, B>>> lookup = new Dictionary<System.Action<A, B>, LinkedListNode<System.Action<A, B>>>();

        public void Add(System.Action<A, B> rhs)
        {
            if (lookup.ContainsKey(rhs))
            {
                return;
            }

            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(System.Action<A, B> rhs)
        {
            LinkedListNode<System.Action<A, B>> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        public void Call(A a, B b)
        {
            for (var current = delegates.First; current != null; current = current.Next)
            {
                current.Value(a, b);
            }
        }
    }

    /// <summary>
    /// Same scheme, passing three arguments through to every handler.
    /// </summary>
    public class FastAction<A, B, C>
    {
        LinkedList<System.Action<A, B, C>> delegates = new LinkedList<System.Action<A, B, C>>();
        Dictionary<System.Action<A, B, C>, LinkedListNode<System.Action<A, B, C>>> lookup = new Dictionary<System.Action<A, B, C>, LinkedListNode<System.Action<A, B, C>>>();

        public void Add(System.Action<A, B, C> rhs)
        {
            if (lookup.ContainsKey(rhs))
            {
                return;
            }

            lookup[rhs] = delegates.AddLast(rhs);
        }

        public void Remove(System.Action<A, B, C> rhs)
        {
            LinkedListNode<System.Action<A, B, C>> node;
            if (lookup.TryGetValue(rhs, out node))
            {
                lookup.Remove(rhs);
                delegates.Remove(node);
            }
        }

        public void Call(A a, B b, C c)
        {
            for (var current = delegates.First; current != null; current = current.Next)
            {
                current.Value(a, b, c);
            }
        }
    }
}
