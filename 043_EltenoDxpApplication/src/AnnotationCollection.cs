using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.WebView.Json;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A collection of annotations
	/// </summary>
	[Serializable]
	[PersistenceVersion(20, 0)]
	[PersistenceCompatibilityTypeAdded(20, 0)]
	internal sealed class AnnotationCollection : DocumentNode, IEnumerable<Annotation>
	{
		/// <summary>
		/// Keys are always the DocumentNodeId of the stored annotation; every add path below keeps
		/// that rule.
		/// </summary>
		private readonly UndoableDictionary<Guid, Annotation> annotations;

		/// <summary>
		/// Creates a new instance of <see cref="AnnotationCollection"/>.
		/// </summary>
		public AnnotationCollection()
		{
			this.CreateProperty(PropertyNames.Items, out this.annotations);
		}

		#region Serialization

		private AnnotationCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Items, out this.annotations);

			// Clone deserialization re-keys every annotation by its own DocumentNodeId, so the
			// dictionary keys match the ids the cloned annotations now carry and lookups by id
			// keep working on the copy.
			if (context.IsCloneSerialization())
			{
				// The values are copied out first because the dictionary is cleared before
				// re-adding, and enumerating it while changing it would fail.
				List<Annotation> temp = new List<Annotation>(this);
				this.annotations.Clear();
				foreach (Annotation annotation in temp)
				{
					this.annotations.Add(annotation.DocumentNodeId, annotation);
				}
			}
		}

		/// <summary>
		/// Property names of this class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Prevents a default instance of the <see cref="PropertyNames"/> class
			/// from being created.
			/// </summary>
			protected PropertyNames()
			{ }

			/// <summary>
			/// The name used when creating a document node event describing that the <see
			/// cref="Items"/> property has changed.
			/// </summary>
			public static readonly PropertyName Items =
				CreatePropertyName("Items");
		}

		#endregion

		#region Public Members

		/// <summary>
		/// The number of <see cref="Annotation"/> in the collection.
		/// </summary>
		public int Count
		{
			get
			{
				return this.annotations.Count;
			}
		}

		/// <summary>
		/// Gets an annotation by id
		/// </summary>
		/// <param name="id"> Id of the <see cref="Annotation"/> </param>
		/// <returns> An <see cref="Annotation"/> </returns>
		internal Annotation this[Guid id]
		{
			// Throws if the id is not present; use ContainsKey first or TryGetAnnotation when the
			// id may be missing.
			get { return this.annotations[id]; }
		}

		/// <summary>
		/// Removes an annotation with the specified id from the annotation collection.
		/// </summary>
		/// <param name="page">Page from where to remove the annotation from any visual.</param>
		/// <param name="id">The <see cref="Guid"/> of the annotation to remove.</param>
		public static void Remove(Page page, Guid id)
		{
			foreach (Visual visual in page.Visuals)
			{
				if (visual.Annotations.ContainsKey(id))
				{
					visual.Annotations.Remove(id);
				}
			}
		}

		/// <summary>
		/// Try to get a specific <see cref="Annotation"/> based on its id
		/// </summary>
		/// <param name="page"> <see cref="Page"/> </param>
		/// <param name="id"> Id of the <see cref="Annotation"/> </param>
		/// <param name="annotation"> The <see cref="Annotation"/> </param>
		/// <param name="visual"> The <see cref="Visual"/> </param>
		/// <returns> true if the <see cref="Annotation"/> with id could be found, false otherwise </returns>
		public static bool TryGetAnnotation(Page page, Guid id, out Annotation annotation, out Visual visual)
		{
			// Returns the first visual that holds the id, searching in page visual order.
			foreach (Visual v in page.Visuals)
			{
				if (v.Annotations.ContainsKey(id))
				{
					annotation = v.Annotations[id];
					visual = v;
					return true;
				}
			}

			annotation = null;
			visual = null;
			return false;
		}

		/// <summary>
		/// Updates the location of an annotation moving it from within one visual to another visual, or within the same visual.
		/// </summary>
		/// <param name="id">Identifier of the annotation to move.</param>
		/// <param name="annotationLocation">The new location on the page.</param>
		/// <param name="page">Page where the annotation is.</param>
		/// <param name="layout">Layout containing the page.</param>
		/// <returns>Annotation with the new location.</returns>
		public static Annotation UpdateLocation(Guid id, PointF annotationLocation, Page page, VisualizationAreaLayout layout)
		{
			Annotation annotation;
			Visual fromVisual;
			Annotation newAnnotation = null;
			if (TryGetAnnotation(page, id, out annotation, out fromVisual))
			{
				VisualPanel closestPanel = GetClosestVisualPanel(annotationLocation, page, layout, annotation.Size);
				if (closestPanel == null)
				{
					// Null means the drop point overlaps no panel and nothing was changed.
					return null;
				}
				Rectangle visualBounds = layout.GetBounds(closestPanel);
				// A maximized active visual fills the whole layout, so the overlap test against
				// normal panel bounds is not used and the annotation stays on its own visual.
				bool movingToMaxVisual = page.ActiveVisualReference == fromVisual && page.ShowActiveVisualMaximized;
				if (movingToMaxVisual)
				{
					// if the visual is maximized the frame border is not taken into account when the AnnotationLocation is created.
					closestPanel = page.VisualPanels[fromVisual];
					// Bounds start at the layout origin with the full layout size, matching the
					// maximized view without the frame border.
					visualBounds = new Rectangle(Point.Empty, layout.Size);
				}
				AnnotationLocation location = AnnotationLocation.Create(annotationLocation, visualBounds, annotation.Size);
				closestPanel.Transactions.ExecuteTransaction(() =>
				{
					// when maximizing, moving or placing out of the frame timer refresh of visuals can get the app in mid state. In this case the app has removed this annotation from this Visual (as it moved it to the close visual), but has not added the new annotation yet.
					if (closestPanel.Visual.Annotations.ContainsKey(id))
					{
						newAnnotation = closestPanel.Visual.Annotations[id];
						newAnnotation.Location = location;
					}
					else
					{
						// Removal comes before the add so the annotation is never on two visuals
						// at once. The add makes a new annotation with a new id, so callers must
						// use the returned annotation and not the old id.
						fromVisual.Annotations.Remove(id);
						closestPanel.Visual.ShowAnnotations = true;
						// InternalAdd skips the license check, so moving an existing note works
						// even when creating annotations is not licensed.
						newAnnotation = closestPanel.Visual.Annotations.InternalAdd(annotation.Content, location, annotation.Size);
						if (newAnnotation != null)
						{
							newAnnotation.FontSize = annotation.FontSize;
							newAnnotation.FontColor = annotation.FontColor;
							newAnnotation.BackgroundColor = annotation.BackgroundColor;
						}
					}
				});
			}
			// Stays null when the id is not on any visual of the page.
			return newAnnotation;
		}

		/// <summary>
		/// Add a new annotation to the active visual. If active visual is null nothing is added.
		/// </summary>
		/// <param name="page">Page to add the annotation to.</param>
		/// <returns>The new annotation</returns>
		public static Annotation AddNewAnnotationToActiveVisual(Page page)
		{
			Visual activeVisual = page.ActiveVisualReference;
			Annotation newAnnotation = null;
			// Default size of a new note in pixels.
			Size annotationSize = new Size(150, 50);
			if (activeVisual != null)
			{
				Rectangle visualBounds = page.GetVisualBounds(activeVisual);

				// Centres the note on the visual. Example: bounds X=100, Width=400, note width 150
				// gives x = 200 - 75 + 100 = 225.
				var x = Convert.ToInt32((visualBounds.Width / 2f) - (annotationSize.Width / 2f) + visualBounds.X);
				var y = Convert.ToInt32((visualBounds.Height / 2f) - (annotationSize.Height / 2f) + visualBounds.Y);
				Point uniquePosition = AnnotationLocation.GetUniquePosition(new Point(x, y));
				AnnotationLocation location = AnnotationLocation.Create(uniquePosition, visualBounds, annotationSize);
				page.Transactions.ExecuteTransaction(() =>
				{
					// Add returns null when the license does not allow creating annotations; the
					// caller then gets null even with an active visual.
					newAnnotation = activeVisual.Annotations.Add(string.Empty, location, annotationSize);
					// Showing annotations here makes the new note visible straight away.
					activeVisual.ShowAnnotations = true;
				});
			}
			return newAnnotation;
		}

		/// <summary>
		/// Adds the specified content to the annotation collection
		/// </summary>
		/// <param name="content"> The annotation content </param>
		/// <param name="location"> The annotation location </param>
		/// <param name="annotationSize">Size of the new annotation.</param>
		/// <returns> The created annotation </returns>
		public Annotation Add(string content, AnnotationLocation location, Size annotationSize)
		{
			LicenseManager licenseManager = this.Context.GetService<LicenseManager>();
			// Returns null instead of throwing when the feature is not licensed.
			if (!licenseManager.IsEnabled(LicensedFeatures.CreateAnnotations))
			{
				return null;
			}

			return this.InternalAdd(content, location, annotationSize);
		}

		/// <summary>
		/// Removes an annotation with the specified id from the annotation collection.
		/// </summary>
		/// <param name="id"> The <see cref="Guid"/> of the <see cref="Annotation"/> to remove. </param>
		public void Remove(Guid id)
		{
			if (this.annotations.ContainsKey(id))
			{
				this.annotations.Remove(id);
			}
		}

		/// <summary>
		/// Clears the Annotation collection from annotations
		/// </summary>
		public void Clear()
		{
			this.annotations.Clear();
		}

		/// <summary>
		/// Checks if the Annotation collection contains a specific annotation id
		/// </summary>
		/// <param name="id"> The <see cref="Guid"/> of the <see cref="Annotation"/> to find. </param>
		/// <returns> true if the Annotation collection contains the id, false otherwise</returns>
		public bool ContainsKey(Guid id)
		{
			return this.annotations.ContainsKey(id);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>
		/// An <see cref="IEnumerator{T}"/> object that can be used to iterate through the collection.
		/// </returns>
		public IEnumerator<Annotation> GetEnumerator()
		{
			// Enumerates values only; order follows the dictionary and is not the order of adding.
			return this.annotations.Select(keyValuePair => keyValuePair.Value).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.annotations.Values.GetEnumerator();
		}

		#endregion

		#region Internal Members
		/// <summary>
		/// Creates a new <see cref="Annotation"/> and adds it to the collection
		/// </summary>
		/// <returns>The new annotation.</returns>
		internal Annotation InternalAdd(string content, AnnotationLocation location, Size annotationSize)
		{
			var newAnnotation = new Annotation(content, location, (JsonSize)annotationSize);

			annotations.Add(newAnnotation.DocumentNodeId, newAnnotation);

			return newAnnotation;
		}

		internal Annotation Add(Elteno.Dxp.Application.AnalyticItems.AnnotationAnalyticItem annotationAnalyticItem)
		{
			var newAnnotation = new Annotation(annotationAnalyticItem);

			annotations.Add(newAnnotation.DocumentNodeId, newAnnotation);

			return newAnnotation;
		}

		#endregion

		#region Protected Members

		/// <summary>
		/// See <see cref="DocumentNode.GetObjectData"/> for more information.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.annotations);
		}

		#endregion

		#region private functions
		private static VisualPanel GetClosestVisualPanel(PointF annotationLocation, Page page, VisualizationAreaLayout layout, Size annotationSize)
		{
			int annotationLeft = Convert.ToInt32(annotationLocation.X);
			int annotationTop = Convert.ToInt32(annotationLocation.Y);
			VisualPanel visualPanel = null;
			List<Pair<VisualPanel, int>> intersections = new List<Pair<VisualPanel, int>>();
			foreach (VisualPanel panel in page.VisualPanels)
			{
				// The annotation rectangle is rebuilt on each pass because Intersect changes the
				// rectangle it is called on.
				Rectangle annotationBounds = new Rectangle(annotationLeft, annotationTop, annotationSize.Width, annotationSize.Height);
				Rectangle panelBounds = layout.GetBounds(panel);
				panelBounds.Intersect(annotationBounds);
				int panelIntersectionArea = panelBounds.Width * panelBounds.Height;
				// Panels that only touch or miss the annotation give zero area and are left out.
				// If none overlap, the result is null and the move is dropped.
				if (panelIntersectionArea > 0)
				{
					intersections.Add(new Pair<VisualPanel, int>(panel, panelIntersectionArea));
				}
			}

			if (intersections.Count > 0)
			{ 
				// Sorted by intersection area in descending order, so the panel covering most of
				// the annotation wins. Equal areas keep no defined order.
				intersections.Sort((a, b) => { return b.Second.CompareTo(a.Second); }); 
				visualPanel = intersections.First().First;
			}

			return visualPanel;
		}
		#endregion
	}
}
