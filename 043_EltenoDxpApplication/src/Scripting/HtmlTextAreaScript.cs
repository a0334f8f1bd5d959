using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;
using NotNullAttribute = Elteno.Dxp.Internal.JetBrainsAnnotations.NotNullAttribute;

namespace Elteno.Dxp.Application.Scripting
{
  /// <summary>
  /// Represents a script that can be used by the HtmlTextArea.
  /// </summary>
  [ApiVersion("12.0.0")]
  public sealed class HtmlTextAreaScript
  {
    private readonly ScriptDefinition scriptDefinition;
    private readonly Dictionary<string, string> parameterValues;

    /// <summary>
    /// Initializes a new instance of the <see cref="HtmlTextAreaScript"/> class for the specified 
    /// <paramref name="scriptDefinition"/> and with the specified parameter values.
    /// </summary>
    /// <param name="scriptDefinition">Script definition that this script represents.</param>
    /// <param name="parameterValues">Input parameter values.</param>
    /// <exception cref="ArgumentException">Thrown if HtmlTextAreaScript does not support the script definitions
    /// language or if the parameterValues.Keys does not equals the scriptDefinition's parameter names.</exception>
    [ApiVersion("12.0.0")]
    public HtmlTextAreaScript([NotNull] ScriptDefinition scriptDefinition, [NotNull] IDictionary<string, string> parameterValues)
    {
      // The script language is checked before the parameters, so a non-JavaScript script is
      // rejected whatever its parameters.
      if (!Equals(scriptDefinition.Language, ScriptLanguage.JavaScript))
      {
        throw ExceptionHelper.Argument("Only JavaScript scripts are supported by HtmlTextAreas.");
      }
      // Every supplied key must name a declared parameter; all unknown keys are reported together
      // in one message.
      if (parameterValues.Keys.Any(k => !scriptDefinition.Parameters.HasParameterWithName(k)))
      {
        var nonExistentKeys = string.Join(", ", parameterValues.Keys.Where(k => !scriptDefinition.Parameters.HasParameterWithName(k)));
        throw ExceptionHelper.Argument("Parameters {0} do not exist in the ScriptDefinition object.", nonExistentKeys);
      }
      // Every declared parameter must also be given a value, so the keys match the declared names
      // exactly in both directions.
      if (scriptDefinition.Parameters.Any(p => !parameterValues.ContainsKey(p.Name)))
      {
        var missingKeys = string.Join(", ", scriptDefinition.Parameters.Where(p => !parameterValues.ContainsKey(p.Name)).Select(p => p.Name));
        throw ExceptionHelper.Argument("Parameters {0} do not exist in the ScriptDefinition object.", missingKeys);

      }
      this.scriptDefinition = scriptDefinition;
      // The values are copied so later changes to the caller's dictionary do not affect this
      // instance.
      this.parameterValues = new Dictionary<string, string>(parameterValues);
    }

    /// <summary>
    /// Gets the script being used for this object.
    /// </summary>
    /// <value>The script.</value>
    public ScriptDefinition ScriptDefinition
    {
      [ApiVersion("12.0.0")]
      get { return scriptDefinition; }
    }

    /// <summary>
    /// Gets the parameter values.
    /// </summary>
    /// <value>The parameter values.</value>
    public IDictionary<string, string> ParameterValues
    {
      // Returns a fresh copy on each call, so callers cannot change the stored values.
      [ApiVersion("12.0.0")]
      get { return new Dictionary<string, string>(parameterValues); }
    }

    /// <summary>
    /// Determines whether the specified <see cref="object"/> is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
    /// <returns><c>true</c> if equals.</returns> 
    [ApiVersion("12.0.0")]
    public override bool Equals(object obj)
    {
      var other = obj as HtmlTextAreaScript;
      if (other == null)
      {
        return false;
      }
      // This is a reference comparison, since the type does not overload the equality operator.
      if (this == other)
      {
        return true;
      }
      // Scripts count as equal when their definitions are equivalent, even if they are different
      // instances.
      if (!ScriptDefinition.IsEquivalentTo(other.ScriptDefinition))
      {
        return false;
      }

      // Equal counts plus every key found with an equal value means the two dictionaries hold the
      // same pairs.
      if (parameterValues.Count != other.parameterValues.Count)
      {
        return false;
      }
      foreach (var parameterValue in parameterValues)
      {
        string otherParameterValue;
        if (!other.parameterValues.TryGetValue(parameterValue.Key, out otherParameterValue)
            || otherParameterValue != parameterValue.Value)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Returns a hash code for this instance.
    /// </summary>
    /// <returns>Hash code</returns> 
    [ApiVersion("12.0.0")]
    public override int GetHashCode()
    {
      var hashCode = ScriptDefinition.GetEquivalenceHashCode();
      // Keys are sorted first so that equal dictionaries give the same hash whatever their
      // insertion order.
      foreach (var parameterValue in parameterValues.OrderBy(s => s.Key))
      {
        // Multiplication wraps on overflow, because the code is not in a checked context, and a
        // zero factor makes the result zero; the hash stays consistent with Equals, which is all
        // it needs.
        hashCode = hashCode * 486187739 * parameterValue.Key.GetHashCodeOrdinal();
        hashCode = hashCode * 486187739 * parameterValue.Value.GetHashCodeOrdinal();
      }
      return hashCode;
    }
  }
}
