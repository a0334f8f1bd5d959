namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PropertiesPopout
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using Elteno.Dxp.Application.Scripting;
	using Elteno.Dxp.Application.SyntaxHighlight;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Application.Visuals.ConditionalColoring;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Computations;
	using Elteno.Dxp.Data.Cxx;
	using Elteno.Dxp.Data.DataProperties;
	using Elteno.Dxp.Data.Exceptions;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Data.Formatters;
	using Elteno.Dxp.Data.Rules;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Utilities;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Services;
	using Elteno.Dxp.Web.Controls;

	/// <summary>
	/// A wrapper for the value picker web control
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	class ValuePickerWebControl : WebControlBase, IValuePicker
	{
		/// <summary>
		/// The model owns the picker state; this control only relays client callbacks to it and
		/// pushes bundles back to the client.
		/// </summary>
		private readonly ValuePickerModel valuePickerModel;
		private IRuleCollection rules;

		private JsonBundle intelisenseArgs;
		private bool showQuickPicker;
		/// <summary>
		/// Both flags must be true for the client to show the value as valid; internalEval comes
		/// from the model's QuickEval, externalEval from the caller.
		/// </summary>
		private bool internalEval = true;
		private bool externalEval = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValuePickerWebControl"/> class.
		/// </summary>
		internal ValuePickerWebControl()
		{
			this.valuePickerModel = new ValuePickerModel();
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is visible.
		/// </summary>
		/// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
		public bool IsVisible { get; set; }

		/// <summary>
		/// Gets or sets the expression mode. Affects the context in which the expression is validated.
		/// </summary>
		public RuleExpressionMode ExpressionMode { get; set; }

		/// <summary>
		/// Gets or sets the picker mode.
		/// </summary>
		public PickerMode PickerMode
		{
			get => this.valuePickerModel.PickerMode;
			set => this.valuePickerModel.PickerMode = value;
		}

		bool IValuePicker.Visible
		{
			get => this.IsVisible;

			set => this.IsVisible = value;
		}

		/// <summary>
		/// Sets a value indicating whether the quick picker should be available.
		/// </summary>
		public bool ShowQuickPicker
		{
			set => this.showQuickPicker = value;
		}

		/// <summary>
		/// Gets or sets a value indicating whether the value is valid according to an external evaluation.
		/// </summary>
		public bool ExternalEval
		{
			get => this.externalEval;

			set => this.externalEval = value;
		}

		/// <summary>
		/// Initializes the picker with rules
		/// </summary>
		/// <param name="rules">The rules.</param>
		/// <param name="ruleTypePerRule">whether rules have individual rule types</param>
		/// <param name="ruleType">the default rule type for rules</param>
		internal void Initialize(IRuleCollection rules, bool ruleTypePerRule, ColorRuleType ruleType)
		{
			// Re-initializing clears any earlier external rejection so a fresh rule set starts out
			// valid.
			this.externalEval = true;
			this.valuePickerModel.Initialize(rules, ruleTypePerRule, ruleType);
			this.rules = rules;
		}

		/// <summary>
		/// Sets the content.
		/// </summary>
		/// <param name="keeper">The keeper.</param>
		/// <param name="key">The key.</param>
		internal void SetContent(ConditionValueKeeper keeper, ICategoryKey key)
		{
			this.valuePickerModel.SetContent(keeper, key);
			this.UpdatePicker();
		}

		/// <summary>
		/// Sets the content.
		/// </summary>
		/// <param name="type">The condition value type.</param>
		/// <param name="content">The content.</param>
		/// <param name="expression">The expression.</param>
		internal void SetContent(ConditionValueType type, string content, string expression)
		{
			this.valuePickerModel.SetContent(type, content, expression);
			this.UpdatePicker();
		}

		/// <summary>
		/// Applies the action core.
		/// </summary>
		/// <param name="callbackIdentifier">The callback identifier.</param>
		/// <param name="arguments">The arguments.</param>
		/// <returns>True if applied; otherwise, false.</returns>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			// Typing a value re-runs the quick evaluation and resets the external result, then
			// refreshes only the OK state and error, not the whole picker.
			if (callbackIdentifier.EqualsOrdinal("setValue"))
			{
				this.valuePickerModel.Value = arguments;
				this.internalEval = this.valuePickerModel.QuickEval();
				this.externalEval = true;
				this.SetOkEnabledAndError();
				return true;
			}

			if (callbackIdentifier.EqualsOrdinal("selectQuickItem"))
			{
				// An unparsable item name is ignored but still reported as handled, so it never
				// reaches the base class.
				if (Enum.TryParse(arguments, out QuickPickItem menuItem))
				{
					this.valuePickerModel.SelectQuickMenuitem(menuItem);
					// Only the expression entry asks the client to open the expressions dialog
					// right away.
					bool popExpressionsDialog = menuItem == QuickPickItem.CustomExpression;
					this.UpdatePicker(popExpressionsDialog);
				}

				return true;
			}

			if (callbackIdentifier.EqualsOrdinal("provideIntellisense"))
			{
				// Arguments are stored in a field because GetIntellisense runs later, when the
				// enqueued script is rendered.
				this.intelisenseArgs = JsonBundle.Deserialize(arguments);
				// the intellicense detection normally wants to run on the application thread, but should be fine to run on the calling thread.
				using (new DataViewEvaluationOnApplicationThreadSuppression())
				{
					this.EnqueueScript(
						"intellisense",
						this.GetIntellisense
					);
				}

				return true;
			}

			if (callbackIdentifier.EqualsOrdinal("ValidateAndSetExpression"))
			{
				// Without a document node there is no context to resolve services from, so the
				// request is swallowed without sending a result.
				var documentNode = this.rules as DocumentNode;
				if (documentNode == null)
				{
					return true;
				}

				//fake this to make the expression allow PlaceholderColumn
				this.rules.IsRequestingColorColumn = true;
				PlaceHolderColumn placeholderColumn = documentNode.Context.GetService<IRuleHost>().PlaceHolderColumn;
				var plotDataModel = documentNode.Context.GetService<PlotDataModel>();

				var controller = new RuleExpressionController(
					this.rules,
					null,
					placeholderColumn,
					this.ExpressionMode,
					null);

				if (!controller.GetFilteredDataTable(plotDataModel, false, placeholderColumn, out var dataTable))
				{
					return true;
				}

				// The result starts out invalid with an empty message; only a successful Validate
				// turns it valid and stores the expression.
				var json = JsonBundle.Deserialize(arguments);
				var retVal = new JsonBundle();
				retVal["controlId"] = this.Id;
				retVal["valid"] = false;
				retVal["message"] = string.Empty;
				try
				{
					string expression = json.GetString("expression", null);
					// Validate reports failure by throwing ExpressionException; any other
					// exception propagates and leaves IsRequestingColorColumn set.
					controller.Validate(expression, dataTable);

					retVal["valid"] = true;
					this.valuePickerModel.Expression = expression;
					this.valuePickerModel.DisplayName = expression;
				}
				catch (ExpressionException e)
				{
					retVal["message"] = ExceptionHelper.GetUserMessage(e);
				}

				this.rules.IsRequestingColorColumn = false;

				this.EnqueueScript("closeCustomExpression", (sb) =>
				{
					sb.AppendFormat("Elteno.Visuals.ValuePicker.handleExpressionResult({0});", retVal.ToJson());
				});

				this.UpdatePicker();
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		/// <summary>
		/// Gets the bundle.
		/// </summary>
		/// <returns>A <see cref="JsonBundle"/></returns>
		internal JsonBundle GetBundle(bool popExpressionsDialog = false)
		{
			if (!this.IsVisible)
			{
				return null;
			}

			// QuickEval is re-run on every bundle, so internalEval always reflects the model's
			// current value when sent.
			this.internalEval = this.valuePickerModel.QuickEval();

			// The value is editable only when the configured picker mode equals the model's
			// value-picker mode; otherwise the read-only label is shown.
			bool editable = this.valuePickerModel.PickerMode == this.valuePickerModel.ValuePickerMode;
			bool showEditButton = this.valuePickerModel.PickerMode == PickerMode.Numeric;
			bool showPercentButton = this.valuePickerModel.PickerMode == PickerMode.Percent;
			bool showPercentileButton = this.valuePickerModel.PickerMode == PickerMode.Percentile;

			JsonBundle retVal = new JsonBundle();
			retVal.Add("controlId", this.Id);
			retVal.Add("editable", editable);
			retVal.Add("showEditButton", showEditButton);
			retVal.Add("showPercentButton", showPercentButton);
			retVal.Add("showPercentileButton", showPercentileButton);
			retVal.Add("validValue", this.internalEval && this.ExternalEval);
			retVal.Add("pickerMode", this.valuePickerModel.PickerMode.ToString());

			if (showEditButton)
			{
				// An expression with no display name falls back to the localized edit-expression
				// prompt.
				string displayName = string.IsNullOrEmpty(this.valuePickerModel.DisplayName) ?
					WebControlResources.RuleBuilder_EditExpressionDotDotDot : this.valuePickerModel.DisplayName;
				retVal.Add("isExpression", true);
				retVal.Add("value", string.Empty);
				retVal.Add("expression", this.valuePickerModel.Expression);
				retVal.Add("expressionDisplayName", displayName);
				retVal.Add("popExpressionsDialog", popExpressionsDialog);
			}
			else
			{
				retVal.Add("isExpression", false);
				retVal.Add(
					"value",
					editable ? this.valuePickerModel.Value : this.valuePickerModel.Label);
			}

			// The quick list is sent as an empty bundle when hidden, so the client always gets a
			// "quickList" key.
			bool hasQuickMenuItem = this.valuePickerModel.QuickMenuItems.Any();
			if (this.showQuickPicker && hasQuickMenuItem)
			{
				var menuItems = new JsonBundle[this.valuePickerModel.QuickMenuItems.Count()];
				int count = 0;
				foreach (QuickMenuItem quick in this.valuePickerModel.QuickMenuItems)
				{
					menuItems[count] = new JsonBundle
					{
						{ "text", quick.Text },
						{ "value", quick.QuickPickItem }
					};
					count++;
				}

				retVal.Add("quickList", menuItems);
				retVal.Add("quickListSelected", this.valuePickerModel.SelectedQuickMenuItem.QuickPickItem);
			}
			else
			{
				retVal.Add("quickList", new JsonBundle());
			}

			return retVal;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <param name="needsInteger">if set to true [needs integer].</param>
		/// <param name="formatter">The formatter.</param>
		/// <param name="startConditionValue">The start condition value.</param>
		/// <param name="startValueDisplayName">Display name of the start value.</param>
		public bool GetValue(bool needsInteger, IDataFormatter formatter, out ConditionValue startConditionValue, out string startValueDisplayName)
		{
			bool setOkEnabledAndError;
			// The model decides whether the OK state and error need refreshing; the picker is only
			// redrawn then.
			bool retVal = this.valuePickerModel.GetValue(needsInteger, formatter, out startConditionValue, out startValueDisplayName, out setOkEnabledAndError);

			if (setOkEnabledAndError)
			{
				this.UpdatePicker();
			}

			return retVal;
		}

		/// <summary>
		/// Initializes the quick picker menu items of this instance.
		/// </summary>
		/// <param name="quickPickItems">the quickPickItems</param>
		public void InitMenuItems(IList<QuickPickItem> quickPickItems)
		{
			this.valuePickerModel.InitMenuItems(quickPickItems);
		}
		/// <summary>
		/// Clears the content
		/// </summary>
		public void ClearContent()
		{
			this.valuePickerModel.ClearContent();
			this.UpdatePicker();
		}

		/// <summary>
		/// Sets the content.
		/// </summary>
		/// <param name="conditionValueType">Type of the condition value.</param>
		/// <param name="content">The content.</param>
		public void SetContent(ConditionValueType conditionValueType, string content)
		{
			this.SetContent(conditionValueType, content, string.Empty);
		}

		/// <summary>
		/// Called to get the intellisense for the expression
		/// </summary>
		/// <param name="sb">The output</param>
		private void GetIntellisense(StringBuilder sb)
		{
			var retVal = new JsonBundle();

			// Without a document node nothing is appended, so the client gets no intellisense
			// reply for this request.
			var documentNode = this.rules as DocumentNode;
			if (documentNode == null)
			{
				return;
			}

			//fake this to make the expression allow PlaceholderColumn
			this.rules.IsRequestingColorColumn = true;
			PlaceHolderColumn placeholderColumn = documentNode.Context.GetService<IRuleHost>().PlaceHolderColumn;
			var plotDataModel = documentNode.Context.GetService<PlotDataModel>();

			var controller = new RuleExpressionController(
				this.rules,
				null,
				placeholderColumn,
				this.ExpressionMode,
				null);

			if (!controller.GetFilteredDataTable(plotDataModel, false, placeholderColumn, out var dataTable))
			{
				return;
			}

			string expression = this.intelisenseArgs.GetString("expression", null);
			// Missing location, line or generation default to 0; line and generation are only
			// echoed back so the client can match the reply to its request.
			int location = this.intelisenseArgs.GetInt("location", 0);
			int line = this.intelisenseArgs.GetInt("line", 0);
			int generation = this.intelisenseArgs.GetInt("generation", 0);
			var lmr = documentNode.Context.GetService<LicensedMethodRegistry>();

			// The expression is treated as a single line with the caret at location, which also
			// serves as that line's start.
			var scintilla = new DummyScintilla(expression, location);

			var ncfe = new NcfeStyler(scintilla);
			
			var intellisense = new NcfeIntellisense(scintilla, ncfe);

			IDataPropertyRegistry propertyRegistry = dataTable.PropertyRegistry;
			GlobalMethodRegistry globalMethodRegistry = documentNode.Context.GetService<GlobalMethodRegistry>();
			CxxSession cxxSession = documentNode.Context.GetService<CxxSession>();
			QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, cxxSession);
			// The filtered data table's columns are registered as a fake table so the type checker
			// can resolve column references during completion.
			ImmutableListBuilder<string> columnNames = new ImmutableListBuilder<string>(Array.Empty<string>());
			ImmutableListBuilder<ImmutableDataColumnProperties> columnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(Array.Empty<ImmutableDataColumnProperties>());
			ImmutableListBuilder<ColumnOrigin> columnOrigins = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
			foreach (var item in dataTable.GetAllColumns())
			{
				columnNames.Add(item.Properties.Name);
				columnProperties.Add(
					ImmutableDataColumnProperties.CreateForTypeCheck(
						item.Properties,
						propertyRegistry));
				columnOrigins.Add(item.Origin);
			}
			typeCheckContext.AddFakeTable(
									dataTable.Name,
									columnNames.Build(),
									columnProperties.Build(),
									columnOrigins.Build(),
									dataTable.MethodRegistry.TypeCheckMethodRegistry);

			// For a DataView2 the underlying root table is used; its name is also registered, with
			// no columns, when it differs from the filtered table's name.
			var dv = dataTable.RootTable as DataView2;
			IDataTable rootTable = ((dv == null) ? dataTable.RootTable : dv.GetRootTable());
			string name = rootTable.Name;
			if (name != dataTable.Name)
			{
				typeCheckContext.AddFakeTable(
					name,
					ImmutableList<string>.Empty,
					ImmutableList<ImmutableDataColumnProperties>.Empty,
					ImmutableList<ColumnOrigin>.Empty,
					dataTable.MethodRegistry.TypeCheckMethodRegistry);
			}
			intellisense.SetNcfeContext(dataTable, typeCheckContext, lmr, true);

			ncfe.SetNcfeContext(intellisense);

			var result = intellisense.GetAutoCompleteListEx(out var context);
			// With a partial word, only items starting with it, case-insensitively, are kept; e.g.
			// "su" keeps "Sum" and drops "Avg".
			if (!string.IsNullOrWhiteSpace(context.PartialWord))
			{
				// show only strings that start with the typed string
				var filteredResult = new List<NcfeIntellisense.Item>();
				foreach (var resultItem in result)
				{
					if (resultItem.Text.StartsWith(context.PartialWord, StringComparison.OrdinalIgnoreCase))
					{
						filteredResult.Add(resultItem);
					}
				}

				result = filteredResult;
			}
			else if (!context.InColumn)
			{
				// if we're not in a column and have no string then we don't want to show the list
				result = new List<NcfeIntellisense.Item>();
			}

			retVal["valid"] = true;
			retVal["result"] = result.Select(i => i.Text).ToList();
			retVal["tooltips"] = result.Select(i => i.Description).ToList();
			retVal["expression"] = expression;
			retVal["line"] = line;
			retVal["generation"] = generation;
			retVal["location"] = location;

			retVal["inColumn"] = context.InColumn;
			retVal["partialWord"] = context.PartialWord;

			retVal["controlId"] = this.Id;

			sb.AppendFormat("Elteno.Visuals.ValuePicker.provideIntellisense({0});", retVal.ToJson());

			// Same as in ValidateAndSetExpression: the early returns above leave
			// IsRequestingColorColumn set to true.
			this.rules.IsRequestingColorColumn = false;
		}

		private void UpdatePicker(bool popExpressionsDialog = false)
		{
			// The script key includes the control id so each picker queues its own update under a
			// separate key.
			this.EnqueueScript("updatePicker" + this.Id, (sb) =>
			{
				var bundle = this.GetBundle(popExpressionsDialog);
				if (bundle != null)
				{
					sb.AppendFormat("Elteno.Visuals.ValuePicker.update({0});", bundle.ToJson());
				}
			});
		}

		private void SetOkEnabledAndError()
		{
			this.EnqueueScript("setOkEnabledAndError" + this.Id, (sb) =>
			{
				var bundle = this.GetBundle(false);
				if (bundle != null)
				{
					sb.AppendFormat("Elteno.Visuals.ValuePicker.setOkEnabledAndError({0});", bundle.ToJson());
				}
			});
		}

		//Simplest possible way to get the contents of our text for the transform
		private class DummyScintilla : IScintilla
		{
			readonly string expression;
			readonly int location;

			/// <summary>
			/// Initializes a new instance of the <see cref="DummyScintilla"/> class.
			/// </summary>
			/// <param name="expression">The expression.</param>
			/// <param name="location">The location.</param>
			public DummyScintilla(string expression, int location)
			{
				this.expression = expression;
				this.location = location;
			}

			/// <summary>
			/// the encoding
			/// </summary>
			public Encoding Encoding => Encoding.UTF8;

			/// <summary>
			/// Sets the styling.
			/// </summary>
			/// <param name="lengthInBytes">The length in bytes.</param>
			/// <param name="style">The style.</param>
			public void SetStyling(int lengthInBytes, int style)
			{
			}

			/// <summary>
			/// Characters at the specified position
			/// </summary>
			/// <param name="position">The position.</param>
			/// <returns>The character at the specified position</returns>
			public char CharAt(int position)
			{
				// Throws if position is outside the expression; callers must stay within its
				// length.
				return this.expression[position];
			}

			/// <summary>
			/// start styling
			/// </summary>
			/// <param name="position">The position.</param>
			/// <param name="mask">The mask.</param>
			public void StartStyling(int position, int mask)
			{
			}

			/// <summary>
			/// Gets the current line and its position
			/// </summary>
			/// <param name="caretPositionInBytesRelative">The caret position in bytes relative.</param>
			/// <param name="startPositionInBytesAbsolute">The start position in bytes absolute.</param>
			/// <param name="lineNumber">The line number.</param>
			/// <returns>The current line</returns>
			public string GetCurrentLine(out int caretPositionInBytesRelative, out int startPositionInBytesAbsolute, out int lineNumber)
			{
				lineNumber = 0;
				startPositionInBytesAbsolute = this.location;
				caretPositionInBytesRelative = this.location;
				return this.expression;
			}

			/// <summary>
			/// Gets the line with the given number.
			/// </summary>
			/// <param name="lineNumber">The line number.</param>
			///  <returns>The requested line</returns>
			public string GetLine(int lineNumber)
			{
				return this.expression;
			}
		}
	}
}
