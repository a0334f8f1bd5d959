/*
 * Hosts four overlapping views in one panel and shows exactly one at a time: an initial prompt, a
 * loading view, a value selector and an error view, all for a single SAP BW variable. Initialize
 * picks the starting view from the caller's member cache and the initial value. After that, events
 * from the child controls drive the switches, and a completed load writes back into that cache.
 * Load start, load stop and selection changes are re-raised to the owner, and every switch or
 * resize passes this control's size to the visible view.
 */
namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;

	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Adapters.SapBw;

	internal class LoadVariableValuesContextControl : UserControl
	{
		private enum State { Initial, Loading, Loaded, Error }

		private readonly LoadVariableValuesInitialStateControl initialState;
		private readonly LoadingVariableValuesControl loadingValuesState;
		private readonly SelectVariableValuesControl selectValuesState;
		private readonly LoadVariableValuesErrorStateControl errorState;
		/// <summary>
		/// The view now visible. ChangeState hides it before replacing it.
		/// </summary>
		private ILoadVariableValuesState currentState;
		/// <summary>
		/// Cache of members per variable, supplied by the caller. Initialize reads it and each
		/// successful load overwrites the entry for this variable.
		/// </summary>
		private VariableMembersContainer loadedMembers;
		private SapBwVariableMetadata variable;
		private IDataSourceLinkExecutionContext dataSourceLink;
		private IContainer components;
		private Panel statePanel;

		public LoadVariableValuesContextControl()
		{
			initialState = new LoadVariableValuesInitialStateControl();
			loadingValuesState = new LoadingVariableValuesControl();
			selectValuesState = new SelectVariableValuesControl();
			errorState = new LoadVariableValuesErrorStateControl();
			// Set before InitializeComponent because that call hooks Resize, and applying
			// resources to this control can resize it, which calls currentState.Change.
			this.currentState = this.initialState;
			this.InitializeComponent();

			// Only the initial view starts visible, which matches currentState.
			loadingValuesState.Visible = false;
			selectValuesState.Visible = false;
			errorState.Visible = false;

			this.statePanel.Controls.Add(initialState);
			this.statePanel.Controls.Add(loadingValuesState);
			this.statePanel.Controls.Add(selectValuesState);
			this.statePanel.Controls.Add(errorState);

			this.initialState.StartLoadingValues += HandleStartLoadingValues;

			this.loadingValuesState.LoadingStarted += HandleLoadingValuesStarted;
			this.loadingValuesState.LoadingCompleted += HandleLoadingValuesCompleted;
			this.loadingValuesState.LoadingCanceled += HandleLoadingValuesCancelled;
			this.loadingValuesState.LoadingFailed += HandleLoadingValuesFailed;

			this.selectValuesState.SelectedVariableValueChanged += HandleSelectedVariableValueChanged;

			this.errorState.ReloadValues += HandleReloadValues;
		}

		public event EventHandler LoadingStarted;
		public event EventHandler LoadingStopped;
		public event EventHandler<VariableValue> SelectedVariableValueChanged;

		public VariableValue SelectedValue
		{
			get { return this.selectValuesState.SelectedValue; }
		}

		public StandardValueDisplayFormat ValueDisplayStyle
		{
			set { this.selectValuesState.ValueDisplayStyle = value; }
		}

		/// <summary>
		/// Replaces the tree model on each call, so earlier members and the multi-selection setting
		/// are dropped. Example: cached members exist, so the selector shows at once. No members
		/// and a null initialValue shows the Initial prompt. No members but a non-null initialValue
		/// starts loading immediately.
		/// </summary>
		public void Initialize(VariableMembersContainer loadedMembers, SapBwVariableMetadata variable, VariableValue initialValue, IDataSourceLinkExecutionContext dataSourceLink, bool isMultiSelection)
		{
			this.loadedMembers = loadedMembers;
			this.variable = variable;
			this.dataSourceLink = dataSourceLink;
			this.selectValuesState.Model = new HierarchyMembersTreeViewModel(isMultiSelection);
			this.selectValuesState.SelectedValue = initialValue;

			var values = loadedMembers.GetVariableMembers(variable);
			if (values.Any())
			{
				this.selectValuesState.Model.HierarchyMembers = values;
				ChangeState(State.Loaded);
			}
			else
			{
				// The cast to object makes this a reference null test, bypassing any == overload
				// that VariableValue may define.
				if ((object)initialValue == null)
				{
					ChangeState(State.Initial);
				}
				else
				{
					StartLoadingValues();
				}
			}
		}

		/// <summary>
		/// Handlers are detached before the current view's Quit is called, so the detached events
		/// raised while quitting no longer reach this control.
		/// </summary>
		public void Quit()
		{
			loadingValuesState.LoadingCanceled -= HandleLoadingValuesCancelled;
			loadingValuesState.LoadingCompleted -= HandleLoadingValuesCompleted;

			this.initialState.StartLoadingValues -= HandleStartLoadingValues;
			this.loadingValuesState.LoadingStarted -= HandleLoadingValuesStarted;
			this.errorState.ReloadValues -= HandleReloadValues;
			loadingValuesState.LoadingFailed -= HandleLoadingValuesFailed;

			currentState.Quit();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				components?.Dispose();
				this.initialState.Dispose();
				this.loadingValuesState.Dispose();
				this.selectValuesState.Dispose();
				this.errorState.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Hides the old view, selects the new one and shows it at this control's size. Hidden
		/// views are not resized on Resize, so the size has to be applied on each switch.
		/// </summary>
		private void ChangeState(State state)
		{
			currentState.HideState();
			switch (state)
			{
				case State.Initial:
					currentState = initialState;
					break;
				case State.Loading:
					currentState = loadingValuesState;
					break;
				case State.Loaded:
					currentState = selectValuesState;
					break;
				case State.Error:
					currentState = errorState;
					break;
			}
			currentState.ShowState();
			currentState.Change(this.Size);
		}

		private void StartLoadingValues()
		{
			ChangeState(State.Loading);
			// The view switches first so the loading control is visible before its asynchronous
			// load begins. The outcome arrives through LoadingCompleted, LoadingCanceled or
			// LoadingFailed.
			loadingValuesState.LoadValuesAsynchronously(this.variable, this.dataSourceLink);
		}

		private void HandleStartLoadingValues(object sender, EventArgs e)
		{
			StartLoadingValues();
		}

		private void HandleLoadingValuesStarted(object sender, EventArgs e)
		{
			LoadingStarted?.Invoke(sender, e);
		}

		/// <summary>
		/// Replaces the cached entry for this variable with the fresh list before showing it, so a
		/// later Initialize can find the members through GetVariableMembers.
		/// </summary>
		private void HandleLoadingValuesCompleted(object sender, IList<MemberInfo> loadedValues)
		{
			this.loadedMembers.RemoveVariableMembers(this.variable);
			this.loadedMembers.AddVariableMembers(this.variable, loadedValues);
			this.selectValuesState.Model.HierarchyMembers = loadedValues;
			ChangeState(State.Loaded);
			// Subscribers receive null event args here and in the cancel and failure handlers.
			LoadingStopped?.Invoke(sender, null);
		}

		private void HandleLoadingValuesCancelled(object sender, EventArgs e)
		{
			ChangeState(State.Initial);
			LoadingStopped?.Invoke(sender, null);
		}

		/// <summary>
		/// The exception is not passed on; only the error view is shown.
		/// </summary>
		private void HandleLoadingValuesFailed(object sender, Exception exception)
		{
			ChangeState(State.Error);
			LoadingStopped?.Invoke(sender, null);
		}

		private void HandleSelectedVariableValueChanged(object sender, VariableValue selectedVariableValue)
		{
			this.SelectedVariableValueChanged?.Invoke(sender, selectedVariableValue);
		}

		/// <summary>
		/// A retry from the error view takes the same path as the first load.
		/// </summary>
		private void HandleReloadValues(object sender, EventArgs e)
		{
			HandleStartLoadingValues(sender, e);
		}

		/// <summary>
		/// Only the visible view is resized; the others receive the size when ChangeState shows
		/// them.
		/// </summary>
		private void OnLoadVariableValuesContextControlResize(object sender, EventArgs e)
		{
			var load = sender as LoadVariableValuesContextControl;
			if (load != null)
			{
				currentState.Change(load.Size);
			}
		}

		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(LoadVariableValuesContextControl));
			this.statePanel = new Panel();
			this.SuspendLayout();

			resources.ApplyResources(this.statePanel, "statePanel");
			this.statePanel.Name = "statePanel";

			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.statePanel);
			this.Name = "LoadVariableValuesContextControl";
			this.Resize += this.OnLoadVariableValuesContextControlResize;
			this.ResumeLayout(false);
		}
	}
}
