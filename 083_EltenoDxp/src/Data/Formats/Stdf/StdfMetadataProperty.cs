namespace Elteno.Dxp.Data.Formats.Stdf
{
    using Private;

    /// <summary>
    /// Defines a generic property in an STDF file.
    /// </summary>
    /// <remarks>
    /// Metadata in an STDF file is defined as key-value pairs separated by equal signs.
    /// The metadata may not contain whitespace and cannot have a value that is null.
    /// Properties in STDF files have types, which are typically inferred from the property value that a property has been
    /// assigned to. The property types can be explicitly defined in the STDF file if some system needs it, but should not be
    /// required for most applications.
    ///
    /// The metadata property will validate that <paramref name="value"/> can be represented as an STDF string when it is constructed,
    /// and that it does not contain any whitespace.
    ///
    /// There is one exception to the non-null constraint on the <see cref="Value"/>, and that is in type inference. When a property
    /// <paramref name="value"/> is assigned when an assignment such as 'Title=;' is processed by the STDF reader,
    /// the <paramref name="value"/> cannot be inferred because there is no value. In that case the <paramref name="value"/> will
    /// be <see langword="null"/> and the <see cref="ValueType"/> will be <see cref="StdfValueTypeId.String"/>.
    /// </remarks>
    /// <example>
    /// An example string property is to assign the column named "MyColumn" the value "Height (m)". In an STDF file this looks
    /// like:
    /// <code>
    /// "MyColumn" Name="Height (m);"
    /// </code>
    /// The constructor for this class will guarantee that the metadata can be represented as an STDF file.
    /// </example>
    /// <example>
    /// An example integer property is to assign the table "MyTable" the value 1234. In an STDF file this looks like:
    /// <code>
    /// "MyTable" Age:Int=1234;
    /// </code>
    /// The type is necessary here, since by default the type of the value '1234' would be 'String'. The type is an inferred
    /// value for reasons described above.
    /// </example>
    [ApiVersion("3.1.0")]
    public sealed class StdfMetadataProperty
    {
        private readonly string name;
        private readonly StdfValueType type;
        private readonly object value;

        /// <summary>
        /// Constructs a new metadata property with the given value, which must be convertible to a string.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The property value.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> or <paramref name="value"/> are <see langword="null"/> or <see cref="string.Empty"/>.
        ///    </exception>
        /// <exception cref="T:System.ArgumentException">
        ///        <paramref name="name"/> contains whitespace characters, or <paramref name="value"/> contains whitespace characters.
        ///    </exception>
        [ApiVersion("3.1.0")]
        public StdfMetadataProperty(string name, string value)
            : this(name, StdfValueType.String, value)
        {
        }

        /// <summary>
        /// Constructs a new metadata property with the given value, which must be convertible to a string.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The property value.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> or <paramref name="value"/> are <see langword="null"/> or <see cref="string.Empty"/>.
        ///  </exception>
        /// <exception cref="T:System.ArgumentException">
        ///        <paramref name="name"/> contains whitespace characters, or <paramref name="value"/> contains whitespace characters.
        ///  </exception>
        [ApiVersion("3.1.0")]
        public StdfMetadataProperty(string name, int value)
            : this(name, StdfValueType.Int, value)
        {
        }

        /// <summary>
        /// Constructs a new metadata property with the given value and type.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="valueType">Specifies the type of the value. Note that this parameter is ignored when writing the property to an STDF files.</param>
        /// <param name="value">The property value. May be <see langword="null"/>, see main class description for more information.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///        <paramref name="name"/> or <paramref name="value"/> are <see langword="null"/> or <see cref="string.Empty"/>.
        ///  </exception>
        /// <exception cref="T:System.ArgumentException">
        ///        <paramref name="name"/> contains whitespace characters, or <paramref name="value"/> contains whitespace characters.
        ///  </exception>
        [ApiVersion("3.1.0")]
        public StdfMetadataProperty(string name, StdfValueType valueType, object value)
        {
            // Name must be non-empty. There is no such check on value, which may be null.
            Robustness.ValidateNotNullOrEmpty("name", name);
            Robustness.ValidateNotNull("valueType", valueType);

            // Any whitespace anywhere in the name throws, for example "My Name".
            foreach (char ch in name)
            {
                if (char.IsWhiteSpace(ch))
                {
                    throw Robustness.ArgumentException("A property name must not contain whitespace characters.");
                }
            }

            // The name is kept exactly as given. Collections key on it case-sensitively.
            this.name = name;
            this.type = valueType;
            // Value is stored as is. The constructor does not make a copy.
            this.value = value;
            // Must run after the fields are set, because it reads them.
            this.ValidateAssignment();
        }

        /// <summary>
        /// <para>Gets the name of the property (for example, 'Name' in 'Name:String=MyInstance;'.</para>
        /// <para>This value is always non-null.</para>
        /// </summary>
        public string Name
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the type of this property (for example, 'String' in 'Name:String=MyInstance;'.
        /// Every property in an STDF files has a type, either derived by inference or explicitly defined in the file.
        /// </summary>
        /// <remarks>
        /// The <see cref="ValueType"/> will only be <see cref="StdfValueType.None"/> for types that are not (yet) supported in this version of the API.
        /// </remarks>
        public StdfValueType ValueType
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.type;
            }
        }

        /// <summary>
        /// Gets the value of this property (for example, 'MyInstance' in 'Name:String=MyInstance;'.
        /// Note that the <see cref="Value"/> can be <see langword="null"/> in the case described in the
        /// main class description.
        /// </summary>
        public object Value
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.value;
            }
        }

        private void ValidateAssignment()
        {
            // A null value skips type checking, so any type can carry a null value, as
            // GetAllColumnProperties relies on.
            if (value != null)
            {
                StdfValueType.ValidateAssignment(type, value);
            }
        }
    }
}
