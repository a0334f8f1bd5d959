namespace Elteno.Dxp.Forms.Data.Adapters.Redshift
{
    /// <summary>
    /// An entry of a combo box: the text shown (its DisplayMember) and the value it stands for
    /// (its ValueMember).
    /// </summary>
    internal sealed class ComboBoxItem
    {
        /// <summary>Gets or sets the text shown.</summary>
        public string Text { get; set; }

        /// <summary>Gets or sets the value the entry stands for.</summary>
        public object Value { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return Text;
        }
    }
}
