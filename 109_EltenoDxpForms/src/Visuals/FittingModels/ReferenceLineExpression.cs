using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Settings = Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.Settings;

namespace Elteno.Dxp.Forms.Visuals.FittingModels
{
	/// <summary>
	/// The custom expression of a reference line, edited in the expression dialog: it is
	/// evaluated on the view of the visualization and must give a value that can be placed on
	/// the axis the line crosses (a number, or a value of the axis's own data type).
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ReferenceLineExpression : ExpressionBase
	{
		private readonly LicenseManager licenseManager;
		private readonly string axisName;
		private readonly DataType axisDataType;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReferenceLineExpression"/> class.
		/// </summary>
		/// <param name="view">The view of the visualization that the expression is evaluated on.</param>
		/// <param name="licenseManager">Checks that the functions used are licensed; may be null.</param>
		/// <param name="axisName">The name of the axis that the line is placed on.</param>
		/// <param name="axisDataType">The data type of that axis.</param>
		public ReferenceLineExpression(IDataTable view, LicenseManager licenseManager, string axisName, DataType axisDataType)
			: base(view, false, string.Empty)
		{
			this.licenseManager = licenseManager;
			this.axisName = axisName;
			this.axisDataType = axisDataType;
			AllowEmptyExpression = false;
		}

		/// <summary>
		/// Nothing runs here: the dialog that owns the line reads <see cref="ExpressionBase.Expression"/> back.
		/// </summary>
		protected override void Execute()
		{
		}

		internal override bool IsPreprocessorEntitiesUsed()
		{
			return ColumnExpressionParsed.Create(Expression, PreprocessorContext.FromTable(SourceTable)).IsPreprocessorEntitiesUsed;
		}

		protected override void Validate()
		{
			ColumnExpressionParsed parsed = ColumnExpressionParsed.Create(Expression, PreprocessorContext.FromTable(SourceTable));
			if (!parsed.IsValid)
			{
				throw parsed.ParseException;
			}

			var typed = parsed.QualifyNames(SourceTable.Name).CreateTypecheckedExpression(TypeCheckContext, SourceTable.Name, new Settings(true, false, false, false));
			if (this.licenseManager != null)
			{
				typed.ValidateLicenses(this.licenseManager);
			}

			DataType dataType = typed.ReturnType.DataType;
			if (!dataType.IsNumeric && dataType != this.axisDataType)
			{
				throw ExceptionHelper.SetUserMessage(
					new ExpressionException("The expression does not give a value for the axis."),
					Localization.Format("The expression must give a number or a value of type {0} for the {1} axis.", this.axisDataType, this.axisName));
			}
		}
	}
}
