using System;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application.Visuals.MapComponents.Rendering
{
    /// <summary>
    /// A CrsTransformation is a combined transformation between two geographical
    /// space coordinate systems (CRS). <para/>
    /// The first transformation step is a 2D to 2D transform utilising a 3x3 transformation matrix,
    /// (the pre transform.) 
    /// The next transformation step is a linear transformation between the coordinates of the two projections, using
    /// a 3x3 transformation matrix, if such a linear transformation between the projections has been 
    /// determined, or utilising the projections Geographical datum as an intermediate coordinate system.<para/> 
    /// The final transformation step is an optional 2D to 2D transformation using a 3x3 transformation matrix. (the post transform.) <para/>
    /// If a transformation is taken from a map service Geographical space (CRS) to a
    /// window (Universal 2D) space, the Pre transform is used to align the Map Service geographical
    /// coordinate representation, (0, 0) based polar coordinates, to the native
    /// coordinates of the projection. Post transforms.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class CrsTransformation
    {
        #region Private Fields

        private readonly Projection fromProjection;
        private readonly Projection toProjection;

        private readonly Matrix2D preTransform;
        private readonly Matrix2D postTransform;
        private readonly Matrix2D invertedPostTransform;
        private readonly Matrix2D invertedPreTransform;
        private readonly Matrix2D completeTransformation;

        #endregion

        public CrsTransformation(Projection fromProjection, Projection toProjection, Matrix2D preTransform = null, Matrix2D postTransform = null)
        {
            Robustness.ValidateArgumentNotNull("fromProjection", fromProjection);
            Robustness.ValidateArgumentNotNull("toProjection", toProjection);

            this.fromProjection = fromProjection;
            this.toProjection = toProjection;
            // Identity matrices are dropped to null so that the fast paths below can test for "no
            // transform" with a null check.
            this.postTransform = postTransform != null && !postTransform.IsIdentity ? postTransform : null;
            this.preTransform = preTransform != null && !preTransform.IsIdentity ? preTransform : null;

            if (this.postTransform != null)
            {
                // Inverses are computed once here and reused by InvertedTransform.
                invertedPostTransform = this.postTransform.Clone();
                invertedPostTransform.Invert();
            }

            if (this.preTransform != null)
            {
                invertedPreTransform = this.preTransform.Clone();
                invertedPreTransform.Invert();
            }

            // When the projections allow a purely linear mapping, pre, linear and post steps are
            // folded into one matrix in that order, so each point needs a single multiply.
            if (TryGetLinearProjection(this.fromProjection, this.toProjection, out Matrix2D linearProjection))
            {
                completeTransformation = this.preTransform != null ? this.preTransform.Clone() : new Matrix2D();
                completeTransformation.PostMultiply(linearProjection);

                if (this.postTransform != null)
                {
                    completeTransformation.PostMultiply(this.postTransform);
                }
            }
            else
            {
                // Null means each point must take the step-by-step path through the projections.
                completeTransformation = null;
            }
        }

        public Projection FromProjection
        {
            get
            {
                return fromProjection;
            }
        }

        public Projection ToProjection
        {
            get
            {
                return toProjection;
            }
        }

        /// <summary>
        /// Undoes the steps of Transform in reverse order: post inverse, then inverse projection,
        /// then pre inverse.
        /// </summary>
        public PointD InvertedTransform(PointD point)
        {
            if (invertedPostTransform != null)
            {
                point = invertedPostTransform.TransformPointD(point);
            }

            // This compares references, not Equals, so two equal but distinct projections still go
            // through the projection call.
            if (fromProjection != toProjection)
            {
                point = toProjection.ProjectTo(fromProjection, point, clampOutliers: true);
            }

            if (invertedPreTransform != null)
            {
                point = invertedPreTransform.TransformPointD(point);
            }

            return point;
        }

        /// <summary>
        /// Returns false when the result has a NaN or infinite coordinate; newPoint is still set in
        /// that case.
        /// </summary>
        public bool Transform(PointD point, out PointD newPoint)
        {
            // With nothing to do, the point passes through unchanged but is still checked for
            // validity.
            if (fromProjection == toProjection && postTransform == null && preTransform == null)
            {
                newPoint = point;

                return IsValid(newPoint);
            }

            if (completeTransformation != null)
            {
                newPoint = completeTransformation.TransformPointD(point);
                return IsValid(newPoint);
            }

            if (preTransform != null)
            {
                point = preTransform.TransformPointD(point);
            }

            point = fromProjection.ProjectTo(toProjection, point, clampOutliers: true);
            if (postTransform != null)
            {
                point = postTransform.TransformPointD(point);
            }

            newPoint = point;
            return IsValid(newPoint);
        }

        /// <summary>
        /// Transforms the array in place. The linear and no-op paths always return true and never
        /// check for NaN or infinity.
        /// </summary>
        public bool TryTransform(PointD[] pointsToTransform, bool clampOutliers)
        {
            if (fromProjection == toProjection && postTransform == null && preTransform == null)
            {
                return true;
            }

            if (completeTransformation != null)
            {
                for (int i = 0; i < pointsToTransform.Length; i++)
                {
                    pointsToTransform[i] = completeTransformation.TransformPointD(pointsToTransform[i]);
                }

                return true;
            }

            if (preTransform != null)
            {
                for (int i = 0; i < pointsToTransform.Length; i++)
                {
                    pointsToTransform[i] = preTransform.TransformPointD(pointsToTransform[i]);
                }
            }

            // The post transform is applied only on success; after a failure the array may already
            // hold pre-transformed points.
            bool successfullyTransformed = fromProjection.TryProjectTo(toProjection, pointsToTransform, clampOutliers);

            if (successfullyTransformed && postTransform != null)
            {
                for (int i = 0; i < pointsToTransform.Length; i++)
                {
                    pointsToTransform[i] = postTransform.TransformPointD(pointsToTransform[i]);
                }
            }

            return successfullyTransformed;
        }

        private static bool IsValid(PointD point)
        {
            return !(double.IsNaN(point.X) || double.IsInfinity(point.X) || double.IsNaN(point.Y) || double.IsInfinity(point.Y));
        }

        #region Private Methods

        // Checks if we can perform a linear transfrom purely on the pre and post transform
        private static bool TryGetLinearProjection(Projection fromProjection, Projection toProjection, out Matrix2D matrix)
        {
            // Same projection -> identity matrix
            if (fromProjection.Equals(toProjection))
            {
                // The identity is returned so the combined matrix becomes simply pre times post.
                matrix = new Matrix2D();
                return true;
            }

            matrix = null;
            return false;
        }
        #endregion


    }
}
