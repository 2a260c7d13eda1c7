using System;
using System.Collections.Generic;
using System.Linq;
using Speckle.DoubleNumerics;

namespace AlnoVel.Geometry
{
    /// <summary>
    /// Holds a local scale, rotation and translation and a parent link, so world matrices are
    /// composed up the parent chain on every read.
    /// </summary>
    public class Transform
    {
        /// <summary>
        /// Row-vector convention: scale is applied first, then rotation, then translation.
        /// </summary>
        public Matrix4x4 LocalMatrix =>
            Matrix4x4.CreateScale(LocalScale)
            * Matrix4x4.CreateFromQuaternion(LocalRotation)
            * Matrix4x4.CreateTranslation(LocalPosition);

        /// <summary>
        /// Local times parent's world, so the parent's transform applies after this one; nothing is
        /// cached, so each read walks the whole chain to the root.
        /// </summary>
        public Matrix4x4 WorldMatrix => Parent == null
            ? LocalMatrix
            : LocalMatrix * Parent.WorldMatrix;

        public Vector3 WorldPosition
        {
            get
            {
                // With row-vector matrices the translation sits in the fourth row, M41 to M43.
                var m = WorldMatrix;
                return new Vector3(m.M41, m.M42, m.M43);
            }
        }

        /// <summary>
        /// Extract world-space rotation from WorldMatrix (when you need it).
        /// </summary>
        public Quaternion WorldRotation
        {
            get
            {
                Quaternion rot;
                Vector3 scl, pos;
                // Decompose fails on matrices that are not scale-rotate-translate, such as those
                // with shear or zero scale, and this getter throws rather than return a partial
                // result.
                if (Matrix4x4.Decompose(WorldMatrix, out scl, out rot, out pos))
                    return rot;
                throw new InvalidOperationException(
                    "WorldRotation: matrix decomposition failed. Non-affine or corrupt tzransform matrix detected.");
            }
        }

        /// <summary>
        /// Extract world-space scale from WorldMatrix (when you need it).
        /// </summary>
        public Vector3 WorldScale
        {
            get
            {
                Quaternion rot;
                Vector3 scl, pos;
                if (Matrix4x4.Decompose(WorldMatrix, out scl, out rot, out pos))
                    return scl;
                throw new InvalidOperationException(
                    "WorldScale: matrix decomposition failed. Non-affine or corrupt tzransform matrix detected.");
            }
        }

        // --- Properties ---

        /// <summary>
        /// Local position — directly stored, fully serializable.
        /// </summary>
        public Vector3 LocalPosition { get; set; } = Vector3.Zero;

        /// <summary>
        /// Local rotation — directly stored, fully serializable.
        /// </summary>
        public Quaternion LocalRotation { get; set; } = Quaternion.Identity;

        /// <summary>
        /// Local scale — never decomposed, fully editable.
        /// </summary>
        public Vector3 LocalScale { get; set; } = Vector3.One;

        public Transform Parent { get; private set; }

        // Use an internal list to store children.
        private readonly List<Transform> _children;

        // Expose children as a read-only collection.
        public IReadOnlyList<Transform> Children => _children.AsReadOnly();

        // --- Constructors ---
        public Transform()
        {
            _children = new List<Transform>();
        }

        /// <summary>
        /// Copies only the local values and the parent link; children are not copied, and the copy
        /// is not added to the parent's child list.
        /// </summary>
        public Transform(Transform other)
        {
            _children = new List<Transform>();
            this.LocalPosition = other.LocalPosition;
            this.LocalRotation = other.LocalRotation;
            this.LocalScale = other.LocalScale;
            this.Parent = other.Parent; // Warning: Copies the parent reference, not adding new child
        }

        // Method for proper parent assignment
        public void SetParent(Transform newParent)
        {
            // Removing from the old parent first keeps each transform in at most one child list.
            if (Parent != null)
            {
                Parent._children.Remove(this); // unregister from old parent
            }

            Parent = newParent;

            // A null parent detaches the transform and makes it a root.
            if (newParent != null)
            {
                newParent._children.Add(this); // register to new parent
            }
        }
    }
}
