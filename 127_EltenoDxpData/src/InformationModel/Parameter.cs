/*
 * Describes one parameter in the information model, either tied to a model element by id, named by
 * a parameter id, or composite with child parameters. It converts to and from the SOAP service's
 * Parameter in both directions. Values are parsed with the formatter for the data type, except
 * strings that reference built-in or named parameters, which stay as raw text. It also persists
 * itself through ISerializable with a version gate for the name field. Static helpers find ?name
 * references in expressions and values, detect user-dependent values, classify range-filter
 * expressions and escape backslash, question mark and asterisk in strings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
  /// <summary>
  /// The persistence attributes declare version 37.0 and the name field added in that version; the
  /// serialization constructor and GetObjectData below gate the name field on the same 37.0 check.
  /// </summary>
  [Serializable]
  [PersistenceVersion(37, 0)]
  [PersistenceCompatibilityFieldAdded(37, 0, "name", typeof(string))]
  internal class Parameter : ISerializable
  {
    /// <summary>
    /// All acceptable named parameter text must match this regex
    /// </summary>
    private static string ParameterNameRegex = @"[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*";
    /// <summary>
    /// Matches a ? that is not preceded by a word character, followed by a name and a word
    /// boundary, so in "x = ?region.code" it finds "?region.code", but "a?b" gives no match.
    /// </summary>
    private static string ParameterReferenceSearchRegex = @"(?<!\w)\?" + ParameterNameRegex + @"\b";
    /// <summary>
    /// Anchored at both ends, so the whole string must be a single reference such as "?region";
    /// "?region and x" does not match.
    /// </summary>
    private static string ParameterReferenceEqualityRegex = @"^\?" + ParameterNameRegex + @"$";
    private static string CurrentUser = "current_user";
    private static string CurrentGroups = "current_groups";
    private static string CurrentUserDomain = "current_user_domain";
    private static string CurrentUserPattern = "%current_user%";
    private static string CurrentGroupsPattern = "%current_groups%";
    private static string CurrentUserDomainPattern = "%current_user_domain%";
    /// <summary>
    /// Matches any of the three built-in names in either %name% or ?name form, each not preceded by
    /// a word character, and is used by IsUserDependent.
    /// </summary>
    private static string CurrentUserOrGroupsSearchPattern = @"((?<!\w)%current_user%)|((?<!\w)\?current_user)|((?<!\w)%current_groups%)|((?<!\w)\?current_groups)|((?<!\w)%current_user_domain%)|((?<!\w)\?current_user_domain)";

    private Guid elementId;
    private string parameterId;
    private string description;
    private ExternalDataType dataType;
    private string expression;
    /// <summary>
    /// Holds both single and multiple values: Value reads and writes slot 0, and Values exposes the
    /// whole array.
    /// </summary>
    private object[] values;
    private string promptType;
    private bool nullable;
    /// <summary>
    /// Child parameters; when set and the element id is empty, the parameter counts as composite.
    /// </summary>
    private List<Parameter> parameters;
    private string name;
    /// <summary>
    /// These two prompt types are the ones AllowsMultipleValues reads and writes.
    /// </summary>
    private const string NamedParameterPromptTypeSingleValue = "Value";
    private const string NamedParameterPromptTypeMultipleValues = "Values";

    public Parameter()
    {
      this.dataType = ExternalDataType.Undefined;
    }

    /// <summary>
    /// The values array is cloned, so the copy's array can change independently, but the elements
    /// themselves are shared. The child list is a new list holding the same Parameter instances.
    /// </summary>
    public Parameter(Parameter parameter)
    {
      Robustness.ValidateArgumentNotNull("parameter", parameter);

      this.dataType = parameter.dataType;
      this.description = parameter.description;
      this.elementId = parameter.elementId;
      this.expression = parameter.expression;
      this.nullable = parameter.nullable;
      this.parameterId = parameter.parameterId;
      this.promptType = parameter.promptType;
      this.name = parameter.name;
      if (parameter.values != null)
      {
        this.values = (object[])parameter.values.Clone();
      }
      if (parameter.parameters != null)
      {
        this.parameters = new List<Parameter>(parameter.parameters);
      }
    }

    public string Name
    {
        get { return this.name; }
        set { this.name = value; }
    }

    public Guid ElementId
    {
      get { return this.elementId; }
      // The validation refuses Guid.Empty, so this setter cannot turn a parameter back into a
      // named or composite one; an empty id comes only from the constructors or deserialization.
      set
      {
        Robustness.ValidateArgumentNotEmptyGuid("ElementId", value);
        this.elementId = value;
      }
    }

    public string ParameterId
    {
      get { return this.parameterId; }
      set { this.parameterId = value; }
    }

    public string Description
    {
      get { return this.description; }
      set { this.description = value; }
    }

    public ExternalDataType DataType
    {
      get { return this.dataType; }
      set { this.dataType = value; }
    }

    public string Expression
    {
      get { return this.expression; }
      set { this.expression = value; }
    }

    public object Value
    {
      get
      {
        if (this.values == null)
        {
          return null;
        }
        return this.values[0];
      }
      // Setting null clears all values, and any other value replaces the array with a one-element
      // array, dropping previous extra values.
      set
      {
        if (value == null)
        {
          this.values = null;
        }
        else
        {
          this.values = new object[] { value };
        }
      }
    }

    public object[] Values
    {
      get { return this.values; }
      set { this.values = value; }
    }

    public bool Nullable
    {
      get { return this.nullable; }
      set { this.nullable = value; }
    }

    public string PromptType
    {
      get { return this.promptType; }
      set { this.promptType = value; }
    }

    internal IList<Parameter> Parameters
    {
      get { return this.parameters; }
      set {  this.parameters = CollectionUtilities.ToList(value);}
    }

    [DoNotUseOutsideAssembly]
    internal bool IsNamed
    {
      // Named means no element id but a parameter id; IsComposite uses the same empty-id test with
      // the child list instead.
      get { return this.elementId == Guid.Empty && this.parameterId != null; }
    }

    internal bool IsPromptable
    {
      get { return !String.IsNullOrEmpty(this.promptType); }
    }

    internal bool IsComposite
    {
      get { return this.elementId == Guid.Empty && this.parameters != null; }
    }

    /// <summary>
    /// Two parameters match when both ids agree, with an empty element id matching only an empty
    /// one and a null parameter id matching only null. For example, (Empty, "region") matches
    /// (Empty, "region") but not (Empty, null) or (some id, "region").
    /// </summary>
    internal bool IdEquals(Parameter p)
    {
      if (this.elementId != Guid.Empty)
      {
        if (!this.elementId.Equals(p.elementId))
        {
          return false;
        }
      }
      else if (p.elementId != Guid.Empty)
      {
        return false;
      }
      if (this.parameterId != null)
      {
        if (!this.parameterId.Equals(p.parameterId))
        {
          return false;
        }
      }
      else if (p.parameterId != null)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Find all named parameters in this expression and add them to the input list
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static void FindNamedParameters(string expression, HashSet<string> parameters)
    {
      // Matching ignores case, so "?Region" is found even though the name pattern is written in
      // lowercase letters.
      foreach (Match m in Regex.Matches(expression, ParameterReferenceSearchRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
      {
        // Drops the leading ?, so the set receives "region.code" rather than "?region.code";
        // duplicates collapse because the target is a HashSet.
        var parameterValueWithoutPrefix = m.Value.Substring(1);
        // Exclude client-side builtin parameters
        if (parameterValueWithoutPrefix.Equals(CurrentUser, StringComparison.OrdinalIgnoreCase) ||
          parameterValueWithoutPrefix.Equals(CurrentGroups, StringComparison.OrdinalIgnoreCase) ||
          parameterValueWithoutPrefix.Equals(CurrentUserDomain, StringComparison.OrdinalIgnoreCase))
        {
          continue;
        }
        parameters.Add(parameterValueWithoutPrefix);
      }
    }

    /// <summary>
    /// Only string values are scanned; parsed values such as numbers or dates cannot contain
    /// references and are skipped.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal void FindNamedParameters(HashSet<string> parameters)
    {
      if (null != values)
      {
        foreach (object value in values)
        {
          var stringValue = value as string;
          if (null != stringValue)
          {
            FindNamedParameters(stringValue, parameters);
          }
        }
      }
    }

    /// <summary>
    /// returns true if the verifiable type is a named reference to a builtin client or server parameter
    /// </summary>
    internal static bool IsNamedClientOrServerParameterReference(string value)
    {
      // The three %name% forms must equal the whole value ignoring case; otherwise only a
      // whole-string ?name reference counts.
      if (CurrentUserPattern.Equals(value, StringComparison.InvariantCultureIgnoreCase))
        return true;
      if (CurrentGroupsPattern.Equals(value, StringComparison.InvariantCultureIgnoreCase))
        return true;
      if (CurrentUserDomainPattern.Equals(value, StringComparison.InvariantCultureIgnoreCase))
        return true;

      return Regex.IsMatch(value, ParameterReferenceEqualityRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Used for the range filter, figure out which of the three non-null ranges we have.
    /// </summary>
    internal enum RangeType
    {
      /// <summary>
      /// The range has both a lower and upper bound
      /// </summary>
      Range,
      /// <summary>
      /// The range has just a lower bound
      /// </summary>
      Gte,
      /// <summary>
      /// The range has just an upper bound
      /// </summary>
      Lte,
      /// <summary>
      /// The rule is simply checking for null
      /// </summary>
      IsNull,
      /// <summary>
      /// The rule is unknown or cannot be represented by the filter control
      /// </summary>
      Unknown,
    }

    /// <summary>
    /// Figures out if the parameter is a range filter, and if so, determines which of the three combinations of range filters are supported.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal RangeType GetRangeType()
    {
      // Validates that PromptType is exactly "RangeFilter" before classifying the expression.
      Robustness.Validate(PromptType == "RangeFilter", "Expected a range parameter");
      // Each test compares the whole expression ignoring case, and the variant with "or %Column%
      // is null" maps to the same range type as the one without it. Any other text, including
      // extra spaces, falls through to Unknown.
      if ("%Column% between %Values[0]% and %Values[1]%".Equals(Expression, StringComparison.OrdinalIgnoreCase) ||
        "%Column% between %Values[0]% and %Values[1]% or %Column% is null".Equals(Expression, StringComparison.OrdinalIgnoreCase))
      {
        return RangeType.Range;
      }
      if ("%Column% >= %Value%".Equals(Expression, StringComparison.OrdinalIgnoreCase) ||
        "%Column% >= %Value% or %Column% is null".Equals(Expression, StringComparison.OrdinalIgnoreCase))
      {
        return RangeType.Gte;
      }
      if ("%Column% <= %Value%".Equals(Expression, StringComparison.OrdinalIgnoreCase) ||
        "%Column% <= %Value% or %Column% is null".Equals(Expression, StringComparison.OrdinalIgnoreCase))
      {
        return RangeType.Lte;
      }
      if ("%Column% is null".Equals(Expression, StringComparison.OrdinalIgnoreCase))
      {
        return RangeType.IsNull;
      }

      return RangeType.Unknown;
    }

    /// <summary>
    /// Finds out if the current range filter definition has a %Column% is null-rule in the expression
    /// </summary>
    /// <returns>true if the expression has at least one %Column% is null-rule</returns>
    internal bool GetIncludeNull()
    {
      // Because this only checks the ending, the bare expression "%Column% is null" also counts as
      // including null.
      return !String.IsNullOrEmpty(this.Expression) && this.Expression.EndsWith("%Column% is null", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Get the prompt parameter name from a client parameter reference (string starting with ?). E.g. if value is ?parameter_name, it returns parameter_name.
    /// </summary>
    internal static bool TryGetNameFromNamedClientParameterReference(string reference, out string name)
    {
      // The regex ignores case, but the built-in check below compares exactly, so "?current_user"
      // is rejected while "?Current_User" returns true with the name "Current_User".
      if (!Regex.IsMatch(reference, ParameterReferenceEqualityRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
      {
        name = null;
        return false;
      }

      var value = reference.Substring(1);
      if (value == CurrentUser || value == CurrentGroups || value == CurrentUserDomain)
      {
        name = null;
        return false;
      }

      name = value;
      return true;
    }

    internal static Parameter CreateDefaultNamedParameterDefinition(string parameterName)
    {
      Robustness.ValidateArgumentNotNullOrEmptyString("parameterName", parameterName);

      // The element id stays Guid.Empty and parameterId is set, so the result counts as named,
      // takes a single string value and is promptable.
      return new Parameter
               {
                 parameterId = parameterName,
                 DataType = ExternalDataType.String,
                 PromptType = NamedParameterPromptTypeSingleValue
               };
    }

    internal bool AllowsMultipleValues
    {
      // Ordinal comparison against "Values"; any other prompt type, including null, reads as
      // false. Setting the property overwrites the existing prompt type.
      get { return NamedParameterPromptTypeMultipleValues == promptType; }
      set { this.promptType = value ? NamedParameterPromptTypeMultipleValues : NamedParameterPromptTypeSingleValue; }
    }

    [DoNotUseOutsideAssembly]
    internal bool IsUserDependent()
    {
      if (null != values)
      {
        foreach (object value in values)
        {
          var stringValue = value as string;
          if (null != stringValue && IsUserDependent(stringValue))
          {
            return true;
          }
        }
      }

      return false;
    }

    [DoNotUseOutsideAssembly]
    internal static bool IsUserDependent(string value)
    {
      // Any occurrence anywhere in the string counts, for example "%current_user%@x" or "a
      // ?current_groups".
      return Regex.IsMatch(value, CurrentUserOrGroupsSearchPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// When used in the context of library dependencies, this function tracks dependencies from named definitions
    /// </summary>
    public void AddLibraryDependencies(HashSet<Guid> dependencies)
    {
      // The element id is added even when it is Guid.Empty, and children are visited recursively
      // so nested definitions contribute their ids too.
      dependencies.Add(this.elementId);
      if (null != parameters)
      {
        foreach (var p in parameters)
        {
          p.AddLibraryDependencies(dependencies);
        }
      }
    }

    [DoNotUseOutsideAssembly]
    internal static Parameter FindMatchingParameter(Parameter parameter, IList<Parameter> parameters)
    {
      if (parameters == null)
      {
        return null;
      }
      foreach (Parameter p in parameters)
      {
        if (parameter.IdEquals(p))
        {
          return p;
        }
      }
      return null;
    }

    /// <summary>
    /// Escape string value to be unambiguously transferable as a parameter value
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static string EscapeStringValue(string value)
    {
      if (null != value)
      {
        //Prefix instances of any escapable character with a backslash
        value = Regex.Replace(value, @"(\\|\?|\*)", @"\$1");
      }
      return value;
    }

    [DoNotUseOutsideAssembly]
    internal static string UnescapeStringValue(string value)
    {
      if (null != value)
      {
        //Replace occurrences of escaped characters with just the unescaped character
        value = Regex.Replace(value, @"\\(\\|\?|\*)", @"$1");
      }
      return value;
    }

    [DoNotUseOutsideAssembly]
    internal Parameter(Services.ZalviniaSoapServices.Parameter parameter)
    {
      // If the response does not specify a data type, we will initially
      // set the data type to Undefined.
      if (parameter.dataType == null)
      {
        this.dataType = ExternalDataType.Undefined;
      }
      else
      {
        this.dataType = DataTypes.ConvertToDataSourceDataType(parameter.dataType);
      }

      if (null != parameter.values)
      {
        // Slots whose text fails to parse are left at their default null, because the
        // FormatException below is caught and the loop moves on.
        this.values = new object[parameter.values.Length];

        for (int i = 0; i < this.values.Length; ++i)
        {
          try
          {
            if (null == parameter.values[i])
            {
              this.values[i] = null;
              continue;
            }

            var value = parameter.values[i];
            // References to built-in or named parameters cannot be parsed as the declared type, so
            // they are kept as raw strings; ToInternalParameterDefinition later passes such
            // strings back unchanged.
            if (IsNamedClientOrServerParameterReference(value))
            {
              this.values[i] = value;
            }
            else
            {
              // Uses the formatter for the data type set above, so a numeric parameter turns "42"
              // into a parsed number rather than keeping the text.
              this.values[i] = DataTypes.GetInternalFormatter(this.dataType).Parse(value);
            }
          }
          catch (FormatException)
          {
            // This may happen.
          }
        }
      }

      this.description = parameter.description;
      this.elementId = GuidConverter.Convert(parameter.elementId);
      this.expression = parameter.expression;
      this.nullable = parameter.nullable;
      // The name field is neither read here nor written by ToInternalParameterDefinition, so it
      // does not travel through the service conversion.
      this.parameterId = parameter.parameterId;
      this.promptType = parameter.promptType;
      if (parameter.parameters != null)
      {
        this.parameters = new List<Parameter>();
        foreach (Services.ZalviniaSoapServices.Parameter p in parameter.parameters)
        {
          // Children are converted recursively through this same constructor.
          this.parameters.Add(new Parameter(p));
        }
      }
    }

    [DoNotUseOutsideAssembly]
    internal Services.ZalviniaSoapServices.Parameter ToInternalParameterDefinition()
    {
      Services.ZalviniaSoapServices.Parameter parameter = new Services.ZalviniaSoapServices.Parameter();

      // Mirrors the constructor's rule: Undefined goes out as a null data type.
      if (this.dataType == ExternalDataType.Undefined)
      {
        parameter.dataType = null;
      }
      else
      {
        parameter.dataType = DataTypes.Convert(this.dataType);
      }

      // A null or empty values array leaves the outgoing values unset.
      if (this.values != null && this.values.Length > 0)
      {
        parameter.values = new string[this.values.Length];

        IDataFormatter formatter = DataTypes.GetInternalFormatter(this.dataType);
        for (int i = 0; i < parameter.values.Length; ++i)
        {
          if (null == this.values[i])
          {
            parameter.values[i] = null;
            continue;
          }

          // Strings are sent without formatting, which covers both parameter references and values
          // already held as text; other objects are formatted with the data type's formatter.
          string maybeStringValue = values[i] as string;

          //If the value is a string, assume it's already been formatted that way.
          if (null != maybeStringValue)
          {
            parameter.values[i] = maybeStringValue;
          }
          else
          {
            parameter.values[i] = formatter.Format(this.values[i]);
          }
        }
      }

      parameter.description = this.description;
      parameter.elementId = GuidConverter.Convert(this.elementId);
      parameter.expression = this.expression;
      parameter.nullable = this.nullable;
      parameter.parameterId = this.parameterId;
      parameter.promptType = this.promptType;
      if (parameters != null)
      {
        List<Services.ZalviniaSoapServices.Parameter> list = new List<Services.ZalviniaSoapServices.Parameter>();
        foreach (Parameter p in parameters)
        {
          list.Add(p.ToInternalParameterDefinition());
        }

        parameter.parameters = list.ToArray();
      }

      return parameter;
    }

    private Parameter(SerializationInfo info, StreamingContext context)
    {
      // The persisted version decides below whether the name field exists in the stream.
      var serializedVersion = context.GetPersistedVersion(info, typeof(Parameter));
      var redirector = LibraryEntryRedirector.GetRedirector(context);
      this.dataType = (ExternalDataType)info.GetValue("dataType", typeof(ExternalDataType));
      // The stored element id is passed through the context's redirector, so a library entry that
      // has been remapped resolves to its current id.
      this.elementId = redirector.Redirect((Guid)info.GetValue("elementId", typeof(Guid)));
      this.parameterId = info.GetString("parameterId");
      this.description = info.GetString("description");
      this.expression = info.GetString("expression");
      this.values = (object[])info.GetValue("values", typeof(object[]));
      this.promptType = info.GetString("promptType");
      this.nullable = info.GetBoolean("nullable");
      this.parameters = (List<Parameter>)info.GetValue("parameters", typeof(List<Parameter>));
      // Streams written before 37.0 have no name entry, so name stays null for them.
      if (serializedVersion.GreaterThanOrEqual(37, 0))
      {
        this.name = info.GetString("name");            
      }
    }

    /// <summary>
    /// GetObjectData is a custom serialization solution that gives the
    /// developer full control over both the fields serialized and the
    /// values given to the fields upon deserialization.
    /// </summary>
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("elementId", this.elementId);
      info.AddValue("parameterId", this.parameterId);
      info.AddValue("description", this.description);
      info.AddValue("dataType", this.dataType);
      info.AddValue("expression", this.expression);
      info.AddValue("values", this.values);
      info.AddValue("promptType", this.promptType);
      info.AddValue("nullable", this.nullable);
      info.AddValue("parameters", this.parameters);

      // Name is written only when persisting at 37.0 or later, matching the read-side check in the
      // serialization constructor.
      if (context.GetPersistingVersion().IsGreaterThanOrEqual(37, 0))
      {
        info.AddValue("name", this.name);    
      }

    }

  }
}
