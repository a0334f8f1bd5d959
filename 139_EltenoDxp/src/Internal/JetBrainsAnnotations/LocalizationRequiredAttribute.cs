using System; 

namespace Elteno.Dxp.Internal.JetBrainsAnnotations 
{ 
    /// <summary> 
    /// <para>Indicates that marked element should be localized or not.</para> 
    /// <example><code> 
    /// [LocalizationRequiredAttribute(true)] 
    /// public class Foo 
    /// { 
    ///   private string str = "my string"; // Warning: Localizable string 
    /// } 
    /// </code></example> 
    /// </summary> 
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)] 
    internal sealed class LocalizationRequiredAttribute : Attribute 
    { 
        /// <summary> 
        /// Initializes a new instance of the <see cref="LocalizationRequiredAttribute"/> class. 
        /// </summary> 
        /// <param name="required">if set to <c>true</c> the element should be localized.</param> 
        public LocalizationRequiredAttribute(bool required) 
        { 
            // The only caller of the setter here is the constructor; the public setter lets it
            // change later.
            Required = required; 
        } 

        /// <summary> 
        /// Gets or sets a value indicating whether this instance is required. 
        /// </summary> 
        /// <value><c>true</c> if required; otherwise, <c>false</c>.</value> 
        public bool Required { get; set; } 

        #region Overrides of Attribute 
        /// <summary> 
        /// Determines whether the specified object is equal to the current object. 
        /// </summary> 
        /// <param name="obj">The object to compare with the current object. </param> 
        /// <returns> 
        /// true if the specified object  is equal to the current object; otherwise, false. 
        /// </returns> 
        public override bool Equals(object obj) 
        { 
            // Equality depends only on Required, so two instances with the same flag compare
            // equal.
            var attribute = obj as LocalizationRequiredAttribute; 
            return attribute != null && attribute.Required == Required; 
        } 
        /// <summary> 
        /// Returns the hash code for this instance. 
        /// </summary> 
        /// <returns> 
        /// A 32-bit signed integer that is the hash code for this instance. 
        /// </returns> 
        public override int GetHashCode() 
        { 
            // The base hash is used; this method does not look at Required.
            return base.GetHashCode(); 
        } 
        #endregion 
    } 
} 
