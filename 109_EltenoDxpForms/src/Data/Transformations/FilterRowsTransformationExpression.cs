/*
 * Expression editor model for a row-filter transformation: the expression is checked against the
 * transformation's input view and is kept only if it evaluates to Boolean. The base class gets a
 * loading-view table over the transformation input as its source table, and the type-check context
 * is built from services of the same import context. Preprocessor syntax and property editing are
 * switched off, and the expression may not be empty or a bare column name. Validate rejects a
 * non-Boolean result with a localized user message, and Execute stores the accepted text on the
 * transformation.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Data.Ncfe;
using Settings = Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.Settings;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
  [DoNotUseOutsideAssembly]
  internal class FilterRowsTransformationExpression : ExpressionBase
  {
    private readonly TransformationPromptModel<FilterRowsTransformation> model;

    public override bool AllowsPreProcessorSyntax
    {
      get
      {
        return false;
      }
    }

    public override bool AllowPropertyEditing
    {
      get
      {
        return false;
      }
    }

    public FilterRowsTransformationExpression(TransformationPromptModel<FilterRowsTransformation> model) : base(Create(model), false, string.Empty)
    {
      this.model = model;
      this.AllowEmptyExpression = false;
      this.AllowColumnName = false;
      // Type checking runs against the input view's metadata, so column references resolve to the
      // transformation's input rather than its output.
      this.TypeCheckContext = new QualifiedTypeCheckContext(model.InputMeta.View, (IDataPropertyRegistry) model.ImportContext.GetService<IDataPropertyRegistry>(), (GlobalMethodRegistry) model.ImportContext.GetService<GlobalMethodRegistry>(), (CxxSession) model.ImportContext.GetService<CxxSession>());
    }

    private static LoadingViewTable Create(TransformationPromptModel<FilterRowsTransformation> model)
    {
      return new LoadingViewTable(model.TransformationView.Input, model.InputMeta, (GlobalMethodRegistry) model.ImportContext.GetService<GlobalMethodRegistry>(), (IDataPropertyRegistry) model.ImportContext.GetService<IDataPropertyRegistry>(), (IMethodRegistry) model.ImportContext.GetService<LicensedMethodRegistry>(), (CxxSession) model.ImportContext.GetService<CxxSession>(), model.ImportContext.PromptService);
    }

    public override bool IsValidResultName(string testName)
    {
      // Every name is accepted, because this expression creates no named result column.
      return true;
    }

    protected override void Validate()
    {
      string str = this.Expression.Trim();
      // A blank expression returns at once and skips base.Validate as well.
      if (string.IsNullOrEmpty(str))
        return;
      // The text is parsed as a where-clause and its column names are qualified with the source
      // table name before type checking.
      ColumnExpressionParsed columnExpressionParsed = ExpressionTransformation.ValidateWhereClauseExpression(str).QualifyNames(this.SourceTable.Name);
      Settings settings = new Settings(true, false, false, true);
      ColumnExpressionTypeChecked expressionTypeChecked = columnExpressionParsed.CreateTypecheckedExpression(this.TypeCheckContext, this.SourceTable.Name, settings);
      // Only a Boolean result can decide whether a row is kept; any other type is rejected with
      // the found type and Boolean in the message.
      if (expressionTypeChecked.ReturnType.DataType != DataType.Boolean)
      {
        ExpressionException exception = new ExpressionException("Expression must be boolean.");
        string userMessageTemplate = Localization.FormatInvariant(Elteno.Dxp.Data.Properties.Resources.WrongExpressionTypeOneTypeAllowed, (object) expressionTypeChecked.ReturnType.DataType, (object) DataType.Boolean);
        ExceptionHelper.SetUserMessage<ExpressionException>(exception, userMessageTemplate, true);
        throw exception;
      }
      base.Validate();
    }

    protected override void Execute()
    {
      // The untrimmed text is stored, even though validation worked on the trimmed form.
      this.model.Transformation.Expression = this.Expression;
    }

    internal override bool IsPreprocessorEntitiesUsed()
    {
      // Parses the trimmed text again on each call instead of reusing the result of validation.
      return ColumnExpressionParsed.Create(this.Expression.Trim()).IsPreprocessorEntitiesUsed;
    }
  }
}
