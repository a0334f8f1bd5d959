namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Wrapper class to be used when adding drop targets
    /// This is just to distinguish the tags supplied when using AddTarget()
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    /// <seealso cref="Elteno.Dxp.Forms.Visuals.DropTargetsPopup.AddTarget(System.Drawing.Image, object, int)"/>
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal class DropTargetAddWrapper
    {

        /// <summary>
        /// Wraps a tag so a target added through AddTarget can be told apart by type from other
        /// tags.
        /// </summary>
        private readonly object _tag;

        /// <summary>
        /// Initializes a new instance of the <see cref="DropTargetAddWrapper"/> class.
        /// </summary>
        /// <param name="tag">The tag.</param>
        public DropTargetAddWrapper(object tag)
        {
            _tag = tag;
        }

        /// <summary>
        /// Gets the tag.
        /// </summary>
        /// <value>The tag.</value>
        public object Tag
        {
            get
            {
                return _tag;
            }
        }

    }
}
