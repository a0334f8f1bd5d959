namespace Elteno.Dxp.Data.Cxx;

/// <summary>
/// Helper class representing a method call dependency between aggregations
/// </summary>
internal class CxxAggregationDependency
{

  /// <summary>
  /// Initializes a new instance of the <see cref="CxxAggregationDependency"/> class.
  /// </summary>
  /// <param name="methodName">Name of the method.</param>
  /// <param name="resultType">Type of the result.</param>
  /// <param name="argumentIndex">Index of the argument.</param>
  public CxxAggregationDependency(string methodName, CxxDataType resultType, int argumentIndex)
  {
    // Values are stored as given; no argument is checked, so methodName may be null and
    // argumentIndex may be negative.
    MethodName = methodName;
    // The setters are private, so a dependency never changes after it is built.
    ResultType = resultType;
    ArgumentIndex = argumentIndex;
  }

  /// <summary>
  /// Gets the name of the method.
  /// </summary>
  /// <value>
  /// The name of the method.
  /// </value>
  public string MethodName { get; private set; }

  /// <summary>
  /// Gets the type of the result.
  /// </summary>
  /// <value>
  /// The type of the result.
  /// </value>
  public CxxDataType ResultType { get; private set; }

  /// <summary>
  /// Gets the index of the argument.
  /// </summary>
  /// <value>
  /// The index of the argument.
  /// </value>
  public int ArgumentIndex { get; private set; }
}
