/*
 * Base for on-demand parameters: it holds the data type and whether a prompt is defined, and
 * declares the flags and visitor hook that subclasses fill in. Serialization goes through a
 * protected virtual GetObjectData, so subclasses add their fields after the base ones.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.OnDemand
{
	[Serializable]
	[PersistenceVersion(21, 0)]
	[PersistenceCompatibilityFieldAdded(21, 0, "HasDefinedPrompt", typeof(bool))]
	internal abstract class DataOnDemandParameter : ISerializable
	{
		private const string DataTypeXml = "DataType";
		private const string HasDefinedPromptXml = "HasDefinedPrompt";
		
		public DataType DataType { get; private set; }
		public bool HasDefinedPrompt { get; private set; }
		public abstract bool AllowsMultipleValues { get; }
		public abstract bool AllowsRange { get; }
		public abstract bool Required { get; }
		public abstract void Accept(IDataOnDemandParameterVisitor visitor);
		protected DataOnDemandParameter(DataType dataType, bool hasDefinedPrompt)
		{
			DataType = dataType;
			HasDefinedPrompt = hasDefinedPrompt;
		}
		
		protected DataOnDemandParameter(SerializationInfo info, StreamingContext context)
		{
			DataType = (DataType) info.GetValue(DataTypeXml, typeof(DataType));

			// Data persisted before 21.0 has no HasDefinedPrompt entry, so it isn't read and the
			// property keeps its default of false.
			if (context.GetPersistedVersion(info, typeof(DataOnDemandParameter)).GreaterThanOrEqual(21, 0))
			{
				HasDefinedPrompt = info.GetBoolean(HasDefinedPromptXml);
			}
		}
		
		#region Serialization

		/// <summary>
		/// This explicit interface implementation forwards to the protected virtual method, so the
		/// formatter reaches a subclass override, such as the named parameter's.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}

		protected virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(DataTypeXml, DataType);

			// The flag is written only when persisting as version 21.0 or later, mirroring the
			// version check in the reading constructor.
			if (context.GetPersistingVersion().GreaterThanOrEqual(21, 0))
			{
				info.AddValue(HasDefinedPromptXml, HasDefinedPrompt);
			}
		}

		#endregion
	}
}
