using System;
using System.Collections.Generic;
using SollaLin.Graphics.Geometry;

namespace SollaLin.Graphics.QuadTree
{
    /// <summary>
    /// A square of the quadtree. Branches wider than MIN_SIZE split into four children; objects are
    /// kept in the smallest branches that their bounding overlaps, in a leaf list each.
    /// </summary>
    public class QTreeBranch<T> where T : class, IEquatable<T>, IBoundable
    {
        public const float MIN_SIZE = 4096f;

        #region Fields

        private readonly QTreeLeaf<T> m_Leaves = new QTreeLeaf<T>();
        private QTreeBranch<T>[] m_Children;
        private int m_Count;

        #endregion

        #region Properties

        public Rect Area { get; private set; }
        public float MinZ { get; private set; }
        public float MaxZ { get; private set; }

        #endregion

        #region Construction

        public QTreeBranch(float x, float y, float size)
        {
            Area = new Rect(x, y, x + size, y + size);
            // Inverted range, widened by every object inserted below this branch.
            MinZ = float.MaxValue;
            MaxZ = float.MinValue;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores obj in every branch its bounding lies in and adds those branches to list. An
        /// object without a bounding is not stored.
        /// </summary>
        public void Insert(T obj, List<QTreeBranch<T>> list)
        {
            if (obj.Bounding == null)
                return;

            AABox box = obj.Bounding.ToBox();
            ++m_Count;

            bool stored = false;
            if (Area.SizeX > MIN_SIZE)
            {
                if (m_Children == null)
                {
                    float half = Area.SizeX / 2;
                    m_Children = new QTreeBranch<T>[]
                    {
                        new QTreeBranch<T>(Area.MinX, Area.MinY, half),
                        new QTreeBranch<T>(Area.MinX + half, Area.MinY, half),
                        new QTreeBranch<T>(Area.MinX, Area.MinY + half, half),
                        new QTreeBranch<T>(Area.MinX + half, Area.MinY + half, half)
                    };
                }
                foreach (QTreeBranch<T> child in m_Children)
                {
                    if (child.Area.Intersects(box))
                    {
                        child.Insert(obj, list);
                        Widen(child.MinZ, child.MaxZ);
                        stored = true;
                    }
                }
            }

            // The smallest branches, and objects outside of all children, keep a leaf here.
            if (!stored)
            {
                QTreeLeaf<T> leaf = new QTreeLeaf<T>(m_Leaves, obj, m_Leaves.Next);
                if (m_Leaves.Next != null)
                    m_Leaves.Next.Previous = leaf;
                m_Leaves.Next = leaf;
                Widen(leaf.MinZ, leaf.MaxZ);
                list.Add(this);
            }
        }

        private void Widen(float minZ, float maxZ)
        {
            MinZ = Math.Min(MinZ, minZ);
            MaxZ = Math.Max(MaxZ, maxZ);
        }

        /// <summary>
        /// Takes obj out of every branch that holds it.
        /// </summary>
        public void Remove(T obj)
        {
            RemoveFrom(obj);
        }

        private bool RemoveFrom(T obj)
        {
            if (m_Count == 0)
                return false;

            bool found = false;
            for (QTreeLeaf<T> leaf = m_Leaves.Next; leaf != null; leaf = leaf.Next)
            {
                if (leaf.Content.Equals(obj))
                {
                    leaf.Delete();
                    found = true;
                }
            }

            if (m_Children != null)
                foreach (QTreeBranch<T> child in m_Children)
                    found |= child.RemoveFrom(obj);

            if (found)
                --m_Count;
            return found;
        }

        /// <summary>
        /// Adds every object whose bounding the frustum intersects to the render lists, each once.
        /// </summary>
        public void RetrieveObjects<K>(Frustum frustum, RenderLists<K, T> lists)
        {
            RetrieveObjects(frustum, lists, new HashSet<T>());
        }

        private void RetrieveObjects<K>(Frustum frustum, RenderLists<K, T> lists, HashSet<T> found)
        {
            if (m_Count == 0 || !frustum.Intersects(new AABox(Area.MinX, Area.MinY, MinZ, Area.MaxX, Area.MaxY, MaxZ)))
                return;

            for (QTreeLeaf<T> leaf = m_Leaves.Next; leaf != null; leaf = leaf.Next)
            {
                if (frustum.Intersects(leaf.Bounding) && found.Add(leaf.Content))
                    lists.Add(leaf.Content);
            }

            if (m_Children != null)
                foreach (QTreeBranch<T> child in m_Children)
                    child.RetrieveObjects(frustum, lists, found);
        }

        #endregion
    }
}
