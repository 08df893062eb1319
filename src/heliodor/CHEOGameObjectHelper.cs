using System;
using System.Collections.Generic;
using HEOExporter.HEO;
using HEOExporter.HEOComponent;

namespace heliodor
{
    /// <summary>
    /// Static registry that makes sure each component type is added to a given CHEOGameObject at
    /// most once. Entries stay until Cleanup is called for that object, so the dictionary keeps
    /// every registered object reachable until then.
    /// </summary>
    public static class CHEOGameObjectHelper
    {
        private static readonly Dictionary<CHEOGameObject, HashSet<Type>> componentRegistry =
            new Dictionary<CHEOGameObject, HashSet<Type>>();

        /// <summary>
        /// The function AddHEOComponentSafe adds a component to a game object if it hasn't been added before, based on the
        /// component type.
        /// </summary>
        /// <param name="gameObject">
        /// The `gameObject` parameter is the instance of the game object of type CHEOGameObject to which
        /// the component will be added.
        /// </param>
        /// <param name="component">
        /// The `component` parameter is an instance of a class that implements the `IHEOComponent`
        /// interface. It represents a component that can be added to a game object.
        /// </param>
        public static void AddHEOComponentSafe(CHEOGameObject gameObject, IHEOComponent component)
        {
            // The type set is created lazily the first time an object is seen.
            if (!componentRegistry.ContainsKey(gameObject))
                componentRegistry[gameObject] = new HashSet<Type>();

            Type componentType = component.GetType();

            // Duplicates are detected by the runtime type only. A second instance of the same type
            // is silently dropped, even if its values differ.
            if (!componentRegistry[gameObject].Contains(componentType))
            {
                componentRegistry[gameObject].Add(componentType);
                gameObject.AddHEOComponent(component);
            }
        }

        /// <summary>
        /// The Cleanup function removes the specified CHEOGameObject from the component registry.
        /// </summary>
        /// <param name="gameObject">
        /// The `gameObject` parameter is an instance of the `CHEOGameObject` class that
        /// represents the game object to be removed from the `componentRegistry`.
        /// </param>
        public static void Cleanup(CHEOGameObject gameObject)
        {
            // Removing an object that is not registered has no effect. After removal, the next add
            // of any type goes through again.
            componentRegistry.Remove(gameObject);
        }
    }
}
