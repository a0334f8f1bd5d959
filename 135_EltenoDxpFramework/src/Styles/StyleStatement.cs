/*
 * Defines the statement base type and several immutable style values. These are a parsed variable
 * assignment, a text orientation value, two fixed tooltip styles, a type selector that matches
 * elements and writes HTML CSS selectors, and an expression that resolves a variable through an
 * evaluation environment. Textorientation and TooltipStyle take part in .NET serialization: the
 * first stores its orientation under one key, and the second swaps itself on deserialization for
 * the matching static instance. TypeSelector normalises its names to lower case and sorted order
 * when built, and its equality, hashing and CSS output all depend on that. A base class for
 * services bound to a dedicated thread ends the file.
 */
using System;
using System.Collections.Generic;
using antlr;
using antlr.collections;
using antlr.debug;
using Elteno.Dxp.Shared;


namespace Elteno.Dxp.Framework.Styles
{
	/// <summary>
	/// Common base for items held in a StyleSheet; the protected constructor means only subclasses
	/// can create instances.
	/// </summary>
	internal abstract class StyleStatement
	{
		protected StyleStatement()
		{
		}
	}
	
}
namespace Elteno.Dxp.Framework.Styles
{

	/// <summary>
	/// Holds one variable assignment, with the name as the parser passes it (already without its
	/// first character) and the expression stored unevaluated.
	/// </summary>
	internal sealed class StyleVariableAssignment : StyleStatement
	{
		private readonly string name;
		private readonly StyleExpression expr;
		
		public StyleVariableAssignment(string name, StyleExpression expr)
		{
			this.name=name;
			this.expr=expr;
		}
		
		public string Name
		{
			get
			{
			    return name;
			    
			}
			
		}
		public StyleExpression Expr
		{
			get
			{
			    return expr;
			    
			}
			
		}
	}
	
}
namespace Elteno.Dxp.Framework.Styles
{
    using System.Text;
    using Framework.DocumentModel;
    using Framework.Persistence;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Globalization;

    [Immutable]
    [PersistenceVersion(24, 0)]
    [Serializable]
    internal sealed class Textorientation : ISerializable
	{
        /// <summary>
        /// Built by the private constructor, so its orientation is the enum default, Horizontal.
        /// </summary>
        private static readonly Textorientation none = new Textorientation();

		private Textorientation()
		{
		}

	    public static Textorientation None
	    {
	        get { return Textorientation.none; }
	    }

	    /// <summary>
	    /// Equals compares only orientation, so IsNone is also true for any instance created with
	    /// OrientationEnum.Horizontal.
	    /// </summary>
	    public bool IsNone { get { return this.Equals(None); } }

	    private readonly OrientationEnum orientation;

	    internal enum OrientationEnum { Horizontal, Vertical }

	    public Textorientation (OrientationEnum orientation)
	    {
            this.orientation = orientation;
	    }

	    public OrientationEnum Orientation
	    {
	        get { return this.orientation; }
	    }

		/// <summary>
		/// Reads back the value GetObjectData stores under "orientation", so the two key strings
		/// must stay identical.
		/// </summary>
		private Textorientation(SerializationInfo info, StreamingContext context)
		{
		    this.orientation = info.GetValue<OrientationEnum>("orientation");
		}
		
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
            info.AddValue("orientation", this.orientation);
        }

        /// <summary>
        /// Adds 83 * 37 = 3071 to the enum's hash. It depends only on orientation, which keeps it
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return 83 * 37 + this.orientation.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as Textorientation;
            if (other == null)
                return false;
            return (other.orientation == this.orientation);
        }

	    public override string ToString() {
	        return GetValueAsString();
	    }

	    internal string GetValueAsString()
	    {
	        if (this.orientation == OrientationEnum.Vertical)
	        {
	            return string.Format(CultureInfo.InvariantCulture, "Vertical");
	        }
	        else
	        {
		        return string.Format(CultureInfo.InvariantCulture, "Horizontal");
	        }
	    }

	    /// <summary>
	    /// Every value other than Vertical maps to the horizontal class name.
	    /// </summary>
	    internal string OrientationClasses()
	    {
	        if (this.orientation == OrientationEnum.Vertical)
	        {
	            return string.Format(CultureInfo.InvariantCulture,"textOrientationDirection-vertical");
	        }
	        else
	        {
	            return string.Format(CultureInfo.InvariantCulture,"textOrientationDirection-horizontal");
	        }
	    }

	}

}


namespace Elteno.Dxp.Framework.Styles
{
    using System.Drawing;
    using System.Runtime.Serialization;
    using Framework.DocumentModel;
    using Framework.Persistence;

    [Immutable]
    [PersistenceVersion(9, 0)]
    [Serializable]
    internal sealed class TooltipStyle : IObjectReference 
    {
        /// <summary>
        /// These are the only instances, since the constructor is private. FromName and
        /// deserialization always return one of them.
        /// </summary>
        public static readonly TooltipStyle
            DarkTextOnWhite = new TooltipStyle("DarkTextOnWhite", Color.FromArgb(0, 49, 51, 54), Color.White, Color.White, 0),
            LightTextOnBlack = new TooltipStyle("LightTextOnBlack", Color.White, Color.FromArgb(0, 49, 51, 54), Color.FromArgb(0, 49, 51, 54), 0);

        private TooltipStyle(string name, Color textColor,
                             Color backgroundColor, Color borderColor, int borderWidth) 
        {
            this.name = name;
            this.textColor = textColor;
            this.backgroundColor = backgroundColor;
            this.borderColor = borderColor;
            this.borderWidth = borderWidth;
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
        }

        public int BorderWidth
        {
            get { return borderWidth; }
        }

        public Color TextColor
        {
            get { return textColor; }
        }

        internal string Name
        {
            get { return this.name; }
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// When an instance is deserialized, the runtime replaces it with the static instance of
        /// the same name, so reference identity with DarkTextOnWhite or LightTextOnBlack survives a
        /// round trip.
        /// </summary>
        object IObjectReference.GetRealObject(StreamingContext context)
        {
            return TooltipStyle.FromName(this.name);
        }

        /// <summary>
        /// Any name other than DarkTextOnWhite's, including an unknown one, falls back to
        /// LightTextOnBlack.
        /// </summary>
        internal static TooltipStyle FromName(string styleName)
        {
            if (styleName == TooltipStyle.DarkTextOnWhite.Name)
            {
                return TooltipStyle.DarkTextOnWhite;
            }
            return TooltipStyle.LightTextOnBlack;
        }

        internal static string GetDefaultStyleName()
        {
            return TooltipStyle.DarkTextOnWhite.Name;
        }

        private readonly Color backgroundColor;

        private readonly Color borderColor;

        private readonly int borderWidth;

        private readonly string name;

        private readonly Color textColor;
    }

}

namespace Elteno.Dxp.Framework.Styles
{

    using System.Linq;
    using System.Text;
    using Framework.ImmutableCollections;
    using System.ComponentModel;
    using Elteno.Dxp.Internal;

    [ImmutableObject(true)]
    internal class TypeSelector : Selector
	{
		private readonly string elementName;
		private readonly ImmutableList<string> classes;
		private readonly ImmutableList<string> pseudoClasses;
		
        /// <summary>
        /// Lowercases with the invariant culture and sorts both lists. For example,
        /// TypeSelector("Div", ["b", "A"], []) stores "div" and ["a", "b"], so source order and
        /// case do not affect equality, hashing or CSS output.
        /// </summary>
        public TypeSelector(string elementName, IEnumerable<string> classes, IEnumerable<string> pseudoClasses)
		{
            this.elementName = elementName.ToLowerInvariant();
            var list = classes.Select(s=>s.ToLowerInvariant()).ToList();
            list.Sort();
            this.classes = new ImmutableList<string>(list);
            var pseudoClassList = pseudoClasses.Select(s => s.ToLowerInvariant()).ToList();
            pseudoClassList.Sort();
            this.pseudoClasses = new ImmutableList<string>(pseudoClassList);
		}
		
        public IEnumerable<string> Classes {
            get {
                return this.classes;
            }
        }

        public IEnumerable<string> PseudoClasses
        {
            get
            {
                return this.pseudoClasses;
            }
        }
		
		public string ElementName
		{
			get
			{
			    return elementName;
			    
			}
			
		}
		
        /// <summary>
        /// Rejects the element unless this selector is "*" or its name equals the element's name,
        /// ignoring case.
        /// </summary>
        public override bool CanMatch(IStyledElement element, List<KeyValuePair<IStyledElement, TypeSelector>> matchingTypeSelectors)
        {
            if ("*" != this.ElementName && ! this.ElementName.Equals(element.Name, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            // When a list is supplied, the name match alone decides the result: the element and
            // this selector are appended, and the class and pseudo-class checks are skipped.
            if (matchingTypeSelectors != null)
            {
                matchingTypeSelectors.Add(new KeyValuePair<IStyledElement, TypeSelector>(element, this));
                return true;
            }
            // Otherwise every class and every pseudo-class must appear among the element's,
            // ignoring case. An empty list imposes no requirement.
            foreach (var clazz in this.classes)
            {
                if (! element.EnumerateClasses().Any(ec => clazz.Equals(ec, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
            }
            foreach (var pclazz in this.pseudoClasses)
            {
                if (!element.EnumeratePseudoClasses().Any(ec => pclazz.Equals(ec, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For example, ("button", [primary], [hover, x]) writes
        /// ".sf-element-button.sfc-primary:hover.sfpc-x", while "*" alone writes just
        /// ".sf-element".
        /// </summary>
        public override void AppendHtmlCssSelectorCore(StringBuilder builder)
        {
            builder.Append(".sf-element");
            if ("*" != ElementName) {
                builder.Append('-').Append(elementName);
            }
            foreach (var className  in classes) {
                builder.Append(".sfc-").Append(className);
            }
            // Only hover, focus and cssactive map to real CSS pseudo-classes (cssactive becomes
            // ":active"); any other name becomes an ".sfpc-" class.
            foreach (var pseudoClassName in this.pseudoClasses) {
                if ("hover".Equals(pseudoClassName, StringComparison.OrdinalIgnoreCase))
                {
                    builder.Append(":hover");
                }
                else if ("focus".Equals(pseudoClassName, StringComparison.OrdinalIgnoreCase))
                {
                    builder.Append(":focus");
                }else
                if ("cssactive".Equals(pseudoClassName, StringComparison.OrdinalIgnoreCase))
                {
                    builder.Append(":active");
                }
                else
                {
                    builder.Append(".sfpc-").Append(pseudoClassName);
                }
                
            }
        }
        public override bool Equals(object obj)
        {
            var other = obj as TypeSelector;
            if (other == null) {
                return false;
            }
            if(!elementName .Equals(other.elementName, StringComparison.OrdinalIgnoreCase)){
                return false;
            }
            // Comparing in sequence works regardless of source order only because the constructor
            // sorted both lists. Duplicates are kept, so ".a.a" is not equal to ".a".
            return classes.SequenceEqual(other.classes) && pseudoClasses.SequenceEqual(other.pseudoClasses);

        }

        /// <summary>
        /// Folds in the element name, then the sorted classes, then the sorted pseudo-classes,
        /// multiplying by 37 at each step. Since all names are already lower case, it stays
        /// consistent with the case-insensitive Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = this.elementName.GetHashCodeOrdinal();
            foreach (var c in this.classes)
            {
                hashCode = hashCode * 37 + c.GetHashCodeOrdinal();
            }
            foreach (var pc in this.pseudoClasses)
            {
                hashCode = hashCode * 37 + pc.GetHashCodeOrdinal();
            }
            return hashCode;
        }

        /// <summary>
        /// Sums both lists, so ".a.b:hover" gives 3.
        /// </summary>
        protected override int CountClassesOrPseudoClassesCore()
        {
            return this.pseudoClasses.Count + this.classes.Count;
        }

        protected override string GetMatchedElementNameCore()
        {
            return this.ElementName;
        }

        protected override string GetFirstElementNameCore()
        {
            return this.elementName; 
        }
        
	}
	
}
namespace Elteno.Dxp.Framework.Styles
{

    using System.ComponentModel;

    [ImmutableObject(true)]
    internal sealed class VariableReferenceExpression : StyleExpression
	{
		private readonly string name;

        public VariableReferenceExpression(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Looks up the name in the environment and evaluates the referenced expression with the
        /// same environment and requested type T. An unknown name or a failed evaluation yields
        /// null and false.
        /// </summary>
        public override bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value)
        {
            StyleExpression expr;
            if (environment.TryGetVariableExpression(this.name, out expr))
            {
                if (expr.TryGetValue<T>(environment, out value))
                {
                    return true;
                }
            }
            value = null;
            return false;
        }
    }

}
namespace Elteno.Dxp.Framework.Services
{
	using System;
	using System.Text;

	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Internal;

	/// <summary>
	/// A base service that needs to access the <see cref="IApplicationCore">main application core</see> on its dedicated thread.
	/// </summary>
    [EltenoInternal]
    public abstract class DedicatedThreadService : DedicatedThreadAccessible
	{
		/// <summary>
		/// Creates and initializes a new instance of a class that is derived from this base.
		/// </summary>
		internal DedicatedThreadService() : base()
		{
		}

		/// <summary>
		/// Passes the synchronisation token to the base class; the parameterless constructor relies
		/// on the base class default instead.
		/// </summary>
		[Protected]
		internal DedicatedThreadService(ThreadSynchronisationToken threadSynchronisationToken) : base (threadSynchronisationToken)
		{
		}
	}
}
