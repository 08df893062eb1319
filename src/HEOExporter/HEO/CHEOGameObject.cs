/*
 * A node of the export tree: the caller builds it with its transform, active flag and name, then
 * appends children and components, whose order is kept.
 */
using System.Collections.Generic;
using HEOExporter.Common;
using HEOExporter.HEOComponent;

namespace HEOExporter.HEO
{
    /// <summary>
    /// One node of the tree to export: its transform, name, components and children in order.
    /// </summary>
    public class CHEOGameObject
    {
        private readonly List<CHEOGameObject> m_ChildObjectList = new List<CHEOGameObject>();
        private readonly List<IHEOComponent> m_ComponentList = new List<IHEOComponent>();

        public HELTransform Transform { get; }
        public bool ActiveInHierarchy { get; }
        public string Name { get; }

        public CHEOGameObject(HELTransform transform, bool activeInHierarchy, string name)
        {
            Transform = transform;
            ActiveInHierarchy = activeInHierarchy;
            Name = name;
        }

        /// <summary>
        /// Nothing checks for duplicates or cycles; adding the same child twice lists it twice.
        /// </summary>
        public void AddChildObject(CHEOGameObject child) => m_ChildObjectList.Add(child);

        public void AddHEOComponent(IHEOComponent component) => m_ComponentList.Add(component);

        /// <summary>
        /// Both getters return the node's own lists, not copies, so adding or removing through them
        /// changes the node.
        /// </summary>
        public IList<CHEOGameObject> GetChildObjectList() => m_ChildObjectList;

        public IList<IHEOComponent> GetHEOComponentList() => m_ComponentList;
    }
}
