using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Producers
{
	/// <summary>
	/// Describes the conditions for reading a source column from a data source.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class SourceColumnProducerContext : ColumnProducerContext, ISerializable
	{
		private readonly string userName;
		private readonly DateTime updateTime;

		/// <summary>
		/// Creates an instance of SourceColumnProducerContext.
		/// </summary>
		/// <param name="userName">the user's name.</param>
		/// <param name="updateTime"><see cref="DateTime"/> specifying the time of the last update.</param>
		public SourceColumnProducerContext(string userName, DateTime updateTime)
		{
			// A null name is stored as empty, so GetHashCode can hash it and ToString prints
			// "anyUser" for both null and empty.
			this.userName = userName ?? string.Empty;
			this.updateTime = updateTime;
		}

		private SourceColumnProducerContext(SerializationInfo info, StreamingContext context) : base(info,context)
		{
			// The key names must match those written in GetObjectData, or deserialization fails.
			this.userName = info.GetString("UserName");
			this.updateTime = (DateTime)info.GetValue("UpdateTime", typeof(DateTime)); 
		}

		/// <summary>
		/// The user's name.
		/// </summary>
		public string UserName
		{
			get
			{
				return this.userName;
			}
		}

		/// <summary>
		/// <see cref="DateTime"/> specifying the time of the last update.
		/// </summary>
		public DateTime UpdateTime
		{
			get
			{
				return this.updateTime;
			}
		}

		/// <inheritdoc />
		public override string ToString()
		{
			string value = "{type=SourceColumn";
			// An empty name means the context applies to any user.
			string userNameStr = string.IsNullOrEmpty(this.userName) ? ", anyUser" :  ", userName=" + this.userName;
			// default(DateTime) marks an unset update time.
			string updateTimeStr = this.updateTime == default(DateTime) ? ", undefinedUpdateTime" :  ", updateTime=" + this.updateTime.ToString();
			
			return value + userNameStr + updateTimeStr + "}";
		}

		/// <inheritdoc />
		public override bool Equals(ColumnProducerContext other)
		{
			SourceColumnProducerContext otherCtx = other as SourceColumnProducerContext;

			if (otherCtx == null)
			{
				return false;
			}

			// Two contexts are equal only when both are SourceColumnProducerContext with the same
			// name and the same time; a context of another producer type is never equal.
			return (this.userName == otherCtx.userName) &&
				   (this.updateTime == otherCtx.updateTime);
		}

		/// <inheritdoc />		
		public override bool Equals(object obj)
		{
			// Objects that are not a ColumnProducerContext arrive as null and compare unequal.
			return this.Equals(obj as ColumnProducerContext);
		}

		/// <inheritdoc />	
		public override int GetHashCode()
		{
			// The hash combines the same two fields as Equals, so equal contexts hash alike;
			// unchecked overflow simply wraps.
			int hash = 23;
			hash = hash * 37 + this.userName.GetHashCodeOrdinal();
			hash = hash * 37 + this.updateTime.GetHashCode();
			return hash;
		}

		/// <inheritdoc />
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base fields are written first so the deserializing constructor can read them through
			// base(info, context).
			base.GetObjectData(info, context);
			info.AddValue("UserName", this.userName);
			info.AddValue("UpdateTime", this.updateTime);
		}
	}
}
