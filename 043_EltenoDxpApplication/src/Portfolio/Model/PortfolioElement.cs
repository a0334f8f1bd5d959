using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Portfolio.Model
{
	/// <summary>
	/// A PortfolioElement is a leaf, an atom, in a Portfolio, referencing a named notion by name, possibly including annotations and other properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class PortfolioElement : PortfolioNode, IContentEquatable<PortfolioElement>
	{
		/// <summary>
		/// Creates a new PortfolioElement instance
		/// </summary>
		public PortfolioElement()
		{
		}

		/// <summary>
		/// Creates a new PortfolioElement instance with the given name.
		/// </summary>
		public PortfolioElement(string name) : this()
		{
			// Assigning a null name throws ArgumentNullException, which is what the implicit
			// string conversion relies on.
			Name = name;
		}

		/// <summary>
		/// Returns <see cref="PortfolioNodeType.Element"/>
		/// </summary>
		public override PortfolioNodeType NodeType
		{
			get { return PortfolioNodeType.Element; }
		}

		/// <summary>
		/// Creates a new element instance using the supplied <paramref name="name"/>.
		/// </summary>
		/// <param name="name">The string to use as Name in the new instance.</param>
		/// <returns>A new PortfolioElement instance.</returns>
		/// <exception cref="System.ArgumentNullException">value is null.</exception>
		[SuppressMessage( "Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods",
			Justification = "Validated by Robustness.ValidateArgumentNotNull" )]
		public static implicit operator PortfolioElement(string name)
		{
			 return new PortfolioElement(name);			
		}
		
		/// <summary>
		/// Gets this <see cref="PortfolioElement"/> as an element collection.
		/// </summary>
		/// <param name="traversalMode">Whether to include the element recursively, normall true</param>
		/// <returns>The PortfolioElement.</returns>
		public override IEnumerable<PortfolioElement> GetElementsRecursively(TraversalMode traversalMode)
		{
			// An element is a leaf, so it yields only itself whatever the traversal mode.
			yield return this;			
		}

		public override void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();
			
			ReadProperties(reader);

			// Reads to the end of the reader, so the caller should pass a subtree reader. Any
			// child Annotation elements, wherever they are nested, are added.
			while (reader.Read())
			{
				if ( (reader.NodeType == XmlNodeType.Element) && (reader.Name == "Annotation") )
				{
					PortfolioAnnotation newAnnotation = new PortfolioAnnotation();
					// The subtree reader confines the annotation to its own element, so reading it
					// cannot move past the annotation.
					newAnnotation.ReadXml(reader.ReadSubtree());
					Annotations.Add( newAnnotation );
				}
			}
		}

		public override void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement( "Element" );

			WriteProperties(writer);

			Serialize(writer, Annotations);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Whether the specified element is equal in content, must only be called when this object is not null,
		/// which should be checked by the caller.
		/// </summary>
		/// <param name="other">The other element to compare equality to</param>
		/// <returns>True if the elements are equal in content, false otherwise</returns>
		/// <remarks>
		/// Compares only the name of the portfolio element.  This is currently consistant with not doing recursive annotation comparison.
		/// </remarks>
		public bool EqualContent(PortfolioElement other)
		{
			// Only the base content is compared. This type adds no fields of its own.
			return base.EqualContent(other);
		}

		/// <summary>
		/// Returns a hash code based on content only. Not to be correlated to Equals().
		/// </summary>
		public override int GetContentHashCode()
		{
			return base.GetContentHashCode();
		}
	}
}
