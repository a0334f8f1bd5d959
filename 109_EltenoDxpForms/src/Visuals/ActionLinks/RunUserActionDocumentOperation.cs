using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Represents a document operation where a UserAction should be executed.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class RunUserActionDocumentOperation : DocumentOperation
	{
		/// <summary>
		/// Represents the properties for a RunUserActionDocumentOperation.
		/// </summary>
		public abstract new class PropertyNames : DocumentOperation.PropertyNames
		{
			/// <summary>
			/// Gets a property name that contains the name of the user defined UserAction that should be executed.
			/// </summary>
			public static readonly PropertyName ActionName = CreatePropertyName(@"ActionName");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RunUserActionDocumentOperation"/> class that runs
		/// the user action of that name.
		/// </summary>
		/// <param name="actionName">The name of the user action.</param>
		public RunUserActionDocumentOperation(string actionName)
		{
			CreateProperty(PropertyNames.ActionName, out this.actionName, actionName);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RunUserActionDocumentOperation"/> class with 
		/// the specified serialization and streaming context info.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		private RunUserActionDocumentOperation(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The only constructor is this deserializing one, so every instance gets actionName
			// from stored data.
			DeserializeProperty<string>(info, context, PropertyNames.ActionName, out actionName);
		}

		#region properties

		/// <summary>
		/// Gets a value indicating whether Elteno can identify the represented target object.
		/// </summary>
		public override bool IsBroken
		{
			// our operation is broken if no action name is set
			get { return string.IsNullOrEmpty(ActionName); }
		}

		/// <summary>
		/// Gets the UserAction to execute.
		/// </summary>
		private string ActionName
		{
			get { return actionName.Value; }
		}

		/// <summary>
		/// Gets the user action to execute, or null when no action of that name is available.
		/// </summary>
		public UserAction UserAction
		{
			get { return UserAction.Get(ActionName); }
		}

		#endregion

		#region private fields

		private readonly UndoableProperty<string> actionName;

		#endregion

		#region Methods

		/// <summary>
		/// Executes the operation in the supplied execution context.
		/// </summary>
		/// <param name="executionContext"></param>
		internal override void Execute(ExecutionContext executionContext)
		{
			UserAction userAction = UserAction;
			Document document = Context.GetAncestor<Document>();
			if (userAction == null || document == null)
			{
				executionContext.LogErrorMessage(string.Format(System.Globalization.CultureInfo.CurrentCulture, "The function '{0}' is not available.", ActionName));
				return;
			}

			Transactions.ExecuteTransaction(() => userAction.Execute(document));
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// This writes the same ActionName property that the deserializing constructor reads
			// back, so both sides must use the same name.
			base.GetObjectData(info, context);
			SerializeProperty<string>(info, context, actionName);
		}

		#endregion
	}
}
