/*
 * A node of a doubly linked list of quadtree items, storing the item and its vertical extent
 * widened by 20% of its height on each side. A node made with the parameterless constructor has no
 * content and an empty extent, and enumerating from it yields the contents of the nodes after it.
 */
using System;
using System.Collections.Generic;
using SollaLin.Graphics.Geometry;

namespace SollaLin.Graphics.QuadTree
{
    public class QTreeLeaf<T> : IBoundable where T : class, IEquatable<T>, IBoundable
    {
        #region Properties

        public T Content { get; private set; }
        public float MinZ { get; private set; }
        public float MaxZ { get; private set; }
        public QTreeLeaf<T> Previous { get; set; }
        public QTreeLeaf<T> Next { get; set; }

        #endregion

        #region Linked List Implementation

        #region Construction

        public QTreeLeaf(QTreeLeaf<T> prev, T data, QTreeLeaf<T> next)
            : this()
        {
            Content = data;

            // Only this node's links are set; the neighbours' Next and Previous are left
            // unchanged.
            Previous = prev;
            Next = next;

            var bb = data.Bounding.ToBox();
            var max = bb.MaxZ;
            var min = bb.MinZ;
            // Example: a box from 10 to 20 has size 10, giving MinZ 8 and MaxZ 22.
            var siz = Core.Utils.Math.abs(max - min);

            MinZ = min - siz* 0.2f;
            MaxZ = max + siz * 0.2f;
        }

        // dummy
        public QTreeLeaf()
        {
            MinZ = float.MaxValue;
            MaxZ = float.MinValue;
        }

        #endregion
        #region Methods

        public void Delete()
        {
            // The node's own Previous and Next stay set after unlinking.
            if (Previous != null) Previous.Next = Next;
            if (Next != null) Next.Previous = Previous;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Starts at this node but yields only the contents of the nodes after it.
            for (var next = this; next.Next != null; )
                yield return (next = next.Next).Content;
        }

        #endregion
        #endregion

        #region IBoundable Implementation

        public IBounding Bounding { get { return Content.Bounding; } }

        #endregion
    }
}
