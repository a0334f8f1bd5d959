using System;
using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web {
	/// <summary>
	/// Base for browser-rendered dialog content. The hosting web view forwards page calls and
	/// scripts through it.
	/// </summary>
	internal abstract class PromptControl2 : IDisposable
	{
		public abstract string Title { get; }

		/// <summary>
		/// Initialization occurs with async call and does no longer block thread with "prompt open" call
		/// </summary>
		public abstract void Initialize(Guid viewId, System.Text.StringBuilder scriptBuilder);

		internal event EventHandler<EventArgs<string>> Updated;

		internal event EventHandler OnUserSetSize;

		internal event EventHandler<EventArgs<ErrorDialogPromptModel>> ShowError;

		public virtual PromptDialogType DialogType => PromptDialogType.Default;

		public virtual PromptDialogTitleIcon Icon => null;

		public virtual Point? InitialPosition => null;

		public virtual Size? InitialSize => null;

		public virtual Size? MinSize => null;

		internal Func<string, ColorInfo, ColorInfo> StylesheetVariableValueGetter { get; set; }

		/// <summary>
		/// Constant that indicates whether to fill the screen (like Load script editor or Connection pre-gallery) or it has "standard
		/// sized" modal grey behind.
		/// </summary>
		/// <see cref="Dialogs.Prompt.AutoHeight" />
		public virtual bool Fill => false;

		internal virtual bool AutoHeight => false;

		internal virtual PromptDialogTheme PromptDialogTheme => PromptDialogTheme.Default;

		private bool disposed;
		private Size? userSetSize;

		/// <summary>
		/// This property is set whenever the user resizes the dialog without having the js explicitly set the size first.
		/// </summary>
		/// <remarks>
		/// Useful for finding out whether the user has set the size, otherwise it will always be non-null after the first resize.
		/// Setting a non-null value triggers the OnUserSetSize event.
		/// </remarks>
		internal Size? UserSetSize
		{
			get => userSetSize;
			// The event fires before the field is assigned, so handlers that read UserSetSize
			// still see the previous value. Assigning null never raises it.
			set
			{
				if (value.HasValue)
				{
					OnUserSetSize?.Invoke(this, new EventArgs());
				}

				userSetSize = value;
			}
		}

		internal virtual string HelpTopicId => null;

		internal virtual string HelpContextId => null;

		/// <summary>
		/// Idempotent. The flag is set before Dispose(true), so a re-entrant call returns
		/// immediately.
		/// </summary>
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}

			this.disposed = true;
			this.Dispose(true);
		}

		public virtual void SetApplicationThread(ApplicationThreadProxy proxy)
		{
		}

		public virtual void Modify(string method, string args)
		{
		}

		public virtual object Read(string method, string args)
		{
			return null;
		}

		public virtual void SetImageUrlGeneratorGenerator(Application.WebView.UrlGeneratorFactory urlGeneratorFactory)
		{
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		
		protected ColorInfo GetStylesheetVariableValue(string name, ColorInfo defaultValue)
		{
			// The getter is assigned by PromptControlWebView. Calling this before that happens
			// throws NullReferenceException.
			return this.StylesheetVariableValueGetter(name, defaultValue);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "UseNameofExpression")]
		[StringFormatMethod("format")]
		protected void Update(string format, params object[] args)
		{
			// With no args, the format is used verbatim, so braces in script text such as
			// "f({a:1})" are not parsed as placeholders.
			var script = (args.Length == 0) ? format : Localization.FormatInvariant(format, args);
			this.Updated?.Invoke(this, new EventArgs<string>(script));
		}

		protected void NotifyShowError(string title, string shortMessage, string detailedMessage)
		{
			ErrorDialogPromptModel model = new ErrorDialogPromptModel(title, shortMessage, detailedMessage, shortMessage, null, ErrorDialogPromptModel.Severity.Error);

			this.ShowError?.Invoke(this, new EventArgs<ErrorDialogPromptModel>(model));
		}
	}

	/// <summary>
	/// Internal WebPrompt control with state. Will call the virtual methods ModifyCore (do what the JS tells us, together with arguments) and 
	/// Read (JS is requesting information from backend, we possibly manipulate args).
	/// 
	/// The state argument is a immutable instance, so the class is thread safe to call from different thread (e.g. from Read in a background task
	/// concerned with Autocomplete).
	/// 
	/// The state instance must be the only instance that can change. Reference switch is done by this class so the state instance must instead tell
	/// some member in this class to do the state switch.
	/// 
	/// Every immutable state instance is supposed to make use of OnNewState method. It will give the graph of old state => new state which is either "an edge"
	/// or possible to ignore (at least momentarily as in updating which has lost valid wizard position).
	/// 
	/// See WizardPromptControl as of 2017-04- for a usage example. 
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[DoNotUseOutsideAssembly]
	internal abstract class PromptControl2WithState<T> : PromptControl2
	{
		private readonly object lockObject = new object();
		private T state;

		private T State
		{
			get { lock (this.lockObject) return this.state; }
			// Each state must be a new instance; assigning the same reference fails validation.
			// The lock covers only the reference swap, not the work done on a state.
			set { lock (this.lockObject) { Robustness.Validate(!ReferenceEquals(this.state, value), "Need to set a completely new state instance"); this.state = value; } }
		}

		protected void SetState(T newState)
		{
			Robustness.Validate(newState != null, "State instance cannot be null");

			this.State = newState;
		}

		public override sealed void Initialize(Guid viewId, System.Text.StringBuilder scriptBuilder)
		{
			this.InitializeCore(viewId, scriptBuilder);
		}

		public override sealed void Modify(string method, string args)
		{
			// The state is read once and passed in as a snapshot, so ModifyCore sees a consistent
			// instance even if SetState runs meanwhile.
			this.ModifyCore(method, args, this.State);
		}

		public override sealed object Read(string method, string args)
		{
			return this.ReadCore(method, args, this.State);
		}

		protected abstract void InitializeCore(Guid viewId, System.Text.StringBuilder scriptBuilder);
		protected abstract void ModifyCore(string method, string args, T snapshotState);
		protected abstract object ReadCore(string method, string args, T snapshotState);
	}

	internal class PromptControlButton
	{
		public PromptControlButton(string handlerName, string actionName, string text, bool isDisabled, bool isDefault, bool isCancel, bool isHelp)
		{
			this.IsHelp = isHelp;
			this.HandlerName = handlerName;
			this.ActionName = actionName;
			this.Text = text;
			this.IsDisabled = isDisabled;
			this.IsDefault = isDefault;
			this.IsCancel = isCancel;
			this.IsHelp = isHelp;
		}

		public string ActionName { get; private set; }

		public string HandlerName { get; private set; }

		public bool IsCancel { get; private set; }

		public bool IsDefault { get; private set; }

		public bool IsDisabled { get; private set; }

		public bool IsHelp { get; private set; }

		public string Text { get; private set; }
	}

	internal sealed class PromptControlWebView : NonDocumentWebView
	{
		private readonly Lazy<Framework.Styles.StyleSheet> lightThemeStyleSheet;
		private readonly Lazy<string> lightThemeComputedJson;
		private readonly PromptControl2 prompt;

		public PromptControlWebView(PromptControl2 prompt, IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
			// Both values are computed on first use. The JSON value reads the stylesheet value, so
			// the stylesheet is parsed only once.
			this.lightThemeComputedJson = new Lazy<string>(this.ComputeLightThemeJson);
			this.lightThemeStyleSheet = new Lazy<Framework.Styles.StyleSheet>(ComputeLightThemeStyleSheet);
			
			this.prompt = prompt;

			// Stylesheet variables are always resolved against the light theme, whatever the
			// application theme is.
			this.prompt.StylesheetVariableValueGetter = (name, defaultValue) => {
				var styleSheet = this.GetLightThemeStylesheet();
				var styleExpressionEnvironment = new StyleExpressionEnvironment(styleSheet, null);
				return StyleManager.GetStylesheetVariableValue(styleSheet, styleExpressionEnvironment, name, defaultValue);
			};

			// Scripts produced by the prompt are forwarded unchanged to this view.
			this.prompt.Updated += (sender, args) => this.Update(args.Value);
		}

		public Action AcceptHandler { get; set; }

		public Action<IReadOnlyList<PromptControlButton>> ButtonsSetter { get; set; }

		public Action<string> FooterTextSetter { get; set; }

		public Action CancelHandler { get; set; }

		public Action<string> DialogCloser { get; set; }

		public PromptControl2 Prompt => this.prompt;

		public Action<JsonBundle> ResizeHandler { get; set; }

		public string GetLightThemeJson()
		{
			return this.lightThemeComputedJson.Value;
		}

		public void OnButtonClick(PromptControlButton button)
		{
			// Produces a call such as handler('id','ok'), running the page-side handler named by
			// the button with this view's id and the button's action.
			this.Update("{0}('{1}','{2}');", button.HandlerName, this.Id, button.ActionName);
		}

		internal Framework.Styles.StyleSheet GetLightThemeStylesheet()
		{
			return this.lightThemeStyleSheet.Value;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The prompt is disposed only on explicit disposal, and before the base view.
				this.prompt.Dispose();
			}

			base.Dispose(disposing);
		}

		protected override string GetResizeScript()
		{
			return null;
		}

		protected override void InitializeCore(System.Text.StringBuilder scriptBuilder)
		{
			// The init call is written before the prompt appends its own script, so the dialog is
			// set up first.
			scriptBuilder.AppendFormat("Elteno.Prompt.init('{0}','{1}', '{2}');", this.Id, this.Prompt.DialogType, this.Prompt.PromptDialogTheme);
			this.prompt.Initialize(this.Id, scriptBuilder);
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			switch (method)
			{
				case "CloseDialog":
					this.DialogCloser?.Invoke(args);
					break;
				case "SetDialogButtons":
				{
					// With no setter, the button payload is not even parsed.
					if (this.ButtonsSetter == null)
					{
						break;
					}

					JsonBundle arg = JsonBundle.Deserialize(args);
					var buttons = new List<PromptControlButton>();

					var handlerName = arg.GetString("handlerName");

					foreach (JsonBundle buttonBundle in arg.GetBundles("buttons"))
					{
						var promptControlButton = new PromptControlButton(
							handlerName,
							buttonBundle.GetString("actionName"),
							buttonBundle.GetString("text"),
							buttonBundle.GetBool("disabled", false),
							buttonBundle.GetBool("isDefault", false),
							buttonBundle.GetBool("isCancel", false),
							buttonBundle.GetBool("isHelp", false)
						);
						buttons.Add(promptControlButton);
					}

					this.ButtonsSetter(buttons);
					break;
				}
				case "SetFooterText":
					this.FooterTextSetter?.Invoke(args);
					break;
				case "AcceptCommand":
					this.AcceptHandler?.Invoke();
					break;
				case "CancelCommand":
					this.CancelHandler?.Invoke();
					break;
				case "resizeDialog":
					var resizeArgs = JsonBundle.Deserialize(args);
					this.ResizeHandler?.Invoke(resizeArgs);
					break;
				// Any method not handled by the dialog frame is passed on to the prompt.
				default:
					this.prompt.Modify(method, args);
					break;
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			object obj = this.prompt.Read(method, args);

			// A null from the prompt stays null instead of being wrapped.
			return obj?.AsReadResult();
		}

		protected override void OnImageUrlGeneratorGeneratorSet()
		{
			base.OnImageUrlGeneratorGeneratorSet();

			// The base constructor may call this before the prompt field is assigned, so the null
			// check is needed.
			if (this.prompt != null)
			{ 
				this.prompt.SetImageUrlGeneratorGenerator(this.ImageUrlGeneratorFactory);
			}
		}

		private string ComputeLightThemeJson()
		{
			// Reuses the lazily parsed light theme stylesheet instead of parsing it again.
			var documentStyle = this.lightThemeStyleSheet.Value.GenerateHtmlCssForDocument();

			return documentStyle.ToJson();
		}

		private static Framework.Styles.StyleSheet ComputeLightThemeStyleSheet()
		{
			return Framework.Styles.StyleSheet.Parse(Application.Visuals.Styles.Themes.LightSfx.StyleSheetText);
		}
	}

	internal class PromptDialogTitleIcon
	{
		private readonly string svgPath;
		private readonly Size size;

		internal PromptDialogTitleIcon(string svgPath, Size size)
		{
			this.svgPath = svgPath;
			this.size = size;
		}

		internal JsonBundle GetBundle()
		{
			return new JsonBundle
			{
				["svgPath"] = this.svgPath,
				["width"] = this.size.Width,
				["height"] = this.size.Height
			};
		}
	}
}
