/*
 * Base for nodes of the project tree, such as ProjectFloor: each has a name, a path, a parent and
 * a child list that subclasses fill, and the operators let a node be tested directly in a
 * condition.
 */
using System;
using System.Collections.Generic;

namespace Script.Pov.IO
{
    public abstract class ProjectNode
    {
        public string Name { get; protected set; }
        
        
        public ProjectNode Father => m_father;

        public string NodePath { get; protected set; }

        protected ProjectNode      m_father;

        protected readonly List < ProjectNode > m_children = new List < ProjectNode >();
        
        /// <summary>
        /// Casting to object compares without recursing into this operator; two nulls are equal,
        /// otherwise Equals decides.
        /// </summary>
        public static bool operator ==(
            ProjectNode person1,
            ProjectNode person2
        ) => (object)person1 == null ? (object)person2 == null : person1.Equals(person2);
        public static bool operator !=(
            ProjectNode person1,
            ProjectNode person2
        ) => !(person1 == person2);
        /// <summary>
        /// True exactly when the node is not null under the operator above.
        /// </summary>
        public static implicit operator bool(
            ProjectNode man
        ) => man != null;
    }
}
